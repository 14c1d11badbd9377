/*
 * Signs in through a phone started on a new temporary data directory, then starts a second phone
 * on the same directory to check what the first one left behind. The keep-alive task must be off
 * before sign-in and on after it, and running it once must replace the session token. A biometrics
 * token and expiry are stored before the first phone is disposed. The second block then checks the
 * username, token expiry and biometrics values through a fresh AuthStorage.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.BackgroundTasks;
using Xunit;
using static InspectR.Tests.Phones;

namespace InspectR.Tests
{
    [Collection("App")]
    public class SessionTests
    {
        [Fact]
        public async Task TheSessionIsKeptAliveWhileSignedInAndReadBackAfterARestart()
        {
            // This directory is the only state the two phones share, so the second block sees what
            // the first one stored there.
            string dataDirectory = Directory.CreateTempSubdirectory().FullName;
            byte[] biometricsToken = { 1, 2, 3, 250 };
            DateTime biometricsExpiry = new DateTime(2030, 1, 2, 3, 4, 5);

            using (Phone phone = StartPhone(dataDirectory))
            {
                phone.WaitFor("#LoginButton");
                var keepAlive = Dependency.Inject<SessionKeepAliveTask>();
                Assert.False(keepAlive.IsEnabled);

                SignIn(phone, "inspector1", "Welcome1!", "No");

                var authStorage = Dependency.For<AuthStorage>();
                // Sign-in finishes after the screen interaction, so this polls for up to 15
                // seconds before reading the token.
                SpinWait.SpinUntil(() => authStorage.IsSignedIn, TimeSpan.FromSeconds(15));
                string signInToken = authStorage.SessionToken;
                Assert.True(keepAlive.IsEnabled);
                // Runs one keep-alive pass directly instead of waiting for a scheduled run, so the
                // token comparison below can be made at once.
                await keepAlive.ExecuteAsync();
                Assert.NotEqual(signInToken, authStorage.SessionToken);

                // Only the first and third arguments are checked after the restart.
                await authStorage.UpdateBiometricsTokenAsync(biometricsToken, new byte[] { 9 }, biometricsExpiry);
            }

            // This starts only after the first phone is disposed at the end of the block above.
            using (StartPhone(dataDirectory))
            {
                // Built directly here rather than taken from the container.
                var authStorage = new AuthStorage();
                Assert.True(authStorage.HasCredentials);
                Assert.NotNull(authStorage.SessionTokenExpiryTime);
                Assert.Equal("inspector1", authStorage.LastSignedInUsername);
                Assert.Equal(biometricsToken, authStorage.BiometricsToken);
                Assert.Equal(biometricsExpiry, authStorage.BiometricsTokenExpiryTime);
            }
        }
    }
}
