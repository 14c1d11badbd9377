using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.Models.Api;
using Gallelio.InspectR.Models.Api.Requests.Auth;
using Gallelio.InspectR.Models.Api.Responses.Auth;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Utility;
using Microsoft.Extensions.Options;

namespace Gallelio.InspectR.Services.Api
{
    /// <summary>
    /// Sign-in, session upkeep and sign-out calls; token-issuing requests go unauthenticated and
    /// include device details.
    /// </summary>
    public class AuthApi
    {
        private const string AuthMethodBiometrics  = "biometrics";

        private readonly ApiConsumer                 api;
        private readonly AuthStorage                 authStorage;
        private readonly IPlatformService            deviceIdService;
        private readonly GeneralOptions				 generalOptions;

        public AuthApi(
                ApiConsumer api,
                AuthStorage authStorage,
                IPlatformService deviceIdService,
                IOptions<GeneralOptions> generalOptions)
        {
            this.api             = api;
            this.authStorage     = authStorage;
            this.deviceIdService = deviceIdService;
            this.generalOptions = generalOptions.Value;
        }

        public bool HasCredentials => authStorage.HasCredentials;

        /// <summary>
        /// With useCachedExpiryTime, a keep-alive failure other than 401 (for example while
        /// offline) falls back to the stored expiry, so the user stays signed in until it passes. A
        /// 401 always means signed out.
        /// </summary>
        public async Task<bool> IsLoggedInAsync(TimeSpan? timeout = null, bool useCachedExpiryTime = false)
        {
            if (!HasCredentials)
                return false;

            try
            {
                return await SessionKeepAliveAsync(timeout);
            }
            catch (ApiCallException ex)
            {
                if (ex.Response?.StatusCode != HttpStatusCode.Unauthorized)
                {
                    Log.Error("Got error in IsLoggedInAsync:");
                    Log.Error(ex.ToString());

                    if (useCachedExpiryTime)
                    {
                        if (authStorage.SessionTokenExpiryTime is DateTime expiryTime)
                            return DateTime.UtcNow < expiryTime;
                    }
                }
            }

            return false;
        }

        public async Task<bool> GetAuthTokenCredentialsAsync(string username, string password)
        {
            var response = await api.PostAsync<string>("auth/token", new AuthTokenRequestModel
                {
                    Username      = username,
                    Password      = password,
                    UniqueId      = deviceIdService.GetDeviceUniqueId(),
                    AppVersion    = generalOptions.AppVersion,
                    DeviceVersion = DeviceInfoUtility.DeviceModelString,
                    OsVersion     = DeviceInfoUtility.OsVersionString,
                },
                authorization: false);

            // Success also requires the exact confirmation text; any other Data string counts as a
            // failed sign-in.
            return response.CallSuccessful &&
                    !string.IsNullOrEmpty(response.Session?.Token) &&
                    response.Data == "Token Generated";
        }

        public async Task<bool> GetAuthTokenBiometricsAsync(string token)
        {
            var response = await api.PostAsync<string>("auth/token", new AuthTokenRequestModel
                {
                    AuthMethod    = AuthMethodBiometrics,
                    AuthToken     = token,
                    UniqueId      = deviceIdService.GetDeviceUniqueId(),
                    AppVersion    = generalOptions.AppVersion,
                    DeviceVersion = DeviceInfoUtility.DeviceModelString,
                    OsVersion     = DeviceInfoUtility.OsVersionString,
                },
                authorization: false);

            return response.CallSuccessful && response.Data == "Token Generated";
        }

        public async Task<EnrollBiometricsResponseModel> EnrollBiometricsTokenAsync()
        {
            var response = await api.PostAsync<EnrollBiometricsResponseModel>(
                    "auth/enroll_biometrics",
                    new EnrollBiometricsRequestModel { UniqueId = deviceIdService.GetDeviceUniqueId() });

            // Always returns a model, so callers check Success instead of null.
            bool success = response.CallSuccessful && response.Data != null;
            var info = response.Data ?? new EnrollBiometricsResponseModel();
            info.Success = success;

            return info;
        }

        public async Task<bool> SessionKeepAliveAsync(TimeSpan? timeout = null)
        {
            var response = await api.GetAsync<string>("session/keep_alive", timeout: timeout);

            return response.CallSuccessful && response.Data == "Session Extended";
        }

        public async Task InvalidateTokenAsync()
        {
            var response = await api.GetAsync<string>("auth/invalidate_token");

            // Local credentials are cleared even when revocation on the server fails, though an
            // exception from the call itself skips the clearing.
            if (!response.CallSuccessful || response.Data != "Token Revoked")
                Log.Error(nameof(AuthApi), "Unable to invalidate token server-side");

            await authStorage.ClearSessionCredentialsAsync();
        }

        public async Task<bool> RequestPasswordResetAsync(string username)
        {
            var response = await api.PostAsync<string>("user/forgot_password", new
            {
                email = username,
            }, authorization: false);

            return response.CallSuccessful && response.Data == "Password Reset Email Sent";
        }
    }
}
