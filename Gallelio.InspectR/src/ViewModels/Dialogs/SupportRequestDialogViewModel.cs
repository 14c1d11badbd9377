/*
 * Holds the bindable state of a support request dialog: username and password with per-field
 * validity flags, a flag for whether credential inputs are shown, free comments and an overall
 * validity flag. None of the flags are computed here; whatever drives the dialog sets them, and
 * each setter raises change notification only when the value differs.
 */
namespace Gallelio.InspectR.ViewModels.Dialogs
{
    public class SupportRequestDialogViewModel : ViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Starts false, so the request counts as invalid until it is set.
        /// </summary>
        private bool isValid;
        private bool showCredentialInputs;
        
        private string username;
        private bool usernameValid;
        
        private string password;
        private bool passwordValid;
        
        private string comments;

        #endregion

        #region Public Properties
        public bool IsValid
        {
            get => isValid;

            set => SetProperty(ref isValid, value);
        }

        public bool ShowCredentialInputs
        {
            get => showCredentialInputs;

            set => SetProperty(ref showCredentialInputs, value);
        }

        public string Username
        {
            get => username;

            set => SetProperty(ref username, value);
        }

        public bool UsernameValid
        {
            get => usernameValid;

            set => SetProperty(ref usernameValid, value);
        }

        public string Password
        {
            get => password;

            set => SetProperty(ref password, value);
        }

        public bool PasswordValid
        {
            get => passwordValid;

            set => SetProperty(ref passwordValid, value);
        }

        public string Comments
        {
            get => comments;

            set => SetProperty(ref comments, value);
        }
        #endregion
    }
}
