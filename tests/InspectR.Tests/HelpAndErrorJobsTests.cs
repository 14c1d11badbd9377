/*
 * Works the help and support pages, the log file viewer and the error dialog on a test phone, and
 * checks what reached the test web service. Each test starts its own phone on a fresh data folder
 * and waits for the sign-in page first. Submitted support requests and error reports are read back
 * from server.Data. App services such as FileSystemService and AppErrorHandler come from
 * Dependency.For.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.UI.Dialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace InspectR.Tests
{
    /// <summary>Help and support request, the log files, and the error dialog, as a user works them on the phone.</summary>
    [Collection("App")]
    public class HelpAndErrorJobsTests
    {
        private readonly ApiServerFixture server;

        public HelpAndErrorJobsTests(ApiServerFixture server) => this.server = server;

        /// <summary>
        /// Hides the static Phones.StartPhone; the wait for the login button makes every test begin
        /// on the sign-in page.
        /// </summary>
        private static Phone StartPhone()
        {
            Phone phone = Phones.StartPhone(Directory.CreateTempSubdirectory().FullName);
            phone.WaitFor("#LoginButton");
            return phone;
        }

        [Fact]
        public void SupportRequestFromTheSignInPageSendsTheCommentsAndTheLogs()
        {
            using Phone phone = StartPhone();

            phone.Run("tap Help & Support");
            phone.Run("type \"MAPS Username\" inspector2");
            phone.Run("type \"Describe your problem\" Photos do not load");
            // Signed out, the credentials are asked for: without the password the request cannot be sent.
            Assert.Contains("FlatButton \"Submit\" (disabled)", phone.WaitFor("Submit Support Request"));
            phone.Run("type Password Welcome2!");
            // The tap is expected to give back null once the password has enabled Submit.
            Assert.Null(phone.Run("tap Submit"));

            phone.WaitFor("[toast] Support request submitted");
            // The newest submission on the server is taken to be this test's.
            var sent = server.Data.SubmittedLogs.Last();
            Assert.Equal(("Photos do not load", "inspector2"), (sent.Fields["Comments"], sent.Fields["Username"]));
            // At least one attached file must be an activity log whose text contains the startup
            // entry.
            Assert.Contains(sent.Files, file => file.Key.StartsWith("ActivityLog-") && file.Value.Contains("[AppStartup]"));
        }

        [Fact]
        public void LogFilesAreListedReadAndDeletedFromTheHelpPage()
        {
            using Phone phone = StartPhone();
            Phones.SignIn(phone, "inspector1", "Welcome1!", "No");
            phone.WaitFor("== All Orders ==");
            phone.Run("tap Menu");
            phone.WaitFor("#DrawerItemLabel \"Help & Support\"");
            phone.Run("tap Help & Support");
            phone.WaitFor("View Logs");
            phone.Run("tap View Logs");

            string logDirectory = Dependency.For<FileSystemService>().LogFileDirectory;
            // Single fails unless the fresh data folder holds exactly one activity log.
            string activityLog = Path.GetFileName(Directory.GetFiles(logDirectory, "ActivityLog-*").Single());
            phone.WaitFor($"TextCell \"{activityLog}\"");
            phone.Run($"tap {activityLog}");
            phone.WaitFor("- [LoginPage] Login attempt was successful");
            phone.Run("tap \U000F0156");
            phone.WaitFor("== Log Files ==");

            phone.Run("tap Delete All Log Files");
            phone.Run("answer Cancel");
            Assert.Contains(activityLog, phone.WaitFor("== Log Files =="));
            Assert.True(File.Exists(Path.Combine(logDirectory, activityLog)));
            phone.Run("tap Delete All Log Files");
            // Counted before the confirmation, so the toast must report the number of files
            // present at that moment.
            int files = Directory.GetFiles(logDirectory).Length;
            phone.Run("answer Delete");
            phone.WaitFor($"[toast] {files} log files deleted");
        }

        [Fact]
        public async Task ErrorDialogCopiesTheServersErrorIdAndOffersRetry()
        {
            using Phone phone = StartPhone();
            // The server is expected to number error reports from one upwards, so the next id is
            // the current count plus one.
            int errorId = server.Data.ErrorReports.Count + 1;
            // Raised off the main thread, as AsyncHelper does; a call marked quiet shows nothing and reports nothing.
            await Task.Run(() =>
            {
                // The quiet error comes first. Because it reports nothing, the count must rise by
                // one only, and that report must carry the second error's message.
                Dependency.For<AppErrorHandler>().RaiseError("Test", new ApiCallException("Session renewal in background").SuppressErrorDialog());
                Dependency.For<AppErrorHandler>().RaiseError("Test", new InvalidOperationException("Upload failed"));
            });

            phone.WaitFor($"Error ID: {errorId}");
            Assert.Equal(errorId, server.Data.ErrorReports.Count);
            Assert.Contains("Upload failed", server.Data.ErrorReports.Last()["stackTrace"].ToString());
            phone.Run("tap Copy Error ID");
            // Copying the id closes the dialog and leaves the sign-in page; only then is the
            // clipboard read.
            phone.WaitFor("#LoginButton");
            Assert.Equal(errorId.ToString(), await Clipboard.GetTextAsync());

            // Builds a retry-enabled dialog on the main thread; the task completes with the user's
            // choice.
            Task<ErrorDialogResult> retry = Device.InvokeOnMainThreadAsync(() => new ErrorDialog().ShowRetry().ShowDialogAsync("Error", "Upload failed"));
            phone.WaitFor("FlatButton \"Retry\"");
            Assert.DoesNotContain("Copy Error ID", phone.Screen());
            phone.Run("tap Retry");
            Assert.True((await retry.WaitAsync(TimeSpan.FromSeconds(10))).Retry);
        }
    }
}
