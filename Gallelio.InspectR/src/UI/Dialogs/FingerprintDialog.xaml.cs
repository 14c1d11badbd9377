using System;
using System.Threading.Tasks;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Utility.UI.Dialogs;
using Gallelio.InspectR.ViewModels.Dialogs;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FingerprintDialog : DialogView<DialogResult>
    {
        /// <summary>
        /// Upon activation, shows a Fingerprint prompt.
        /// </summary>
        public FingerprintDialog()
        {
            InitializeComponent();

            // The XAML's compiled bindings are typed to FingerprintDialogViewModel.
            Model = new FingerprintDialogViewModel();
            BindingContext = Model;
        }

        /// <summary>
        /// The <see cref="FingerprintDialogViewModel"/> bound to this View.
        /// </summary>
        public FingerprintDialogViewModel Model { get; }

        /// <summary>
        /// Shows the Fingerprint dialog with the specified texts.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="instructions">Instructions.</param>
        public async Task ShowAsync(string title, string instructions)
        {
            // Set before showing so the bound labels hold these texts when the dialog appears.
            Model.TitleText = title;
            Model.InstructionText = instructions;

            await ShowAsync();
        }

        /// <summary>
        /// A public method for hiding this dialog's content.
        /// </summary>
        public new Task HideAsync()
        {
            // Declared with new only to expose the base method publicly.
            return base.HideAsync();
        }

        /// <summary>
        /// Executed upon Cancel requested.
        /// </summary>
        private void OnCancelClicked(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                // Raised before hiding, so handlers run while the dialog is still on screen.
                Canceled?.Invoke(this, e);

                await HideAsync();
            }, true);
        }

        /// <summary>
        /// Event thrown when the dialog has been closed by user interaction.
        /// </summary>
        public event EventHandler Canceled;

        /// <summary>
        /// Cancel the overlay. AKA. trigger an overlay tap.
        /// </summary>
        public override void Cancel()
        {
            // Takes the same path as the Cancel button, so Canceled is raised here too.
            OnCancelClicked(this, EventArgs.Empty);
        }
    }
}
