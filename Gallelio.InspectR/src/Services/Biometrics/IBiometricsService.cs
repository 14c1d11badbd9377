using System.Threading;
using System.Threading.Tasks;

namespace Gallelio.InspectR.Services.Biometrics
{
    public enum BiometricsType
    {
        /// <summary>
        /// Unknown is negative so it stays distinct from None, which means no biometrics.
        /// </summary>
        Unknown = -1,
        None = 0,
        FaceRecognition = 1,
        Fingerprint = 2,
        /// <summary>
        /// The device has biometrics hardware, but it cannot be used now.
        /// </summary>
        Unavailable = 3
    }
    
    public interface IBiometricsService
    {
        Task<BiometricsType> GetBiometricsTypeAsync();
        Task<bool> AreBiometricsAvailableAsync();
        Task<bool> AreBiometricsEnrolledAsync();
        Task UnenrollAsync();
        Task<bool> TryEnrollAsync(string uiTitle, string uiInstructions, 
            CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns the biometrics token that the finger unlocked beside the success flag; the token
        /// is null when the attempt failed.
        /// </summary>
        Task<(bool success, string token)> TryAuthenticateAsync(string uiTitle, string uiInstructions, 
            CancellationToken cancellationToken = default);
    }
}
