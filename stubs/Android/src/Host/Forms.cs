// Stands in for Xamarin.Forms' Android platform start (Xamarin.Forms.Forms.Init) and the services it gives Xamarin.Forms:
// the main loop, timers, named sizes and measuring, device info, system styles, Application.Properties kept in the app's
// files folder, renderer and effect registration, and the alerts, action sheets and prompts, which go to the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>True while an animation runs (the ticker is on): the host's finger waits for it, as Espresso does.</summary>
        public static bool Animating { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices(new Handler(Looper.MainLooper));
            Device.Info = new AndroidDeviceInfo();
            // The idiom is fixed to phone here. Xamarin.Forms derives phone or tablet from the
            // device's screen.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Ticker.SetDefault(null);
            Animating = false;
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });

            MessagingCenter.Subscribe<Page, AlertArguments>(activity, Page.AlertSignalName, (page, args) =>
                FormsScreen.Open(new ScreenDialog(args.Title, args.Message, new[] { args.Accept, args.Cancel },
                    answer => args.SetResult(answer != null && answer == args.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(activity, Page.ActionSheetSignalName, (page, args) =>
                FormsScreen.Open(new ScreenDialog(args.Title, null, new[] { args.Destruction }.Concat(args.Buttons).Append(args.Cancel),
                    answer => args.SetResult(answer ?? args.Cancel))));
            MessagingCenter.Subscribe<Page, PromptArguments>(activity, Page.PromptSignalName, (page, args) =>
                FormsScreen.Open(new ScreenDialog(args.Title, args.Message, new[] { args.Accept, args.Cancel },
                    answer => args.SetResult(answer == args.Cancel ? null
                        : args.MaxLength >= 0 && answer?.Length > args.MaxLength ? answer.Substring(0, args.MaxLength) : answer))
                    { IsPrompt = true, Placeholder = args.Placeholder, Text = args.InitialValue }));

            IsInitialized = true;
        }

        /// <summary>An activity destroyed shows no more dialogs.</summary>
        internal static void Unsubscribe(Context activity)
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(activity, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(activity, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(activity, Page.PromptSignalName);
        }

        private sealed class AndroidPlatformServices : IPlatformServices
        {
            private readonly Handler handler;

            public AndroidPlatformServices(Handler handler) => this.handler = handler;

            public bool IsInvokeRequired => !handler.Looper.IsCurrentThread;

            /// <summary>
            /// Always light here. Xamarin.Forms reads the night mode from the current
            /// configuration.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => handler.Post(action);

            public Ticker CreateTicker() => new LooperTicker(handler);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using MD5 md5 = MD5.Create();
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            // Android's text sizes in sp; an input control's default text is larger than a label's.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Body => 16,
                NamedSize.Caption => 12,
                NamedSize.Header => 96,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                _ => typeof(InputView).IsAssignableFrom(targetElementType) || targetElementType == typeof(Picker) ? 18 : 14
            };

            /// <summary>
            /// Every name gives the default colour here. Xamarin.Forms looks the name up among
            /// Android's colour resources.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using var client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(uri, cancellationToken);
                response.EnsureSuccessStatusCode();
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync());
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Android.App.Application.FilesPath);

            /// <summary>
            /// Only writes the address to the console. Xamarin.Forms starts an Android view intent
            /// that opens it in another app.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine($"[browser] {uri}");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                void tick()
                {
                    if (callback())
                        handler.PostDelayed(tick, (long)interval.TotalMilliseconds);
                }
                handler.PostDelayed(tick, (long)interval.TotalMilliseconds);
            }

            public void QuitApplication() => handler.Looper.Quit();

            // Text is measured with an average glyph of half its size and wrapped at the width given; controls a finger
            // touches are 48 high, as Material asks.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // The size is estimated from the text alone, whereas Xamarin.Forms measures the
                // element's native view. For example, a Label "Hello" at font size 14 with a width
                // of 100 gives width Min(5 × 7, 100) = 35, one line, and height 14 × 1.4 = 19.6. A
                // Button keeps at least 48.
                string text = view switch { Label l => l.Text, Button b => b.Text, InputView i => i.Text, _ => null };
                double fontSize = view is Label label ? label.FontSize : 14;
                double width = Math.Min((text?.Length ?? 0) * fontSize / 2, widthConstraint);
                double lines = width > 0 ? Math.Ceiling((text?.Length ?? 0) * fontSize / 2 / width) : 0;
                double height = Math.Max(lines * fontSize * 1.4, view is Label || view is Layout ? 0 : 48);
                return new SizeRequest(new Size(width, Math.Min(height, heightConstraint)));
            }
        }

        private sealed class LooperTicker : Ticker
        {
            private readonly Handler handler;
            private int generation;

            public LooperTicker(Handler handler) => this.handler = handler;

            protected override void EnableTimer()
            {
                int mine = ++generation;
                Animating = true;
                void frame()
                {
                    if (mine != generation)
                        return;
                    SendSignals(-1);
                    handler.PostDelayed(frame, 16);
                }
                handler.PostDelayed(frame, 16);
            }

            protected override void DisableTimer()
            {
                generation++;
                Animating = false;
            }
        }

        private sealed class AndroidDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// Fixed sizes here, whatever the device. Xamarin.Forms reads the pixel size and
            /// scaling from the display metrics.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        private sealed class ResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(24),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(16),
                [Device.Styles.BodyStyleKey] = LabelStyle(14),
                [Device.Styles.CaptionStyleKey] = LabelStyle(12),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14)
            };

            private static Style LabelStyle(double fontSize) =>
                new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
        }

        /// <summary>Keeps Application.Properties in PropertyStore.forms in the app's files folder.</summary>
        private sealed class PropertiesDeserializer : IDeserializer
        {
            private static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

            private static string FilePath => Path.Combine(Android.App.Application.FilesPath, "PropertyStore.forms");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (!File.Exists(FilePath))
                    return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
                using FileStream stream = File.OpenRead(FilePath);
                return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                using FileStream stream = File.Create(FilePath);
                serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }

        private sealed class FolderStore : IIsolatedStorageFile
        {
            private readonly string root;

            public FolderStore(string root) => this.root = root;

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(root, path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(root, path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(root, path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access, share));
        }
    }
}
