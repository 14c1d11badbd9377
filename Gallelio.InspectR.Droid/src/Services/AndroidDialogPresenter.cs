/*
 * Shows and hides dialog pages as modal pages pushed onto and popped off the navigation of the
 * page they cover, without animation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Utility.UI.Dialogs;
using Xamarin.Forms;

namespace Gallelio.InspectR.Droid.Services {
    /// <inheritdoc />
    public class AndroidDialogPresenter : IDialogPresenter {
        /// <inheritdoc />
        public Task ShowDialogAsync(DialogPage dialogPage, Page overPage) {
            if (dialogPage == null)
                throw new ArgumentNullException(nameof(dialogPage));
            if (overPage == null)
                throw new ArgumentNullException(nameof(overPage));

            return overPage.Navigation.PushModalAsync(dialogPage, false);
        }

        /// <inheritdoc />
        public Task HideDialogAsync(DialogPage dialogPage, Page overPage) {
            if (dialogPage == null)
                throw new ArgumentNullException(nameof(dialogPage));
            if (overPage == null)
                throw new ArgumentNullException(nameof(overPage));

            // Pops only when this dialog is the top modal page; otherwise it completes at once, so
            // a second hide, or a dialog already covered by another modal, never pops the wrong
            // page.
            if (overPage.Navigation.ModalStack.LastOrDefault() != dialogPage)
                return Task.CompletedTask;

            return overPage.Navigation.PopModalAsync(false);
        }
    }
}
