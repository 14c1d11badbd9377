/*
 * Runs biometric sign-in and enrolment, the settings page, the Android keyboard and platform
 * services, and the Android renderers and effects on test phones. It checks both the screen and
 * app state read through Dependency.For. The constructor gives each test fresh device and data
 * folders and clears INSPECTR_SDK_INT through Set, which records each variable's first value so
 * Dispose restores them all. Tests that change the Android version call Set again before starting
 * the next phone. RendererOf finds a shown Forms element and waits for its Android renderer, so
 * tests can check which renderer class drew it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using Gallelio.InspectR.Droid.IoC;
using Gallelio.InspectR.Droid.UI.Renderers;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Utility.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static InspectR.Tests.Phones;

namespace InspectR.Tests
{
    /// <summary>Biometrics, settings, the Android services, and the Android renderers and effects, on the phone as a user runs them.</summary>
    [Collection("App")]
    public class BiometricsAndPlatformTests : IDisposable
    {
        private readonly ApiServerFixture server;
        private readonly string device = Directory.CreateTempSubdirectory().FullName;
        private readonly string data = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Maps each variable name to the value it had before this test touched it; null means it
        /// was unset.
        /// </summary>
        private readonly Dictionary<string, string> before = new();

        public BiometricsAndPlatformTests(ApiServerFixture server)
        {
            this.server = server;
            Set("INSPECTR_DEVICE_DIR", device);
            Set("INSPECTR_DATA_DIR", data);
            Set("INSPECTR_SDK_INT", null);
        }

        public void Dispose()
        {
            foreach (var (name, value) in before)
                Environment.SetEnvironmentVariable(name, value);
        }

        private void Set(string name, string value)
        {
            // TryAdd keeps only the first value seen, so a variable set more than once still goes
            // back to its original. For example, INSPECTR_SDK_INT is recorded in the constructor
            // and is not replaced when a test later sets it to 27 and then 30.
            before.TryAdd(name, Environment.GetEnvironmentVariable(name));
            Environment.SetEnvironmentVariable(name, value);
        }

        /// <summary>
        /// Flattens the element tree depth first, each element before its children, so OfType can
        /// search every element on the page.
        /// </summary>
        private static IEnumerable<Element> Shown(Element element) =>
            new[] { element }.Concat(FormsScreen.ChildrenOf(element).SelectMany(Shown));

        private static object RendererOf<T>(Func<T, bool> which = null) where T : VisualElement
        {
            // First throws if no element of type T on the top page matches the filter; a null
            // filter takes the first such element.
            T element = Shown(FormsScreen.PageOnTop).OfType<T>().First(which ?? (_ => true));
            // The wait gives up after five seconds without failing, so the renderer returned may
            // then be null.
            SpinWait.SpinUntil(() => Xamarin.Forms.Platform.Android.Platform.GetRenderer(element) != null, TimeSpan.FromSeconds(5));
            return Xamarin.Forms.Platform.Android.Platform.GetRenderer(element);
        }

        [Fact]
        public async Task AFingerEnrolsAndSignsInOnOlderPhonesAndFailingFingersUnenrol() => await Task.Run(() =>
        {
            // Before Android 9 the app shows its own fingerprint dialog over the page; such a phone knows no USE_BIOMETRIC.
            Set("INSPECTR_SDK_INT", "27");
            // The device refuses USE_BIOMETRIC while this file names it; the file is deleted
            // before the second phone starts.
            File.WriteAllText(Path.Combine(device, "denied.txt"), "android.permission.USE_BIOMETRIC");
            using (Phone phone = Phone.Start())
            {
                SignIn(phone, "inspector1", "Welcome1!", "Yes");
                phone.WaitFor("[fingerprint] sensor listening");
                phone.Run("finger ok");
                phone.WaitFor("[toast] Biometric sign-in successfully enabled");
                phone.WaitFor("== All Orders ==");

                phone.Run("tap Menu");
                phone.WaitFor("Log Out");
                phone.Run("tap Log Out");
                phone.WaitFor("Confirm Log-out");
                phone.Run("answer Log Out");
                phone.WaitFor("== LoginPage ==");
                phone.Run("tap \U000F0237");
                phone.WaitFor("[fingerprint] sensor listening");
                phone.Run("finger ok");
                phone.WaitFor("== All Orders ==");
                // Revoked on the server so the next phone cannot reuse this session token.
                server.Data.RevokeSession(Dependency.For<AuthStorage>().SessionToken);
            }

            // The system prompt opens by itself at the next start; a finger refused until the sensor locks out ends the enrolment.
            Set("INSPECTR_SDK_INT", "30");
            File.Delete(Path.Combine(device, "denied.txt"));
            using (Phone phone = Phone.Start())
            {
                phone.WaitFor("[biometric] Sign In");
                // Five refused fingers are given. The dialog that follows must offer OK, and the
                // stored biometrics token must then be cleared within 15 seconds.
                for (int i = 0; i < 5; i++)
                    phone.Run("finger fail");
                phone.WaitFor("Biometric sign-in failed");
                phone.Run("answer OK");
                Assert.True(SpinWait.SpinUntil(() => Dependency.For<AuthStorage>().BiometricsToken == null, TimeSpan.FromSeconds(15)));
            }
        });

        [Fact]
        public async Task SettingsKeepTheDataWarningEnrolAndUnenrolAndHideBiometricsWithoutAFinger() => await Task.Run(() =>
        {
            using Phone phone = Phone.Start();
            SignIn(phone, "inspector2", "Welcome2!", "No");
            phone.WaitFor("== All Orders ==");
            phone.Run("tap Menu");
            phone.WaitFor("Settings");
            phone.Run("tap Settings");
            phone.WaitFor("Fabrikam InspectR");

            phone.Run("tap Show data usage warning");
            // Tapping the switch must turn the data usage warning preference off; SpinUntil polls
            // it for up to 15 seconds.
            Assert.True(SpinWait.SpinUntil(() => !Dependency.For<AppPreferencesService>().ShowDataUsageWarning, TimeSpan.FromSeconds(15)));

            phone.Run("tap Biometric sign-in");
            phone.WaitFor("[biometric] Enable Biometrics");
            phone.Run("finger ok");
            phone.WaitFor("[toast] Biometric sign-in successfully enabled");
            phone.Run("tap Biometric sign-in");
            phone.WaitFor("Disable Biometrics");
            phone.Run("answer Turn Off");
            phone.WaitFor("[toast] Biometric sign-in disabled");
            Assert.Null(Dependency.For<AuthStorage>().BiometricsToken);

            // With no_fingerprint.txt present, the device reports no enrolled finger, and
            // reopening Settings must then drop the biometric option.
            File.WriteAllText(Path.Combine(device, "no_fingerprint.txt"), "");
            // The keyboard left up by the sign-in goes first.
            phone.Run("back");
            phone.Run("back");
            phone.WaitFor("== All Orders ==");
            phone.Run("tap Menu");
            phone.WaitFor("Settings");
            phone.Run("tap Settings");
            phone.WaitFor("Fabrikam InspectR");
            Assert.True(SpinWait.SpinUntil(() => !phone.Screen().Contains("Biometric sign-in"), TimeSpan.FromSeconds(15)));
        });

        [Fact]
        public async Task AndroidServicesGiveTheKeyboardAndQuit() => await Task.Run(() =>
        {
            using Phone phone = Phone.Start();
            phone.WaitFor("#LoginButton");
            var keyboard = Dependency.For<IKeyboardService>();
            ScrollView form = Shown(FormsScreen.PageOnTop).OfType<ScrollView>().First();
            // The sign-in form scrolls up above the keyboard, and back down when it goes.
            phone.Run("type Username inspector3");
            Assert.True(keyboard.IsKeyboardOpen);
            // ScrollY rising above zero shows the form moved up for the keyboard; it must return
            // to zero once the back key closes the keyboard.
            Assert.True(SpinWait.SpinUntil(() => form.ScrollY > 0, TimeSpan.FromSeconds(5)));
            phone.Run("back");
            Assert.False(keyboard.IsKeyboardOpen);
            Assert.True(SpinWait.SpinUntil(() => form.ScrollY == 0, TimeSpan.FromSeconds(5)));
            // A keyboard service given no input manager fetches it to dismiss the keyboard.
            phone.Run("type Username inspector3");
            // Looked up by name in the Android assembly and built with the activity context and a
            // null second argument, so DismissKeyboard must find the input manager itself.
            var noManager = (IKeyboardService)Activator.CreateInstance(
                typeof(AndroidModule).Assembly.GetType("Gallelio.InspectR.Droid.Services.AndroidKeyboardService"), FormsScreen.Context, null);
            // DismissKeyboard runs on the main thread, and the test blocks until it has finished.
            Device.InvokeOnMainThreadAsync(noManager.DismissKeyboard).Wait();
            Assert.False(keyboard.IsKeyboardOpen);

            var platform = Dependency.For<IPlatformService>();
            // The process kill hook is swapped for one that only sets a flag, then put back, so
            // QuitApplication can be observed without ending the test run.
            Action kill = Android.OS.Process.Killed;
            bool killed = false;
            Android.OS.Process.Killed = () => killed = true;
#pragma warning disable CS0618
            platform.QuitApplication();
#pragma warning restore CS0618
            Android.OS.Process.Killed = kill;
            Assert.True(killed);
        });

        [Fact]
        public async Task RenderersAndEffectsRunOnThePagesShown() => await Task.Run(() =>
        {
            using Phone phone = Phone.Start();
            phone.WaitFor("#LoginButton");
            var window = ((Android.App.Activity)FormsScreen.Context).Window;
            // The hex literal exceeds the int range as written, so unchecked turns the ARGB value
            // into the int that the window reports.
            Assert.Equal(unchecked((int)0xFF1565C0), window.NavigationBarColor);
            Assert.Equal("Sign in with biometrics", ((IVisualElementRenderer)RendererOf<Button>(b => b.Text == "\U000F0237")).View.TooltipText);
            Assert.IsType<CustomMaterialButtonRenderer>(RendererOf<Button>(b => b.Text == "\U000F0237"));
            // A plain Button given to the material button renderer keeps the base rendering as its colours change.
            var plain = new Button();
            ((IVisualElementRenderer)new CustomMaterialButtonRenderer(FormsScreen.Context)).SetElement(plain);
            plain.TextColor = Color.Red;
            plain.BackgroundColor = Color.Blue;

            SignIn(phone, "inspector1", "Welcome1!", "No");
            phone.WaitFor("P-000-1001");
            // Leaving the sign-in page gives the navigation bar its own colour back.
            Assert.Equal(unchecked((int)0xFF000000), window.NavigationBarColor);
            Assert.IsType<CustomBorderEntryRenderer>(RendererOf<CustomBorderEntry>());
            Assert.IsType<RippleFrameRenderer>(RendererOf<RippleFrame>());

            phone.Run("tap P-000-1001");
            phone.WaitFor("(555) 010-1001");
            phone.Run("tap SpeedDialButton");
            phone.Run("tap Add Attempt");
            phone.WaitFor("== Add Attempt ==");
            Assert.IsType<MisMaterialDatePickerRenderer>(RendererOf<DatePicker>());
            Assert.IsType<MisMaterialTimePickerRenderer>(RendererOf<TimePicker>());
            // The pickers' renderers, disposed with their page, are left alone by a later change of the app's theme.
            var pickers = new[] { (IDisposable)RendererOf<DatePicker>(), (IDisposable)RendererOf<TimePicker>() };
            // The keyboard goes first.
            phone.Run("back");
            phone.Run("back");
            phone.WaitFor("(555) 010-1001");
            foreach (IDisposable picker in pickers)
                picker.Dispose();
            Device.InvokeOnMainThreadAsync(() => Application.Current.UserAppTheme = OSAppTheme.Dark).Wait();
            // Keeps the disposed renderers reachable until after the theme change, so the change
            // runs while they still exist.
            GC.KeepAlive(pickers);
        });
    }
}
