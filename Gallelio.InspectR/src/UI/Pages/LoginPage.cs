/*
 * Builds the sign-in screen in code, binds it to a LoginViewModel, and runs a startup sequence
 * when the page appears: location permissions, a server health check, a check of saved
 * credentials, then an optional biometric prompt. Lifecycle callbacks set appComingToForeground,
 * and OnAppearing clears it, so the full sequence runs after an app start or resume but not when
 * the user navigates back to this page. Password, biometric and saved-token sign-ins all end in
 * NavigateToMainAsync, which replaces this page with MainPage. Any blocking problem puts the view
 * model into an unavailable state, and bindings then swap the login form for a notice frame.
 * biometricAuthCancellationSource is shared by OnAppSleep and
 * PerformBiometricAuthIfAvailableAsync, so a pending biometric prompt can be cancelled when the
 * app goes to sleep.
 */
using Humanizer;

using FFImageLoading.Svg.Forms;
using Gallelio.InspectR.Converters;
using Gallelio.InspectR.Effects;
using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.Services.Biometrics;
using Gallelio.InspectR.UI.Dialogs;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Utility.UI.Controls;
using Gallelio.InspectR.Utility.UI.Dialogs;
using Gallelio.InspectR.ViewModels;

using Microsoft.Extensions.Options;

using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using Keyboard = Xamarin.Forms.Keyboard;
using Application = Xamarin.Forms.Application;
using Entry = Xamarin.Forms.Entry;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Page = Xamarin.Forms.Page;
using ScrollView = Xamarin.Forms.ScrollView;
using VisualElement = Xamarin.Forms.VisualElement;

