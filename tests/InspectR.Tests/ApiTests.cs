/*
 * Exercises the app's authentication and order API clients against the test web service of the App
 * collection, with each client resolved from the running app's container through Dependency.For.
 * Each test instance starts its own phone on a fresh data folder and disposes it afterwards. The
 * sign-in test follows one session through a failed and a successful password sign-in, biometric
 * enrolment and sign-in, sign-out, and the rejection of stale tokens.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using AndroidHost;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Api;
using Xunit;

namespace InspectR.Tests
{
    /// <summary>
    /// The app's own API clients, taken from the running app, against the stand-in web service.
    /// </summary>
    [Collection("App")]
    public class ApiTests : IDisposable
    {
        private readonly Phone phone = Phones.StartPhone(Directory.CreateTempSubdirectory().FullName);

        public void Dispose() => phone.Dispose();

        private static T App<T>() => Dependency.For<T>();

        [Fact]
        public async Task SignInRenewWithBiometricsAndSignOut()
        {
            var auth = App<AuthApi>();
            var storage = App<AuthStorage>();

            Assert.False(await auth.GetAuthTokenCredentialsAsync("inspector2", "wrong"));
            Assert.True(await auth.GetAuthTokenCredentialsAsync("inspector2", "Welcome2!"));
            Assert.True(storage.SessionTokenExpiryTime > DateTime.UtcNow);
            Assert.True(await auth.SessionKeepAliveAsync());

            // A 401 with a body while signed in starts the renewal, as an empty one does.
            storage.IsSignedIn = true;
            // With IsSignedIn forced true, a refused password no longer returns false: it throws
            // an ApiCallException flagged so that no error dialog is shown.
            var unauthorized = await Assert.ThrowsAsync<ApiCallException>(() => auth.GetAuthTokenCredentialsAsync("inspector2", "wrong"));
            Assert.True(unauthorized.ErrorDialogSuppressed);
            storage.IsSignedIn = false;

            var enrolled = await auth.EnrollBiometricsTokenAsync();
            Assert.True(enrolled.Success);
            Assert.True(await auth.GetAuthTokenBiometricsAsync(enrolled.Token));
            var refused = await Assert.ThrowsAsync<ApiCallException>(() => auth.GetAuthTokenBiometricsAsync("unknown"));
            Assert.Contains("-9005", refused.ErrorCodes);

            // Kept before sign-out so the loop below can replay the revoked token.
            string token = storage.SessionToken;
            await auth.InvalidateTokenAsync();
            Assert.False(storage.HasCredentials);

            // The revoked token, and one never issued, are refused.
            foreach (string bad in new[] { token, "not-a-token" })
            {
                await storage.UpdateSessionTokenAsync(bad);
                // Each bad token is stored as the session token, so the orders call sends it and
                // must fail with 401.
                var ex = await Assert.ThrowsAsync<ApiCallException>(() => App<OrdersApi>().GetOrdersAsync());
                Assert.Equal(HttpStatusCode.Unauthorized, ex.Response.StatusCode);
            }
            await storage.ClearSessionCredentialsAsync();
        }
    }
}
