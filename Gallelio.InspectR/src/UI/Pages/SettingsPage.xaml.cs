/*
 * Settings screen that binds to itself and offers biometric sign-in and a data-usage warning
 * preference. Each time it appears it asks the biometrics service whether biometrics are available
 * and enrolled, and it removes the security section when they are unavailable. Flipping the
 * biometric switch enrolls or unenrolls only when the switch disagrees with the current
 * enrollment, then re-queries the status. The warning flag is loaded from app preferences at
 * construction and written back through them, and async work runs through
 * AsyncHelper.SafeAsyncVoid from the synchronous handlers.
 */
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Biometrics;
using Gallelio.InspectR.Utility;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : ContentPage
	{
		/// <summary>
		/// Each of these properties resolves its service through Dependency.For on every access
		/// rather than caching it.
		/// </summary>
		protected IBiometricsService Biometrics => Dependency.For<IBiometricsService>();
		protected IToastService Toasts => Dependency.For<IToastService>();
		protected AppPreferencesService AppPreferences => Dependency.For<AppPreferencesService>();

		public string TitleString => "Fabrikam InspectR";

		private bool biometricsAvailable;
		public bool BiometricsAvailable
		{
			get => biometricsAvailable;
			set
			{
				biometricsAvailable = value;
				OnPropertyChanged(nameof(BiometricsAvailable));
			}
		}

		private bool biometricsEnabled;
		public bool BiometricsEnabled
		{
			get => biometricsEnabled;
			set
			{
				biometricsEnabled = value;
				OnPropertyChanged(nameof(BiometricsEnabled));
			}
		}

		private bool showDataUsageWarning;
		public bool ShowDataUsageWarning
		{
			get => showDataUsageWarning;
			// The backing field changes only after the save finishes, inside
			// SetShowDataUsageWarning.
			set => SetShowDataUsageWarning(value);
		}

		public SettingsPage()
		{
			InitializeComponent();
			NavigationPage.SetBackButtonTitle(this, "Back");
			// Assigns the backing field rather than the property, so loading the stored value does
			// not trigger a write back to preferences.
			showDataUsageWarning = AppPreferences.ShowDataUsageWarning;
			BindingContext = this;
		}

		protected override void OnAppearing()
		{
			AsyncHelper.SafeAsyncVoid(async () =>
			{
				base.OnAppearing();
				await UpdateBiometricsStatusAsync();

				if (!BiometricsAvailable)
				{
					// When biometrics are unavailable, the whole security section is dropped from
					// the table instead of being shown.
					Table.Root.Remove(SecuritySection);
				}
			});
		}

		private Task UpdateBiometricsStatusAsync()
		{
			return BiometricAuthSwitch.DisableWhile(async () =>
			{
				BiometricsAvailable = await Biometrics.AreBiometricsAvailableAsync();
				// The switch mirrors actual enrollment, not a saved setting.
				BiometricsEnabled = await Biometrics.AreBiometricsEnrolledAsync();
			});
		}

		private void ToggleBiometrics(object sender, ToggledEventArgs e)
		{
			AsyncHelper.SafeAsyncVoid(async () =>
			{
				if (!BiometricsAvailable)
				{
					return;
				}

				var currentlyEnrolled = await Biometrics.AreBiometricsEnrolledAsync();

				// Acts only when the switch disagrees with enrollment; for example, turning the
				// switch off while enrolled asks for confirmation, and choosing Cancel leaves
				// enrollment untouched.
				if (currentlyEnrolled && !e.Value)
				{
					var response = await DisplayAlert("Disable Biometrics", "Are you sure you want to turn off biometric sign-in? You can re-enable it from this screen if you change your mind later.", "Turn Off", "Cancel");
					if (response)
					{
						Log.Activity("SettingsPage", "User disabled biometric login");
						await Biometrics.UnenrollAsync();
						Toasts.ShowToast("Biometric sign-in disabled", ToastLength.Short);
					}
				}
				else if (e.Value && !currentlyEnrolled)
				{
					try
					{
						var result = await Biometrics.TryEnrollAsync("Enable Biometrics", "Confirm your identity to enable biometric sign-in", default(CancellationToken));
						if (result)
						{
							Log.Activity("SettingsPage", "User enabled biometric login");
							Toasts.ShowToast("Biometric sign-in successfully enabled", ToastLength.Short);
						}
						else
						{
							Log.Activity("SettingsPage", "User attempted to enable biometric login, but the attempt failed");
							await DisplayAlert("Enable Biometrics", "Could not enable biometric sign-in. If this issue persists, please contact Customer Service.", "OK");
						}
					}
					catch (TaskCanceledException)
					{
						Log.Activity("SettingsPage", "User started to enable biometric login but cancelled");
					}
				}

				// Re-reading the status brings the switch back to the real enrollment, so after
				// Cancel the switch shows enrolled again.
				await UpdateBiometricsStatusAsync();
			});
		}

		private void SetShowDataUsageWarning(bool value)
		{
			AsyncHelper.SafeAsyncVoid(async () =>
			{
				try
				{
					await AppPreferences.SetShowDataUsageWarningAsync(value);
				}
				finally
				{
					// Runs in finally so the property shows the stored value even when the save
					// throws.
					showDataUsageWarning = AppPreferences.ShowDataUsageWarning;
					OnPropertyChanged(nameof(ShowDataUsageWarning));
				}
			});
		}
	}
}
