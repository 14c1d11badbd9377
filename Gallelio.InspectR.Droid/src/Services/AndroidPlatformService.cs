/*
 * Gives shared code the device's Android ID as its unique identifier and ends the app by killing
 * its own process.
 */
using System.Text;
using Android.Provider;
using Android.OS;
using Gallelio.InspectR.Services.Abstract;

namespace Gallelio.InspectR.Droid.Services {
    class AndroidPlatformService : IPlatformService {
        public string GetDeviceUniqueId() =>
            Settings.Secure.GetString(global::Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);

        public void QuitApplication() {
            Process.KillProcess(Process.MyPid());
        }
    }
}
