/*
 * Holds four user preferences in memory, loaded once from Application.Current.Properties when the
 * service is constructed. A key that was never saved falls back to a default: false for the two
 * "asked/shown" flags, true for the data-usage warning, and null for the last drawer page. Each
 * setter updates the in-memory property first, writes the same value under its "Prefs:" key, then
 * awaits SavePropertiesAsync, so getters never touch storage. Construction reads
 * Application.Current, so it must happen after the application object exists.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

using static Gallelio.InspectR.Extensions.DictionaryExtensions;

namespace Gallelio.InspectR.Services
{
    public class AppPreferencesService
    {
        private const string AskedForBiometricEnrollmentPropertyKey = "Prefs:AskedForBiometricEnrollment";
        private const string ShownPhotoGalleryOnboardingPropertyKey = "Prefs:ShownPhotoGalleryOnboarding";
        private const string ShowDataUsageWarningPropertyKey = "Prefs:ShowDataUsageWarning";
        private const string LastDrawerPagePropertyKey = "Prefs:LastDrawerPage";

        public AppPreferencesService()
        {
            AskedForBiometricEnrollment = Application.Current.Properties.GetOrDefault(AskedForBiometricEnrollmentPropertyKey, false);
            ShownPhotoGalleryOnboarding = Application.Current.Properties.GetOrDefault(ShownPhotoGalleryOnboardingPropertyKey, false);
            // Defaults to true, unlike the other flags, so the warning keeps showing until
            // something turns it off.
            ShowDataUsageWarning = Application.Current.Properties.GetOrDefault(ShowDataUsageWarningPropertyKey, true);
            // Null means no drawer page has been saved yet.
            LastDrawerPage = Application.Current.Properties.GetOrDefault(LastDrawerPagePropertyKey, default(string));
        }

        public bool AskedForBiometricEnrollment { get; private set; }

        public bool ShownPhotoGalleryOnboarding { get; private set; }

        public bool ShowDataUsageWarning { get; private set; }

        public string LastDrawerPage { get; private set; }

        public async Task SetAskedForBiometricEnrollmentAsync(bool askedForBiometricEnrollment)
        {
            AskedForBiometricEnrollment = askedForBiometricEnrollment;

            // The property is already updated before the save is awaited, so readers see the new
            // value even while the save is pending or if it fails.
            Application.Current.Properties[AskedForBiometricEnrollmentPropertyKey] = AskedForBiometricEnrollment;
            await Application.Current.SavePropertiesAsync();
        }

        public async Task SetShownPhotoGalleryOnboardingAsync(bool shownPhotoGalleryOnboarding)
        {
            ShownPhotoGalleryOnboarding = shownPhotoGalleryOnboarding;

            Application.Current.Properties[ShownPhotoGalleryOnboardingPropertyKey] = ShownPhotoGalleryOnboarding;
            await Application.Current.SavePropertiesAsync();
        }

        public async Task SetShowDataUsageWarningAsync(bool showDataUsageWarning)
        {
            ShowDataUsageWarning = showDataUsageWarning;

            Application.Current.Properties[ShowDataUsageWarningPropertyKey] = ShowDataUsageWarning;
            await Application.Current.SavePropertiesAsync();
        }

        public async Task SetLastDrawerPageAsync(string lastDrawerPage)
        {
            LastDrawerPage = lastDrawerPage;

            Application.Current.Properties[LastDrawerPagePropertyKey] = LastDrawerPage;
            await Application.Current.SavePropertiesAsync();
        }
    }
}
