/*
 * Hosts a dialog view as a page and sends the hardware back button to it.
 */
using Xamarin.Forms;

namespace Gallelio.InspectR.Utility.UI.Dialogs
{
    public class DialogPage : ContentPage
    {
        public DialogPage(IDialogView dialogView)
        {
            DialogView = dialogView;
            Padding = 0;
        }

        public IDialogView DialogView { get; }

        /// <summary>
        /// Always consumes the back press; if the view does not handle it, the dialog is cancelled
        /// rather than the page being popped.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!DialogView.OnBackButtonPressed())
            {
                DialogView.Cancel();
            }

            return true;
        }
    }
}
