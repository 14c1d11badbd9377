/*
 * Wraps Xamarin.Essentials permission requests. One overload maps the platform status onto the
 * app's PermissionResult. The other, on any result but Granted, shows an alert with the given
 * justification that offers to open the app's settings, then returns false.
 */
using System.Threading.Tasks;
using Gallelio.InspectR.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace Gallelio.InspectR.Services
{
    public class PermissionsService
    {
        public async Task<PermissionResult> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            var status = await Permissions.RequestAsync<T>();
            switch (status)
            {
                case PermissionStatus.Granted:
                    return PermissionResult.Granted;
                case PermissionStatus.Unknown:
                    return PermissionResult.Unknown;
                case PermissionStatus.Disabled:
                    return PermissionResult.Disabled;
                // Denied and every other status not listed above, such as Restricted, are reported
                // as Denied.
                default:
                    return PermissionResult.Denied;
            }
        }

        public async Task<bool> RequestPermissionAsync<T>(string denialJustification) where T : BasePermission, new()
        {
            if (await RequestPermissionAsync<T>() == PermissionResult.Granted)
            {
                return true;
            }

            var currentPage = Application.Current.GetCurrentPage();
            var response = await currentPage.DisplayAlert("Permission Required", denialJustification, "Open Settings", "Cancel");
            if (response)
            {
                AppInfo.ShowSettingsUI();
            }

            // Returns false even when Settings is opened, since a grant made there is only seen by
            // a later request.
            return false;
        }
    }
}
