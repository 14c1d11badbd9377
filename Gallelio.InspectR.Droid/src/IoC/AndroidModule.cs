/*
 * Registers the Android implementations of the shared service interfaces with Autofac. The
 * biometrics implementation is chosen once, when the module loads, from
 * BiometricsHelper.CanUseBiometricPrompt. The activity given to the constructor is registered as
 * itself, as Activity and as Context, which is how the toast, phone, keyboard, media and file
 * system services receive it. Registrations without SingleInstance use Autofac's default of a new
 * instance per resolution.
 */
using Android.Content;
using Android.Telephony;
using Android.Views.InputMethods;
using Autofac;
using Gallelio.InspectR.Droid.Extensions;
using Gallelio.InspectR.Droid.Services;
using Gallelio.InspectR.Droid.Services.BiometricsService;
using Gallelio.InspectR.Droid.Services.Permissions;
using Gallelio.InspectR.Droid.Utility;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Abstract.Permissions;
using Gallelio.InspectR.Services.Biometrics;

namespace Gallelio.InspectR.Droid.IoC {
    /// <inheritdoc />
    public class AndroidModule : Module {
        /// <summary>
        /// The current <see cref="T:Xamarin.Forms.Platform.Android.FormsAppCompatActivity"/>
        /// </summary>
        protected MainActivity MainActivity { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidModule"/> class.
        /// </summary>
        /// <param name="mainActivity">The current activity</param>
        public AndroidModule(MainActivity mainActivity) {
            // Kept so Load can register this existing activity object instead of having the
            // container build one.
            MainActivity = mainActivity;
        }

        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder) {
            // biometrics
            if (BiometricsHelper.CanUseBiometricPrompt())
                builder.RegisterType<AndroidBiometricPromptBiometricsService>().As<IBiometricsService>();
            else
                builder.RegisterType<AndroidFingerprintBiometricsService>().As<IBiometricsService>();

            // Device media
            builder.RegisterType<AndroidDeviceMediaService>().As<IDeviceMediaService>();

            builder.RegisterType<AndroidDialogPresenter>().As<IDialogPresenter>();
            
            builder.RegisterType<AndroidFileSystemLocationProvider>().As<IFileSystemLocationProvider>();
            // Single instance because the keyboard service attaches a layout listener to the
            // activity window when constructed; one instance keeps one listener and one shared
            // IsKeyboardOpen state.
            builder.RegisterType<AndroidKeyboardService>().As<IKeyboardService>().SingleInstance();
            builder.RegisterType<AndroidLogService>().As<INativeLogService>();
            builder.RegisterType<AndroidPhoneService>().As<IPhoneService>();
            builder.RegisterType<AndroidPlatformService>().As<IPlatformService>();
            builder.RegisterType<AndroidToastService>().As<IToastService>();

            // Permissions
            builder.RegisterType<AndroidPhotoGalleryPermission>().As<IPhotoGalleryPermission>().SingleInstance();

            // Register Xamarin.Forms.Platform.Android.FormsAppCompatActivity
            builder.RegisterInstance(MainActivity)
                .AsSelf()
                .As<global::Android.App.Activity>()
                .As<Context>();

            // Register other Android services
            builder.RegisterAndroidService<InputMethodManager>(Context.InputMethodService);
            // The phone service constructor takes TelephonyManager and the keyboard service takes
            // InputMethodManager, so they resolve only while these registrations stay.
            builder.RegisterAndroidService<Android.App.KeyguardManager>(Context.KeyguardService);
            builder.RegisterAndroidService<TelephonyManager>(Context.TelephonyService);
        }
    }
}
