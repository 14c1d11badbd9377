/*
 * Runs the support-request flow. It shows a dialog and, only when the positive button is chosen,
 * sends the entered comments, username and password through LoggingApi. The page passed in shows
 * an activity message during the send, and a short toast follows.
 */
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.UI.Dialogs;
using Gallelio.InspectR.Utility.UI.Dialogs;
using System.Threading.Tasks;
using Xamarin.Forms;

using static Gallelio.InspectR.Extensions.FormsExtensions;

namespace Gallelio.InspectR.Services
{
    public class HelpAndSupportService
    {
        public HelpAndSupportService(FileSystemService fileSystem, LoggingApi loggingApi, IToastService toasts)
        {
            FileSystem = fileSystem;
            LoggingApi = loggingApi;
            Toasts = toasts;
        }

        private FileSystemService FileSystem { get; }

        private LoggingApi LoggingApi { get; }

        private IToastService Toasts { get; }

        public async Task SubmitSupportRequestAsync(Page currentPage)
        {
            var supportRequestDialog = new SupportRequestDialog();
            var result = await supportRequestDialog.ShowDialogAsync();
            // Cancelling, or any button other than Positive, returns without sending anything.
            if (result.Button != DialogButton.Positive)
            {
                return;
            }

            await currentPage.WithActivityMessageAsync("Submitting support request...", () =>
            {
                return LoggingApi.SubmitLogsAsync(result.Comments, result.Username, result.Password);
            });

            // Reached only after the awaited activity wrapper has completed.
            Toasts.ShowToast("Support request submitted", ToastLength.Short);
        }
    }
}
