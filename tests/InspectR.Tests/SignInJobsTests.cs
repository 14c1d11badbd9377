/*
 * Drives the sign-in page and session as a user would, sending text commands to a Phone and
 * reading the screen text that WaitFor and Run return. A shared ApiServerFixture is injected, and
 * tests both change and inspect its Data: the maintenance flag, revoked sessions, password reset
 * requests and the user behind a bearer token. Each test starts on a new temporary data directory.
 * The first test reuses its directory for a second start to show that a saved session skips the
 * sign-in page.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AndroidHost;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Api;
using Microsoft.AspNetCore.Http;
using Xunit;
using static InspectR.Tests.Phones;

namespace InspectR.Tests
{
    /// <summary>The jobs of the sign-in page and the session, driven through the screen as a user does.</summary>
    [Collection("App")]
    public class SignInJobsTests
    {
        /// <summary>
        /// One fixture is shared by every test in this class, so any change to its Data must be
        /// undone.
        /// </summary>
        private readonly ApiServerFixture server;

        public SignInJobsTests(ApiServerFixture server) => this.server = server;

        [Fact]
        public async Task StartShowsTheMaintenanceNoticeElseSignsInWithTheSavedSession()
        {
            string dataDirectory = Directory.CreateTempSubdirectory().FullName;
            // Set before the phone starts, so the first screen shown is the maintenance notice.
            server.Data.Maintenance = true;
            try
            {
                using Phone phone = StartPhone(dataDirectory);
                string screen = phone.WaitFor("Down For Maintenance");
                Assert.DoesNotContain("#LoginButton", screen);

                // A session saved by an earlier sign-in.
                await Task.Run(async () =>
                {
                    Assert.True(await Dependency.For<AuthApi>().GetAuthTokenCredentialsAsync("inspector1", "Welcome1!"));
                    await Dependency.For<AuthStorage>().UpdateLastSignedInUsernameAsync("inspector1");
                });
            }
            finally
            {
                // Reset in finally so a failed assert cannot leave maintenance on for later tests.
                server.Data.Maintenance = false;
            }

            // No sign-in command is sent here; the orders list must appear from the session saved
            // above.
            using (Phone phone = StartPhone(dataDirectory))
                phone.WaitFor("== All Orders ==");
        }

        [Fact]
        public void SignInRefusesAWrongPasswordThenLandsOnTheOrdersAndLogsOut()
        {
            using Phone phone = StartPhone(Directory.CreateTempSubdirectory().FullName);
            phone.WaitFor("#LoginButton");
            phone.Run("type Username inspector2");
            // With only a username typed, the tap is refused and Run returns that message.
            Assert.Equal("'LoginButton' is disabled", phone.Run("tap LoginButton"));
            phone.Run("type Password wrong");
            phone.Run("tap LoginButton");
            // When the "Invalid Login" alert shows, the Password entry must already be empty.
            Assert.Contains("Entry #Password \"Password\" = \n", phone.WaitFor("Invalid Login"));
            phone.Run("answer OK");

            SignIn(phone, "inspector2", "Welcome2!", "No");
            phone.WaitFor("== All Orders ==");
            // Captured before logging out, so afterwards the server can be asked about this exact
            // token.
            string token = Dependency.For<AuthStorage>().SessionToken;

            phone.Run("tap Menu");
            phone.WaitFor("\"Log Out\"");
            phone.Run("tap Log Out");
            phone.WaitFor("Confirm Log-out");
            phone.Run("answer Log Out");
            string screen = phone.WaitFor("== LoginPage ==");
            Assert.DoesNotContain("Menu", screen);
            // Builds a request that carries the old token as a bearer header. UserOf returning
            // null shows the server no longer maps that token to a user.
            var request = new DefaultHttpContext().Request;
            request.Headers.Authorization = "Bearer " + token;
            Assert.Null(server.Data.UserOf(request));
        }

        [Fact]
        public void ForgotPasswordNeedsAUsernameAndSendsTheResetMail()
        {
            using Phone phone = StartPhone(Directory.CreateTempSubdirectory().FullName);
            phone.WaitFor("#LoginButton");
            phone.Run("tap Problems signing in?");
            // The form opens empty, so the username message shows and Submit stays disabled until
            // a username is typed.
            phone.WaitFor("Username is required");
            Assert.Equal("'Submit' is disabled", phone.Run("tap Submit"));

            // The field label contains a space, so it is quoted in the command.
            phone.Run("type \"MAPS Username\" inspector3");
            phone.Run("tap Submit");
            phone.WaitFor("[toast] Password reset e-mail sent");
            // [^1] reads the latest reset request recorded by the server.
            Assert.Equal("inspector3", server.Data.PasswordResets[^1]);
        }

        [Fact]
        public void AnExpiredSessionIsRenewedByFingerElseEndsOnTheSignInPageAndOldFilesAreRemoved()
        {
            string dataDirectory = Directory.CreateTempSubdirectory().FullName;
            // Both files are backdated a day before the app starts; once the orders list shows
            // after sign-in, neither may still exist.
            string oldLog = Path.Combine(dataDirectory, "files", "Logs", "ActivityLog-2020-01-01.log");
            string strayPhoto = Path.Combine(dataDirectory, "files", "Photos", "stray.jpg");
            foreach (string file in new[] { oldLog, strayPhoto })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "old");
                File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddDays(-1));
            }

            using Phone phone = StartPhone(dataDirectory);
            // "Yes" is passed here, and the biometrics prompt is expected next; the other tests
            // pass "No".
            SignIn(phone, "inspector3", "Welcome3!", "Yes");
            phone.WaitFor("[fingerprint] Enable Biometrics");
            phone.Run("finger ok");
            phone.WaitFor("[toast] Biometric sign-in successfully enabled");
            phone.WaitFor("== All Orders ==");
            Assert.False(File.Exists(oldLog) || File.Exists(strayPhoto));

            var authStorage = Dependency.For<AuthStorage>();
            // Revokes the current token on the server; the sleep and resume that follow make the
            // app notice the expired session and offer a fingerprint renewal.
            server.Data.RevokeSession(authStorage.SessionToken);
            phone.Run("sleep");
            phone.Run("resume");
            phone.WaitFor("Session Expired");
            phone.Run("finger ok");
            phone.WaitFor("[toast] Session renewed successfully");

            // SessionToken now holds the renewed token, so this second revocation ends the renewed
            // session.
            server.Data.RevokeSession(authStorage.SessionToken);
            phone.Run("sleep");
            phone.Run("resume");
            phone.WaitFor("Session Expired");
            // Cancelling the fingerprint prompt leads to a failure alert, and choosing Sign Out
            // returns to the sign-in page without the menu.
            phone.Run("answer Cancel");
            phone.WaitFor("biometric authentication failed");
            phone.Run("answer Sign Out");
            Assert.DoesNotContain("Menu", phone.WaitFor("== LoginPage =="));
        }
    }
}
