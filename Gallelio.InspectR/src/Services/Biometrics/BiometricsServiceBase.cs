using System.Threading;
using System.Threading.Tasks;
using Gallelio.InspectR.Models.Api.Responses.Auth;
using Gallelio.InspectR.Services.Api;

namespace Gallelio.InspectR.Services.Biometrics
{
    /// <summary>
    /// Base of the platform biometric services; it gets the token that enrollment stores from the
    /// server.
    /// </summary>
    public abstract class BiometricsServiceBase : IBiometricsService
    {
        protected BiometricsServiceBase(AuthApi authApi)
        {
            AuthApi = authApi;
        }

        protected AuthApi AuthApi { get; }

        public abstract Task<BiometricsType> GetBiometricsTypeAsync();
        public abstract Task<bool> AreBiometricsAvailableAsync();
        public abstract Task<bool> AreBiometricsEnrolledAsync();
        public abstract Task UnenrollAsync();
        public abstract Task<bool> TryEnrollAsync(string uiTitle, string uiInstructions,
            CancellationToken cancellationToken = default);
        public abstract Task<(bool success, string token)> TryAuthenticateAsync(string uiTitle, string uiInstructions,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Success is false when the server issued no token.
        /// </summary>
        protected Task<EnrollBiometricsResponseModel> TryEnrollTokenAsync() => AuthApi.EnrollBiometricsTokenAsync();
    }
}
