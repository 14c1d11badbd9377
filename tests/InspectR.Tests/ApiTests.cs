using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AndroidHost;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.Models.Api;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.Services.Network;
using Gallelio.InspectR.Utility;
using Microsoft.Extensions.Options;
using Xunit;

namespace InspectR.Tests
{
    /// <summary>
    /// The app's own API clients, taken from the running app, against the stand-in web service.
    /// </summary>
    [Collection("App")]
    public class ApiTests : IDisposable
    {
        private readonly ApiServerFixture server;
        private readonly Phone phone;

        public ApiTests(ApiServerFixture server)
        {
            this.server = server;
            Environment.SetEnvironmentVariable("INSPECTR_DATA_DIR", Directory.CreateTempSubdirectory().FullName);
            phone = Phone.Start();
        }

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

            var enrolled = await auth.EnrollBiometricsTokenAsync();
            Assert.True(enrolled.Success);
            Assert.True(await auth.GetAuthTokenBiometricsAsync(enrolled.Token));
            var refused = await Assert.ThrowsAsync<ApiCallException>(() => auth.GetAuthTokenBiometricsAsync("unknown"));
            Assert.Contains("-9005", refused.ErrorCodes);

            string token = storage.SessionToken;
            await auth.InvalidateTokenAsync();
            Assert.False(storage.HasCredentials);

            // The revoked token, and one never issued, are refused.
            foreach (string bad in new[] { token, "not-a-token" })
            {
                await storage.UpdateSessionTokenAsync(bad);
                var ex = await Assert.ThrowsAsync<ApiCallException>(() => App<OrdersApi>().GetOrdersAsync());
                Assert.Equal(HttpStatusCode.Unauthorized, ex.Response.StatusCode);
            }
            await storage.ClearSessionCredentialsAsync();
        }

        [Fact]
        public async Task OrdersNotesAttemptsAndPhotos()
        {
            var orders = App<OrdersApi>();
            Assert.True(await App<AuthApi>().GetAuthTokenCredentialsAsync("inspector2", "Welcome2!"));
            try
            {
                var order = Assert.Single(await orders.GetOrdersAsync());
                Assert.Equal(DateTimeKind.Utc, order.DueDate.Kind);
                Assert.NotEmpty(order.Metadata.AvailableAttemptResults);

                Assert.True(await orders.UpdateInspectorNotes(order.Id, "Beware of the dog"));
                Assert.True(await orders.CreateAttemptAsync(order.Id, new Attempt { DateTime = DateTime.Now, TypeId = 1, ActionId = 2, ResultId = 2 }));
                Assert.Single(server.Data.StoredOrders.Single(o => (string)o.Json["id"] == order.Id).Attempts);

                string photos = App<FileSystemService>().PrivatePhotosDirectory;
                Directory.CreateDirectory(photos);
                File.Copy(Path.Combine(AppContext.BaseDirectory, "sample-photo.jpg"), Path.Combine(photos, "api-test.jpg"), true);
                var uploaded = await App<PhotosApi>().UploadPhotoAsync(new OrderPhoto
                {
                    OrderCode = order.Id, FilePath = "api-test.jpg", Sequence = 1, Label = new PhotoLabel { Id = 11 },
                });
                Assert.True(uploaded.Success);

                var full = await orders.GetOrderAsync(order.Id, stub: false);
                Assert.Equal("Beware of the dog", full.InspectorNotes);
                Assert.Contains(full.ExistingPhotos, p => p.BfileId == uploaded.BfileId && p.LabelId == 11 && p.Sequence == uploaded.NewSequence);

                using var client = new HttpClient(App<AuthorizedHttpClientHandler>(), disposeHandler: false);
                var thumb = await client.GetAsync($"{App<IOptions<ApiOptions>>().Value.BaseUrl}/{Constants.Api.Routes.ImageThumb(uploaded.BfileId)}");
                Assert.Equal("image/jpeg", thumb.Content.Headers.ContentType?.MediaType);

                var missing = await Assert.ThrowsAsync<ApiCallException>(() => orders.GetOrderAsync("A1001"));
                Assert.Equal(HttpStatusCode.NotFound, missing.Response.StatusCode);
            }
            finally
            {
                await App<AuthApi>().InvalidateTokenAsync();
            }
        }

        [Fact]
        public async Task HealthPasswordResetAndSupport()
        {
            Assert.True(await App<GeneralApi>().HealthCheckAsync(TimeSpan.FromSeconds(5)));
            server.Data.Maintenance = true;
            try
            {
                var down = await Assert.ThrowsAsync<ApiCallException>(() => App<GeneralApi>().HealthCheckAsync(TimeSpan.FromSeconds(5)));
                Assert.Contains("-314159", down.ErrorCodes);
            }
            finally
            {
                server.Data.Maintenance = false;
            }

            Assert.True(await App<AuthApi>().RequestPasswordResetAsync("inspector3"));
            Assert.False(await App<AuthApi>().RequestPasswordResetAsync("nobody"));

            var logging = App<LoggingApi>();
            await logging.SubmitLogsAsync("Cannot sign in", "inspector3");
            var logs = server.Data.SubmittedLogs.Last();
            Assert.Equal(("Cannot sign in", "inspector3"), (logs.Fields["Comments"], logs.Fields["Username"]));

            int? errorId = await logging.ReportErrorAsync(new InvalidOperationException("api test failure"));
            Assert.Equal(server.Data.ErrorReports.Count, errorId);
            Assert.Contains("api test failure", (string)server.Data.ErrorReports.Last()["stackTrace"]);
        }
    }
}
