/*
 * Checks whether a signed-in session is still valid on the server. If it is not, it tries to renew
 * the session with biometrics before sending the user back to the login page. CheckSessionAsync
 * lets only one check run at a time. When the session is gone, it moves to the UI thread and
 * offers biometric renewal if biometrics are enrolled. Otherwise it shows an expiry alert, clears
 * the signed-in state and replaces the navigation stack with LoginPage.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Humanizer;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.Services.Biometrics;
using Gallelio.InspectR.UI.Pages;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.IoC;
using Xamarin.Forms;

namespace Gallelio.InspectR.Services
{
    public sealed class SessionService
    {
        private readonly Lazy<AuthApi> authApiLazy;
        private readonly Lazy<AuthStorage> authStorageLazy;
        private readonly Lazy<IBiometricsService> biometricsLazy;

        public SessionService(IToastService toasts,
                              Lazy<AuthApi> authApiLazy,
                              Lazy<AuthStorage> authStorageLazy,
                              Lazy<IBiometricsService> biometricsLazy)
        {
            this.authApiLazy = authApiLazy;
            this.authStorageLazy = authStorageLazy;
            this.biometricsLazy = biometricsLazy;

            this.Toasts = toasts;
        }

        private AuthApi AuthApi => this.authApiLazy.Value;

        private AuthStorage AuthStorage => this.authStorageLazy.Value;

        private IBiometricsService Biometrics => this.biometricsLazy.Value;

        private IToastService Toasts { get; }

        /// <summary>
        /// Set under lock(this) when a check starts and cleared in the finally block, so a call
        /// made while another check is running returns at once.
        /// </summary>
        private volatile bool inSessionTimeoutCheck = false;

        public async Task CheckSessionAsync()
        {
            lock (this)
            {
                // A rejected caller returns before the try block, so it does not clear the flag
                // owned by the check that is running.
                if (this.inSessionTimeoutCheck)
                    return;
                this.inSessionTimeoutCheck = true;
            }

            try
            {
                if (!this.AuthStorage.IsSignedIn)
                    return;

                // The session is still valid, so nothing changes; 5.Seconds() is a Humanizer
                // TimeSpan passed to the API.
                if (await this.AuthApi.IsLoggedInAsync(5.Seconds(), true))
                    return;

                Log.Activity("SessionRenewal", "Session expired while app was running");

                // Everything below touches pages and alerts, so it runs on the UI thread.
                await AsyncHelper.SwitchToUIThreadAsync();

                var currentPage = Application.Current.GetCurrentPage();

                if (await this.Biometrics.AreBiometricsEnrolledAsync())
                {
                    Log.Activity("SessionRenewal", "Offering session renewal via biometric authentication");

                    // A successful renewal leaves the user on the current page and leaves the
                    // signed-in state untouched.
                    if (await TryRenewSessionWithBiometricsAsync())
                        return;

                    Log.Activity("SessionRenewal", "Biometric authentication or renewal failed, showing sign-in message");

                    await currentPage.DisplayAlert("Session Expired", "Your session has expired or was terminated, and biometric " +
                                                                            "authentication failed. You will need to sign in again with " +
                                                                            "your MAPS credentials to continue using the app.", "Sign Out");
                }

                else
                {
                    Log.Activity("SessionRenewal", "Biometrics not available; showing sign-in message");

                    await currentPage.DisplayAlert("Session Expired", "Your session has expired or was terminated. You will need to sign in again " +
                                                                            "with your MAPS credentials to continue using the app.", "Sign Out");
                }

                Log.Activity("SessionRenewal", "Session expired; moving to sign in page");

                this.AuthStorage.IsSignedIn = false;

                // Collected from the current page's stack before navigation is reset, and disposed
                // only after the pop so no page is disposed while it is still shown.
                var pagesToDispose = currentPage.Navigation.NavigationStack.OfType<IDisposable>().ToList();
                // Inserting the login page beneath the app's root (not the flyout's detail stack)
                // and popping to root makes it the only page left on the stack.
                var navigation = Application.Current.MainPage.Navigation;
                navigation.InsertPageBefore(Dependency.Inject<LoginPage>(), navigation.NavigationStack.First());
                await navigation.PopToRootAsync(true);

                foreach (var dispose in pagesToDispose)
                    dispose.Dispose();
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers never see an exception from this
                // method.
                Log.Error("SessionRenewal", "Uncaught exception during session renewal check:");
                Log.Error("SessionRenewal", e.ToString());
            }
            finally
            {
                this.inSessionTimeoutCheck = false;
            }
        }

        /// <summary>
        /// Returns true only when biometric authentication succeeds and GetAuthTokenBiometricsAsync
        /// then reports success; every other path, including exceptions, ends with false.
        /// </summary>
        private async Task<bool> TryRenewSessionWithBiometricsAsync()
        {
            try
            {
                await AsyncHelper.SwitchToUIThreadAsync();
                var (success, biometricsToken) = await this.Biometrics.TryAuthenticateAsync("Session Expired", "Your session has expired. You may authenticate with your biometric credentials to renew your session.");
                if (success)
                {
                    Log.Activity("SessionRenewal", "Biometric auth succeeded");
                    try
                    {
                        // Runs the token request behind a "Renewing session..." activity message
                        // on the current page.
                        var result = await Application.Current.GetCurrentPage()
                                        .WithActivityMessageAsync("Renewing session...", () => this.AuthApi.GetAuthTokenBiometricsAsync(biometricsToken));

                        if (result)
                        {
                            Log.Activity("SessionRenewal", "Session renewed using biometrics");
                            this.Toasts.ShowToast("Session renewed successfully", ToastLength.Short);
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        // This inner catch takes any exception from the renewal request, so such
                        // exceptions are only logged and never reach the outer handlers or the
                        // user.
                        Log.Error("SessionRenewal", "An error occurred while attempting to renew session with biometric credentials:");
                        Log.Error("SessionRenewal", e.ToString());    
                    }
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e)
            {
                // A TaskCanceledException from the thread switch or the biometric prompt is
                // ignored silently; any other failure there is shown to the user as an error
                // message.
                await e.ShowErrorMessageAsync(false);
            }

            return false;
        }
    }
}
