/*
 * Shows a support-request dialog that collects comments and, only when the user is not signed in,
 * a username and password. ShowDialogAsync clears the inputs and recomputes validity before
 * handing off to the base dialog. Each text change revalidates, and the positive button completes
 * the dialog only if validation passes. Cancel and the negative button both complete it with a
 * negative result.
 */
using System;
using System.Threading.Tasks;

using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.ViewModels.Dialogs;
using Gallelio.InspectR.Utility.UI.Dialogs;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportRequestDialog : DialogView<SupportRequestDialogResult>
    {
        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        private AuthStorage AuthStorage => Dependency.For<AuthStorage>();
        

        public SupportRequestDialog()
        {
            InitializeComponent();
            // One view model lives as long as the dialog, so values persist between showings
            // unless reset.
            Model = new SupportRequestDialogViewModel();
            BindingContext = Model;
        }

        public SupportRequestDialogViewModel Model { get; }

        /// <summary>
        /// Because this hides the base method with new, a call made through a DialogView reference
        /// skips the reset and validation.
        /// </summary>
        public new Task<SupportRequestDialogResult> ShowDialogAsync()
        {
            Model.ShowCredentialInputs = !AuthStorage.IsSignedIn;
            Model.Username = "";  // reset input
            Model.Password = "";  // reset input
            Model.Comments = "";  // reset input
            // Recomputes IsValid for the cleared fields: when signed out, the empty username makes
            // it false.
            Validate();           // update validation properties

            return base.ShowDialogAsync();
        }

        private bool Validate()
        {
            // Hidden credential inputs count as valid, so a signed-in user with a blank username
            // still passes.
            Model.UsernameValid = !Model.ShowCredentialInputs || !string.IsNullOrWhiteSpace(Model.Username);
            Model.PasswordValid = !Model.ShowCredentialInputs || !string.IsNullOrWhiteSpace(Model.Password);

            Model.IsValid = Model.UsernameValid && Model.PasswordValid;

            return Model.IsValid;
        }


        private void OnTextInputChanged(object sender, TextChangedEventArgs e)
        {
            Validate();
        }

        private void OnPositiveButtonClicked(object sender, EventArgs e)
        {
            // Invalid input leaves the dialog open without setting a result.
            if (!Validate())
                return;

            SetResult(PositiveResult(Model.Username, Model.Password, Model.Comments));
        }

        private void OnNegativeButtonClicked(object sender, EventArgs e)
        {
            SetResult(NegativeResult());
        }

        public override void Cancel()
        {
            SetResult(NegativeResult());
        }

        private static SupportRequestDialogResult PositiveResult(string username, string password, string comments)
        {
            return new SupportRequestDialogResult
            {
                Button = DialogButton.Positive,
                Comments = comments,
                Username = username,
                Password = password
            };
        }

        /// <summary>
        /// Username, password and comments stay unset.
        /// </summary>
        private static SupportRequestDialogResult NegativeResult()
        {
            return new SupportRequestDialogResult
            {
                Button = DialogButton.Negative
            };
        }
    }
}
