using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.BackgroundTasks;
using Xunit;
using static InspectR.Tests.Phones;

namespace InspectR.Tests
{
    [Collection("App")]
    public class SessionAndErrorTests
    {
        private readonly ApiServerFixture server;

        public SessionAndErrorTests(ApiServerFixture server) => this.server = server;

        [Fact]
        public async Task TheSessionIsKeptAliveWhileSignedInAndReadBackAfterARestart()
        {
            string dataDirectory = Directory.CreateTempSubdirectory().FullName;
            byte[] biometricsToken = { 1, 2, 3, 250 };
            DateTime biometricsExpiry = new DateTime(2030, 1, 2, 3, 4, 5);

            using (Phone phone = StartPhone(dataDirectory))
            {
                phone.WaitFor("#LoginButton");
                var keepAlive = Dependency.Inject<SessionKeepAliveTask>();
                Assert.False(keepAlive.IsEnabled);

                phone.Run("type Username inspector1");
                phone.Run("type Password Welcome1!");
                phone.Run("tap LoginButton");
                phone.WaitFor("Enable Biometrics");
                phone.Run("answer No");

                var authStorage = Dependency.For<AuthStorage>();
                SpinWait.SpinUntil(() => authStorage.IsSignedIn, TimeSpan.FromSeconds(15));
                string signInToken = authStorage.SessionToken;
                Assert.True(keepAlive.IsEnabled);
                await keepAlive.ExecuteAsync();
                Assert.NotEqual(signInToken, authStorage.SessionToken);

                await authStorage.UpdateBiometricsTokenAsync(biometricsToken, new byte[] { 9 }, biometricsExpiry);
            }

            using (StartPhone(dataDirectory))
            {
                var authStorage = new AuthStorage();
                Assert.True(authStorage.HasCredentials);
                Assert.NotNull(authStorage.SessionTokenExpiryTime);
                Assert.Equal("inspector1", authStorage.LastSignedInUsername);
                Assert.Equal(biometricsToken, authStorage.BiometricsToken);
                Assert.Equal(biometricsExpiry, authStorage.BiometricsTokenExpiryTime);
            }
        }

        [Fact]
        public async Task AnErrorIsReportedOnceAndItsDialogShowsTheServersErrorId()
        {
            using Phone phone = StartPhone(Directory.CreateTempSubdirectory().FullName);
            phone.WaitFor("#LoginButton");
            var errorHandler = Dependency.For<AppErrorHandler>();
            int reportsBefore = server.Data.ErrorReports.Count;

            // Raised off the main thread, as AsyncHelper does; a call marked quiet shows nothing and reports nothing.
            await Task.Run(() =>
            {
                errorHandler.RaiseError("Test", new ApiCallException("Session renewal in background").SuppressErrorDialog());
                errorHandler.RaiseError("Test", new InvalidOperationException("Something broke"));
            });

            string screen = phone.WaitFor($"Error ID: {reportsBefore + 1}");
            Assert.Contains("Something broke", screen);
            Assert.Equal(reportsBefore + 1, server.Data.ErrorReports.Count);
            Assert.Contains("Something broke", server.Data.ErrorReports.Last()["stackTrace"].ToString());
        }
    }
}