namespace Gallelio.InspectR.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage, IApplicationEventHandler
    {
        /// <summary>
        /// Used by both the health check and the saved-token check; Humanizer's Seconds() turns 5
        /// into a five-second TimeSpan.
        /// </summary>
        private const int LoginCheckTimeout = 5;

        /// <summary>
        /// These controls are assigned only by InitializeComponent, so they are null until it has
        /// run.
        /// </summary>
        private ScrollView ScrollView;
        private StackLayout MainStack;
        private Frame LoginFrame;
        private Entry Username;
        private Entry Password;
        private Frame UnavailableFrame;
        private Button LoginButton;

        /// <summary>
        /// Set by the lifecycle callbacks and cleared by OnAppearing once it starts the startup
        /// checks.
        /// </summary>
        private bool appComingToForeground;
        /// <summary>
        /// Stops a second OnAppearing run from starting while an earlier async run is still
        /// awaiting.
        /// </summary>
        private bool isInOnAppearing;
        /// <summary>
        /// Replaced on each biometric attempt, and cancelled and set to null when the app sleeps.
        /// </summary>
        private CancellationTokenSource biometricAuthCancellationSource;

        /// <summary>
        /// Model and BindingContext are set first so that the bindings created in
        /// InitializeComponent resolve against this view model; InitializeComponent must run before
        /// the event wiring below, because Username and Password are created there.
        /// </summary>
        public LoginPage()
        {
            Model = new LoginViewModel();
            BindingContext = Model;

            InitializeComponent();

            // Pressing the Next return key on the username entry moves focus to the password
            // entry.
            Username.Completed += (_, _) => Password.Focus();
            KeyboardService.KeyboardShown += OnKeyboardShownHidden;
            KeyboardService.KeyboardHidden += OnKeyboardShownHidden;
        }

        /// <summary>
        /// Bound by CreateVersionRow with this page as the binding source, not through Model.
        /// </summary>
        public string AppVersionString => $"InspectR v{GeneralOptions.AppVersion}";

        public string EnvironmentString => string.Empty;

        public LoginViewModel Model { get; }

        /// <summary>
        /// Each of these properties resolves its service from IoC on every access; none of them
        /// caches the result.
        /// </summary>
        private AppPreferencesService AppPreferences => IoC.Dependency.For<AppPreferencesService>();
        private AuthApi AuthApi => IoC.Dependency.For<AuthApi>();
        private AuthStorage AuthStorage => IoC.Dependency.For<AuthStorage>();
        private GeneralApi GeneralApi => IoC.Dependency.For<GeneralApi>();
        private GeneralOptions GeneralOptions => IoC.Dependency.For<IOptions<GeneralOptions>>().Value;
        private IGeolocationService Geolocation => IoC.Dependency.For<IGeolocationService>();
        private HelpAndSupportService HelpAndSupportService => IoC.Dependency.For<HelpAndSupportService>();
        private IToastService Toasts => IoC.Dependency.For<IToastService>();
        private IBiometricsService Biometrics => IoC.Dependency.For<IBiometricsService>();
        private IKeyboardService KeyboardService => IoC.Dependency.For<IKeyboardService>();
        private PermissionsService Permissions => IoC.Dependency.For<PermissionsService>();
        private IPlatformService PlatformService => IoC.Dependency.For<IPlatformService>();


        #region Interface implementations

        /// <summary>
        /// A fresh start always counts as coming to the foreground, so the first OnAppearing runs
        /// the full startup sequence.
        /// </summary>
        public void OnAppStart()
        {
            appComingToForeground = true;
        }

        /// <summary>
        /// On iOS the flag is set by iOS_WillEnterForeground instead, so resume only sets it on
        /// other platforms.
        /// </summary>
        public void OnAppResume()
        {
            if (Device.RuntimePlatform != Device.iOS)
            {
                appComingToForeground = true;
            }
        }

        /// <summary>
        /// Cancelling ends any biometric prompt that is still open. Clearing the field makes the
        /// next attempt create its own source.
        /// </summary>
        public void OnAppSleep()
        {
            this.biometricAuthCancellationSource?.Cancel();
            this.biometricAuthCancellationSource = null;
        }

        public void iOS_WillEnterForeground()
        {
            appComingToForeground = true;
        }

        #endregion

        #region Event overrides

        /// <summary>
        /// The work runs through AsyncHelper.SafeAsyncVoid because OnAppearing cannot be awaited;
        /// isInOnAppearing drops any call that overlaps a run still in progress.
        /// </summary>
        protected override void OnAppearing()
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                if (isInOnAppearing)
                    return;
                isInOnAppearing = true;

                //use SafeArea padding on iOS to avoid issues on iPhone X/Xs/Xr
                MainStack.Padding = this.On<iOS>().SafeAreaInsets();

                //Pop all pages other than this one from nav stack if we're coming back from sign out on iOS
                foreach (Page page in this.Navigation.NavigationStack)
                {
                    // Every page other than this one is disposed if it is IDisposable and then
                    // removed, leaving this page alone on the navigation stack.
                    if (!ReferenceEquals(page, this))
                    {
                        (page as IDisposable)?.Dispose();
                        this.Navigation.RemovePage(page);
                    }
                }

                // The catch makes the form available again before rethrowing to SafeAsyncVoid. The
                // finally resets the re-entry flag on every exit, including the early returns.
                try
                {
                    //Find out if the biometric buttons and such should be shown
                    await UpdateBiometricStatus();

                    // When the page is reached by navigating back, this block is skipped and only
                    // the biometric status refresh above runs.
                    if (appComingToForeground)
                    {
                        // Cleared before the awaits below, so an appearance during or after them
                        // does not repeat the checks.
                        appComingToForeground = false;

                        //This is currently used to pre-fill the username / email after signing out
                        if (!string.IsNullOrWhiteSpace(AuthStorage.LastSignedInUsername))
                            Model.Username = AuthStorage.LastSignedInUsername;

                        //Permissions ONLY need to be checked when the app comes into the foreground, not when we nav back to this page
                        if (!await CheckPermissionsAsync())
                        {
                            // CheckPermissionsAsync has already put the page into the unavailable
                            // state with an Open Settings action, so returning here leaves that
                            // notice on screen.
                            Log.Activity(nameof(LoginPage), "Permissions check failed upon login page appearing");
                            return;
                        }
                        else
                            Log.Activity(nameof(LoginPage), "Permissions check done after login page appearing");

                        //The server status check
                        if (!await CheckServerStatusAsync())
                            return;

                        // A true result means navigation to the main page has already happened, or
                        // the servers are down, so the page must not be made available or prompt for
                        // biometrics.
                        if (await CheckLoginStatusAsync())
                            return;

                        // Reached only when permissions are granted, the servers are not in
                        // maintenance, and no automatic sign-in took place; the biometric prompt
                        // is then shown if credentials are enrolled.
                        MakeAvailable();
                        await PerformBiometricAuthIfAvailableAsync();
                    }
                }
                catch
                {
                    MakeAvailable();
                    throw;
                }
                finally
                {
                    isInOnAppearing = false;
                }
            });
        }

        /// <summary>
        /// Returns true only when a saved token was accepted and navigation happened, or when the
        /// maintenance error code came back. For example, with saved credentials and a stored
        /// username, IsLoggedInAsync returning true marks the user signed in, navigates, and
        /// returns true; with no saved credentials the check is skipped, the form fades in, and the
        /// method returns false.
        /// </summary>
        private async Task<bool> CheckLoginStatusAsync()
        {
            try
            {
                //If there are existing credentials saved, check that they're still valid
                if (AuthApi.HasCredentials && !string.IsNullOrWhiteSpace(AuthStorage.LastSignedInUsername))
                {
                    //Hide contents during auto-login, to avoid text flickery
                    LoginFrame.Opacity = 0;
                    // The form is hidden while the token check runs, and every path that returns
                    // false fades both parts back to full opacity.
                    LoginButton.Opacity = 0;

                    //Attempt the login check
                    var loggedIn = await this.WithActivityMessageAsync("Please wait...",
                        () => AuthApi.IsLoggedInAsync(LoginCheckTimeout.Seconds()));

                    // A false result falls through to the fade-in below, leaving the form ready
                    // for a manual sign-in.
                    if (loggedIn)
                    {
                        Log.Activity(nameof(LoginPage), "Automatic login succeeded; moving to main page immediately");

                        //If the existing token is valid, log in immediately
                        AuthStorage.IsSignedIn = true;
                        await NavigateToMainAsync();
                        return true;
                    }
                }

                //Make contents visible now that login check has been performed
                await Task.WhenAll(LoginFrame.FadeTo(1), LoginButton.FadeTo(1));
            }
            catch (ApiCallException e) when (e.ErrorCodes.Contains("-314159"))
            {
                // The maintenance error code is handled the same way in CheckServerStatusAsync.
                // Returning true keeps the caller from MakeAvailable, which would clear this notice.
                MakeUnavailable("Down For Maintenance",
                    "The application servers are currently offline due to scheduled maintenance, and you will be unable to sign in. Please try again later.");
                // No fade-in is needed here, because AppUnavailable hides LoginFrame and
                // LoginButton through their bindings.
                return true;
            }
            catch (ApiCallException e)
            {
                // Other API errors are logged, and the form is faded back in for a manual sign-in.
                Log.Error("An error occurred during initial login page status check:");
                Log.Error(e.ToString());
                await Task.WhenAll(LoginFrame.FadeTo(1), LoginButton.FadeTo(1));
            }

            // False tells OnAppearing to make the page available and offer biometrics.
            return false;
        }

        /// <summary>
        /// Returns false only for the maintenance error code, after showing the maintenance notice.
        /// Other API errors are logged and treated as passing, so startup continues to the
        /// credential check. Exceptions that are not ApiCallException propagate to the catch in
        /// OnAppearing.
        /// </summary>
        private async Task<bool> CheckServerStatusAsync()
        {
            try
            {
                await GeneralApi.HealthCheckAsync(LoginCheckTimeout.Seconds());
            }
            catch (ApiCallException e) when (e.ErrorCodes.Contains("-314159"))
            {
                MakeUnavailable("Down For Maintenance",
                    "The application servers are currently offline due to scheduled maintenance, and you will be unable to sign in. Please try again later.");
                return false;
            }
            catch (ApiCallException e)
            {
                Log.Error("An error occurred during initial login page status check:");
                Log.Error(e.ToString());
            }

            return true;
        }

        /// <summary>
        /// Setting AppUnavailable to false reverses the visibility bindings: LoginFrame and
        /// LoginButton show and UnavailableFrame hides. The notice fields are cleared so that an
        /// old message or action does not remain.
        /// </summary>
        private void MakeAvailable()
        {
            Model.AppUnavailable = false;
            Model.UnavailableTitle = null;
            Model.UnavailableMessage = null;
            Model.UnavailableAction = null;
        }

        /// <summary>
        /// The notice gets an action button only when both the text and the handler are given;
        /// otherwise UnavailableAction is null, which hides the button through NotNullConverter.
        /// AppUnavailable is set last, so the frame switch happens after the notice content is in
        /// place.
        /// </summary>
        private void MakeUnavailable(string title, string message, string actionText = null, EventHandler<object> actionHandler = null)
        {
            Model.UnavailableTitle = title;
            Model.UnavailableMessage = message;
            if (!string.IsNullOrEmpty(actionText) && actionHandler != null)
                Model.UnavailableAction = new UiAction(new Utility.EventCommand(actionHandler)) { ActionText = actionText };
            else
                Model.UnavailableAction = null;
            Model.AppUnavailable = true;
        }

        /// <summary>
        /// Checks location-when-in-use permission first and, on iOS only, precise location. Each
        /// failure leaves the page unavailable with an Open Settings action and returns false. True
        /// means every required permission is granted.
        /// </summary>
        private async Task<bool> CheckPermissionsAsync()
        {
            //Location (required for app use)
            if (!await Permissions.RequestPermissionAsync<Permissions.LocationWhenInUse>(
                "You must grant this app permissions to access your location in order to sign in. " +
                "Because you have previously denied access, you must grant the permission manually in your device settings."))
            {
                MakeUnavailable(
                    "Permissions Required",
                    "You must grant this app permissions to access your location in order to sign in. " +
                    "Because you have previously denied access, you must grant the permission manually in your device settings.",
                    actionText: "Open Settings",
                    (o, e) => AppInfo.ShowSettingsUI());

                return false;
            }

//iOS 14 introduced "Reduced Accuracy" location permissions, and you have to tell the user to put the app in "Precise" mode for camera use
//Plugin.Media tries to apply GPS metadata even when location is off and it crashes when it doesn't have permission, so this check prevents that
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The request is made only when precise location is not already approved, so users
                // who have already allowed it see no prompt.
                bool preciseLocationApproved = await Geolocation.CheckForPreciseLocationAsync();

                if (!preciseLocationApproved)
                {
                    //RequestPreciseLocationAsync() generates an alert on its own
                    preciseLocationApproved = await Geolocation.RequestPreciseLocationAsync();
                }

                // This also covers the case where the request above was refused.
                if (!preciseLocationApproved)
                {
                    MakeUnavailable(
                        "Precise Location Required",
                        "You must grant this app permissions to access your Precise location so that photos taken for inspections contain an accurate location tag.",
                        actionText: "Open Settings",
                        (o, e) => AppInfo.ShowSettingsUI());

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the password sign-in. It first re-checks permissions, then requests a token, then
        /// handles biometric enrollment and a switch of user, and finally navigates. On failure it
        /// clears the password and shows an error.
        /// </summary>
        private void OnLoginButtonClicked(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                // If AuthApi resolves to null, the tap does nothing.
                if (AuthApi == null)
                    return;

                if (!await CheckPermissionsAsync())
                {
                    Log.Activity(nameof(LoginPage), "Permissions check failed while attempting to log in");
                    return;
                }

                // Both values are captured before the token request, because the stored username
                // is overwritten after a successful sign-in, and the user-switch check further
                // down must compare against the previous user.
                var wereBiometricsEnabled = await this.Biometrics.AreBiometricsEnrolledAsync();
                var lastSignedInUsername = AuthStorage.LastSignedInUsername;

                var success = await this.WithActivityMessageAsync("Logging in...",
                    () => AuthApi.GetAuthTokenCredentialsAsync(Model.Username, Model.Password));

                // The logged outcome comes from the boolean that GetAuthTokenCredentialsAsync
                // returns.
                Log.Activity(nameof(LoginPage), "Login attempt was " + (success ? "successful" : "unsuccessful"));

                if (success)
                {
                    //This is kept to pre-fill the username field when resuming the app
                    await AuthStorage.UpdateLastSignedInUsernameAsync(Model.Username);

                    //Ask if the user wants to enable biometrics on this device
                    var canEnrollBiometrics = await this.Biometrics.AreBiometricsAvailableAsync();
                    // Ends up true only when the device supports biometrics and none are enrolled
                    // yet.
                    if (canEnrollBiometrics)
                        canEnrollBiometrics = !await this.Biometrics.AreBiometricsEnrolledAsync();
                    // The asked flag is stored before the alert is shown, so answering No,
                    // cancelling or failing enrollment still counts as having been asked.
                    if (canEnrollBiometrics && !AppPreferences.AskedForBiometricEnrollment)
                    {
                        await this.AppPreferences.SetAskedForBiometricEnrollmentAsync(true);
                        var confirm = await this.DisplayAlert("Enable Biometrics", "Would you like to enable biometrics sign-in? " +
                            "This will allow logging into your MAPS account without a password on this device.", "Yes", "No");
                        if (confirm)
                        {
                            // Outcomes: enrolled shows a toast; errored means ErrorUtility has
                            // already shown a message, so nothing more is shown; a cancel shows
                            // failedReason with the settings hint; any other failure falls back to
                            // the generic message.
                            var enrolled = false;
                            var errored = false;
                            var failedReason = string.Empty;

                            Log.Activity(nameof(LoginPage), "User opted into biometrics, attempting enrollment");

                            try
                            {
                                enrolled = await this.Biometrics.TryEnrollAsync(
                                    "Enable Biometrics", 
                                    "Confirm your identity to enable biometric sign-in", 
                                    default);

                                if (enrolled)
                                    Log.Activity(nameof(LoginPage), "Biometrics enrollment succeeded");
                                else
                                    Log.Activity(nameof(LoginPage), "Biometrics enrollment failed");
                            }
                            catch (TaskCanceledException)
                            {
                                Log.Activity(nameof(LoginPage), "Biometrics enrollment was cancelled");
                                failedReason = "If you change your mind, you can enable biometrics sign-in later in the app settings.";
                            }
                            catch (Exception ex)
                            {
                                errored = true;
                                await ErrorUtility.ShowErrorMessageAsync(ex);
                            }

                            // Only one of the three outcomes below produces any feedback.
                            if (enrolled)
                            {
                                Toasts.ShowToast("Biometric sign-in successfully enabled", ToastLength.Short);
                            }
                            else if (!errored)
                            {
                                if (string.IsNullOrWhiteSpace(failedReason))
                                    failedReason = "Could not enable biometric sign-in. You can try to enable it again later in the app settings.";
                                await this.DisplayAlert("Enable Biometrics", failedReason, "OK");
                            }
                        }
                    }

                    //For security reasons, the last-signed in user's biometrics are disabled when signing in as someone else
                    if (wereBiometricsEnabled &&
                        lastSignedInUsername != null &&
                        !lastSignedInUsername.Equals(Model.Username, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Activity(nameof(LoginPage), "Biometrics were disabled because the user \"" + Model.Username + 
                            "\" signed in, but the biometric credentials were for \"" + lastSignedInUsername + "\"");
                        await this.Biometrics.UnenrollAsync();
                        await this.DisplayAlert("Biometrics Disabled", "Biometric sign-in was disabled because you signed in with a " +
                            "different username than last time. Biometrics may be re-enabled in the application settings.", "OK");
                    }

                    //Flag user as signed in and navigate to app main page
                    AuthStorage.IsSignedIn = true;

                    //Disable the login page to hide the "shifting" behavior that occurs due to the modal nav animation not capturing the raised
                    //keyboard properly, seems to work okay otherwise
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS the page is disabled for 500 ms before navigating and then
                        // enabled again.
                        this.IsEnabled = false;
                        await Task.Delay(500);
                        this.IsEnabled = true;
                    }

                    await NavigateToMainAsync();
                }
                else
                {
                    // Only the password is cleared; the username stays filled in for the next
                    // attempt.
                    Log.Activity(nameof(LoginPage), "Login attempt failed");

                    //Let the user know their username or password was incorrect
                    Password.Text = string.Empty;
                    await DisplayAlert("Error", "Invalid Login, try again", "OK");
                }
            });
        }

        /// <summary>
        /// Uses the same path as the automatic prompt, so a tap cancels any pending attempt and
        /// starts a new one.
        /// </summary>
        private void OnFingerprintButtonClicked(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(PerformBiometricAuthIfAvailableAsync);
        }

        private void OnForgotPasswordClicked(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                // The validation callback returns an error message for blank or whitespace-only
                // input and null when the input is valid.
                var result = await new PromptDialog()
                    .SetInputKeyboard(Keyboard.Email)
                    .SetInputPlaceholder("MAPS Username")
                    .SetPositiveText("Submit")
                    .SetValidationCallback(input => input.IsNullOrWhiteSpace() ? "Username is required" : null)
                    .ShowDialogAsync("Forgot Password", "Enter your MAPS username to request a password reset");

                // Any button other than the positive one closes the dialog with no request.
                if (result.Button == DialogButton.Positive)
                {
                    Log.Activity(nameof(LoginPage), "User requested a password reset");

                    var resetSuccess =
                        await this.WithActivityMessageAsync("Please wait...", async () => await AuthApi.RequestPasswordResetAsync(result.Value));

                    // The toast or the error alert depends only on the boolean that
                    // RequestPasswordResetAsync returns.
                    if (resetSuccess)
                        Toasts.ShowToast("Password reset e-mail sent", ToastLength.Short);
                    else
                        await DisplayAlert("Error", "Failed to send password reset e-mail. Please contact customer service.", "OK");
                }
            });
        }

        private void OnHelpAndSupportClicked(object sender, EventArgs e)
        {
            // Passes this page to the support service.
            AsyncHelper.SafeAsyncVoid(() => HelpAndSupportService.SubmitSupportRequestAsync(this));
        }

        /// <summary>
        /// Both keyboard events trigger the same scroll; ScrollToBottom reads the keyboard state
        /// itself to choose the target.
        /// </summary>
        private void OnKeyboardShownHidden()
        {
            // Runs through SafeAsyncVoid because the keyboard events are plain synchronous
            // callbacks.
            AsyncHelper.SafeAsyncVoid(ScrollToBottom);
        }

        private void OnInputChanged(object sender, TextChangedEventArgs e)
        {
            ValidateInput();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Bound to LoginButton.IsEnabled. Because IsNullOrEmpty is used, a username of only spaces
        /// still enables the button.
        /// </summary>
        private void ValidateInput()
        {
            Model.CanLogIn = !Model.Username.IsNullOrEmpty() && !Model.Password.IsNullOrEmpty();
        }

        /// <summary>
        /// Returns at once when no biometrics are enrolled. Success signs in and navigates. A
        /// failed prompt, a rejected token, or the two credential-expiry error codes all remove the
        /// enrollment. Cancellation only logs. The finally refreshes the biometric status on every
        /// exit, so the button hides once credentials have been removed.
        /// </summary>
        private async Task PerformBiometricAuthIfAvailableAsync()
        {
            if (!await this.Biometrics.AreBiometricsEnrolledAsync())
                return;

            //Cancel any existing biometric auth attempt and create a new cancellation token in case this was triggered from the fingerprint button
            this.biometricAuthCancellationSource?.Cancel();
            // Each attempt owns a new source, which OnAppSleep or a later attempt can cancel.
            this.biometricAuthCancellationSource = new CancellationTokenSource();

            try
            {
                var (success, token) = await this.Biometrics.TryAuthenticateAsync("Sign In", "Use biometrics to sign into your account",
                    this.biometricAuthCancellationSource.Token);
                Log.Activity(nameof(LoginPage), "Biometric login attempt " + (success ? "succeeded" : "failed"));

                if (success)
                {
                    //Attempt to log into the API with biometric credentials
                    var loggedIn = await this.WithActivityMessageAsync("Logging in...",
                        () => AuthApi.GetAuthTokenBiometricsAsync(token));

                    if (loggedIn)
                    {
                        AuthStorage.IsSignedIn = true;
                        await NavigateToMainAsync();
                        return;
                    }
                }

                // Reached when the biometric prompt fails or when the API rejects the biometric
                // token.
                await this.DisplayAlert("Failed", "Biometric sign-in failed. Please sign in " +
                    "with your MAPS credentials.", "OK");

                //Clear biometric credentials if they were invalid
                await this.Biometrics.UnenrollAsync();
            }
            catch (TaskCanceledException)
            {
                // A cancelled prompt keeps the enrollment, so biometrics can be tried again later.
                Log.Activity(nameof(LoginPage), "Biometric login attempt was cancelled");
            }
            catch (ApiCallException e) when (e.ErrorCodes.ContainsOneOf("-9005", "-9006"))
            {
                //Handle user having changed their password or username
                await this.DisplayAlert("Credentials Expired", "Your biometric credentials have expired and you will need to sign in with your MAPS " +
                    "username and password. Once you sign in, you can re-enable biometrics in the application settings.", "OK");

                //Clear biometric credentials when they've expired
                await this.Biometrics.UnenrollAsync();
            }
            finally
            {
                // This also runs after a successful navigation, since return passes through
                // finally.
                await UpdateBiometricStatus();
            }
        }

        private async Task UpdateBiometricStatus()
        {
            // The button needs both enrolled biometrics and a stored username. OpacityConverter
            // maps this flag to an opacity of 1 or 0, and a tap while the button is hidden still
            // meets the enrollment check in PerformBiometricAuthIfAvailableAsync.
            Model.BiometricAuthAvailable = await this.Biometrics.AreBiometricsEnrolledAsync() && !string.IsNullOrWhiteSpace(AuthStorage.LastSignedInUsername);
            var biometricType = await this.Biometrics.GetBiometricsTypeAsync();
            // Selects the icon and tooltip through the two BooleanSelectorConverter resources.
            Model.BiometricAuthIsFacialRecognition = biometricType == BiometricsType.FaceRecognition;
        }

        private async Task ScrollToBottom()
        {
            // Waits 200 ms before reading the keyboard state that decides the scroll target.
            await Task.Delay(200);

            // Scrolls to a vertical offset equal to the keyboard height while the keyboard is
            // open, and back to the top when it is closed.
            await ScrollView.ScrollToAsync(0, KeyboardService.IsKeyboardOpen ? KeyboardService.KeyboardHeight : 0, true);
        }

        private async Task NavigateToMainAsync()
        {
            // MainPage is pushed before this page is removed, so the stack is never empty and
            // MainPage is left as its only page.
            await this.Navigation.PushAsync(new MainPage());
            this.Navigation.RemovePage(this);
        }
        #endregion

        /// <summary>
        /// Builds the whole visual tree in code. The local resource dictionary is created first
        /// because the bindings below look up its converters through FindResource; InvertConverter,
        /// NotNullConverter, ThemePrimary and MaterialIconFont are not in it, so they are looked up
        /// in the application resources.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "OpacityConverter", new BooleanSelectorConverter<double> { ValueWhenFalse = 0d, ValueWhenTrue = 1d } },
                { "BiometricIconConverter", new BooleanSelectorConverter<string> { ValueWhenFalse = "\uDB80\uDE37", ValueWhenTrue = "\uDB83\uDC7B" } },
                {
                    "BiometricTooltipConverter", new BooleanSelectorConverter<string>
                    {
                        ValueWhenFalse = "Sign in with biometrics",
                        ValueWhenTrue = Device.RuntimePlatform == Device.iOS ? "Sign in with Face ID" : "Sign in with face recognition"
                    }
                }
            };

            Visual = VisualMarker.Material;
            NavigationPage.SetHasNavigationBar(this, false);
            SetValue(NavBar.ColorProperty, FindResource<Color>("ThemePrimary"));
            Padding = new Thickness(0);

            var background = new Image
            {
                Aspect = Aspect.AspectFill,
                Source = "background.jpg"
            };
            AbsoluteLayout.SetLayoutBounds(background, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(background, AbsoluteLayoutFlags.All);

            var logo = new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                Source = "MillenniumLogoText.svg",
                WidthRequest = 300,
                Margin = new Thickness(0, 80, 0, 0)
            };

            // Sign-in form
            var signInTitle = new Label
            {
                Text = "Sign In",
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontSize = 26
            };

            var signInHint = new Label
            {
                Text = "Use your MAPS credentials.",
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, -5, 0, 10),
                TextColor = Color.White,
                FontSize = 16
            };

            Username = new Entry
            {
                Placeholder = "Username",
                PlaceholderColor = Color.FromHex("#33FFFFFF"),
                Keyboard = Keyboard.Email,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                ReturnType = ReturnType.Next,
                BackgroundColor = FindResource<Color>("ThemePrimary")
            };
            Username.SetBinding(Entry.TextProperty, "Username");
            Username.SetValue(AutoFill.TypeProperty, AutofillContentType.Username);
            AbsoluteLayout.SetLayoutBounds(Username, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(Username, AbsoluteLayoutFlags.All);
            Username.TextChanged += OnInputChanged;

            var biometricButton = new IconButton
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };
            biometricButton.SetBinding(VisualElement.OpacityProperty, new Binding("BiometricAuthAvailable", converter: FindResource<IValueConverter>("OpacityConverter")));
            biometricButton.SetBinding(IconButton.IconProperty, new Binding("BiometricAuthIsFacialRecognition", converter: FindResource<IValueConverter>("BiometricIconConverter")));
            biometricButton.SetValue(IconButton.IconSizeProperty, 32d);
            biometricButton.SetBinding(Tooltip.TooltipTextProperty, new Binding("BiometricAuthIsFacialRecognition", converter: FindResource<IValueConverter>("BiometricTooltipConverter")));
            AbsoluteLayout.SetLayoutBounds(biometricButton, new Rectangle(1, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(biometricButton, AbsoluteLayoutFlags.PositionProportional);
            biometricButton.Clicked += OnFingerprintButtonClicked;

            var usernameRow = new AbsoluteLayout
            {
                Children = { Username, biometricButton }
            };

            Password = new Entry
            {
                Placeholder = "Password",
                PlaceholderColor = Color.FromHex("#33FFFFFF"),
                IsPassword = true,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                ReturnType = ReturnType.Done,
                BackgroundColor = FindResource<Color>("ThemePrimary")
            };
            Password.SetBinding(Entry.TextProperty, "Password");
            Password.SetValue(AutoFill.TypeProperty, AutofillContentType.Password);
            Password.TextChanged += OnInputChanged;

            var forgotPasswordButton = new FlatButton
            {
                CornerRadius = 0,
                Text = "Problems signing in?",
                TextColor = Color.White,
                ImageSource = CreateIcon("\uDB80\uDF3F")
            };
            forgotPasswordButton.Clicked += OnForgotPasswordClicked;

            LoginFrame = CreateOverlayFrame(new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    signInTitle,
                    signInHint,
                    usernameRow,
                    Password,
                    forgotPasswordButton,
                    CreateHelpAndSupportButton(),
                    CreateVersionRow()
                }
            });
            LoginFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("AppUnavailable", converter: FindResource<IValueConverter>("InvertConverter")));

            // Service unavailable notice
            var unavailableTitle = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontSize = 26
            };
            unavailableTitle.SetBinding(Label.TextProperty, "UnavailableTitle");

            var unavailableMessage = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 4, 0, 12),
                TextColor = Color.White,
                FontSize = 16
            };
            unavailableMessage.SetBinding(Label.TextProperty, "UnavailableMessage");

            var unavailableActionButton = new FlatButton
            {
                CornerRadius = 0,
                TextColor = Color.White,
                ImageSource = CreateIcon("\uDB81\uDC93")
            };
            unavailableActionButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("UnavailableAction", converter: FindResource<IValueConverter>("NotNullConverter")));
            unavailableActionButton.SetBinding(Button.TextProperty, "UnavailableAction.ActionText");
            unavailableActionButton.SetBinding(Button.CommandProperty, "UnavailableAction.Command");
            unavailableActionButton.SetBinding(Button.CommandParameterProperty, "UnavailableAction.CommandParameter");

            UnavailableFrame = CreateOverlayFrame(new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    unavailableTitle,
                    unavailableMessage,
                    unavailableActionButton,
                    CreateHelpAndSupportButton(),
                    CreateVersionRow()
                }
            });
            UnavailableFrame.SetBinding(VisualElement.IsVisibleProperty, "AppUnavailable");

            LoginButton = new Button
            {
                Text = "Sign In",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                BackgroundColor = Color.FromHex("#51688F"),
                HeightRequest = 60,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(10, 20, 10, 0) : new Thickness(0, 20, 0, 0),
                CornerRadius = Device.RuntimePlatform == Device.iOS ? 8 : 0
            };
            LoginButton.SetBinding(VisualElement.IsEnabledProperty, "CanLogIn");
            LoginButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("AppUnavailable", converter: FindResource<IValueConverter>("InvertConverter")));
            LoginButton.Clicked += OnLoginButtonClicked;

            MainStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
                Children = { logo, LoginFrame, UnavailableFrame, LoginButton }
            };

            ScrollView = new ScrollView
            {
                Content = MainStack
            };
            AbsoluteLayout.SetLayoutBounds(ScrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(ScrollView, AbsoluteLayoutFlags.All);

            Content = new AbsoluteLayout
            {
                Children = { background, ScrollView }
            };

            // Named as in XAML, so each named element can be found by its name.
            ScrollView.StyleId = nameof(ScrollView);
            MainStack.StyleId = nameof(MainStack);
            LoginFrame.StyleId = nameof(LoginFrame);
            Username.StyleId = nameof(Username);
            Password.StyleId = nameof(Password);
            UnavailableFrame.StyleId = nameof(UnavailableFrame);
            LoginButton.StyleId = nameof(LoginButton);
        }

        /// <summary>
        /// Looks in the page's own resources first and then in the application's. A key found in
        /// neither returns default, for example null for a converter. A value stored under the key
        /// with a different type makes the cast throw.
        /// </summary>
        private T FindResource<T>(string key)
        {
            if (Resources.TryGetValue(key, out var value) || Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;
            return default;
        }

        /// <summary>
        /// Both the login form and the unavailable notice use this frame style; CenterAndExpand
        /// centres each one in the space the stack gives it.
        /// </summary>
        private static Frame CreateOverlayFrame(View content)
        {
            return new Frame
            {
                BackgroundColor = Color.FromHex("#BF043055"),
                Margin = new Thickness(10),
                HasShadow = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = content
            };
        }

        /// <summary>
        /// The icon font comes from the MaterialIconFont resource, and each glyph is drawn white at
        /// size 20.
        /// </summary>
        private FontImageSource CreateIcon(string glyph)
        {
            return new FontImageSource
            {
                FontFamily = FindResource<OnPlatform<string>>("MaterialIconFont"),
                Glyph = glyph,
                Color = Color.White,
                Size = 20
            };
        }

        /// <summary>
        /// A new button is built for each call because a view can belong to only one parent, and
        /// both frames need one.
        /// </summary>
        private FlatButton CreateHelpAndSupportButton()
        {
            var button = new FlatButton
            {
                CornerRadius = 0,
                Text = "Help & Support",
                TextColor = Color.White,
                ImageSource = CreateIcon("\uDB80\uDED7")
            };
            button.Clicked += OnHelpAndSupportClicked;
            return button;
        }

        /// <summary>
        /// Both labels bind to this page rather than to Model, since AppVersionString and
        /// EnvironmentString are page properties.
        /// </summary>
        private StackLayout CreateVersionRow()
        {
            var versionLabel = new Label
            {
                TextColor = Color.FromHex("#55FFFFFF"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center
            };
            // A binding with an explicit source ignores the page's BindingContext.
            versionLabel.SetBinding(Label.TextProperty, new Binding("AppVersionString", source: this));

            var environmentLabel = new Label
            {
                TextColor = Color.FromHex("#55FFFFFF"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // EndAndExpand pushes the environment label to the right-hand end of the row.
            environmentLabel.SetBinding(Label.TextProperty, new Binding("EnvironmentString", source: this));

            // The negative bottom margin pulls the row 10 units into the frame's bottom padding.
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, -10),
                Children = { versionLabel, environmentLabel }
            };
        }
    }
}
