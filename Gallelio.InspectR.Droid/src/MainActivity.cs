using Android.App;
using Android.Content.PM;
using Android.OS;
using Autofac;
using Gallelio.InspectR.Droid.IoC;
using Gallelio.InspectR.IoC;
using Xamarin.Forms.Platform.Android;

namespace Gallelio.InspectR.Droid {
    /// <summary>
    /// The launcher activity. Sets up Essentials and Forms, builds the container from the shared and
    /// Android modules, then hands the app built by the container to Forms.
    /// </summary>
    [Activity(Label = "InspectR", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity {
        /// <inheritdoc />
        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);

            Xamarin.Essentials.Platform.Init(this, bundle);
            Xamarin.Forms.Forms.Init(this, bundle);

            // CommonModule needs the native log service, which only AndroidModule registers.
            var builder = new ContainerBuilder();
            builder.RegisterModule<CommonModule>();
            builder.RegisterModule(new AndroidModule(this));
            Dependency.Initialize(builder.Build());

            LoadApplication(Dependency.Inject<App>());
        }
    }
}
