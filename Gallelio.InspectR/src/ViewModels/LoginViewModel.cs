/*
 * Holds the bindable state of the login screen: the entered credentials, whether biometric sign-in
 * exists and whether it is facial recognition, a flag allowing login, and an unavailable state
 * with a title, message and action. No value is derived here; each setter only stores its value
 * and raises change notification when it differs.
 */
using System.Runtime.CompilerServices;

namespace Gallelio.InspectR.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        #region Private Fields

        private string username;
        private string password;
        private bool biometricAuthAvailable;
        private bool biometricAuthIsFacialRecognition;
        /// <summary>
        /// Not computed from Username or Password in this class; whatever drives the screen must
        /// set it.
        /// </summary>
        private bool canLogIn;
        /// <summary>
        /// The unavailable title, message and action are separate properties; setting this flag
        /// neither fills nor clears them.
        /// </summary>
        private bool appUnavailable;
        private string unavailableTitle;
        private string unavailableMessage;
        private UiAction unavailableAction;

        #endregion

        #region Public Members

        #region Public Properties
        public string Username
        {
            get => username;
            set => SetProperty(ref username, value);
        }

        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        public bool BiometricAuthAvailable
        {
            get => biometricAuthAvailable;
            set => SetProperty(ref biometricAuthAvailable, value);
        }

        public bool BiometricAuthIsFacialRecognition
        {
            get => biometricAuthIsFacialRecognition;
            set => SetProperty(ref biometricAuthIsFacialRecognition, value);
        }

        public bool CanLogIn
        {
            get => canLogIn;
            set => SetProperty(ref canLogIn, value);
        }

        public bool AppUnavailable
        {
            get => appUnavailable;
            set => SetProperty(ref appUnavailable, value);
        }

        public string UnavailableTitle
        {
            get => unavailableTitle;
            set => SetProperty(ref unavailableTitle, value);
        }

        public string UnavailableMessage
        {
            get => unavailableMessage;
            set => SetProperty(ref unavailableMessage, value);
        }

        /// <summary>
        /// A UiAction bundles a command, its parameter and a label, so the unavailable state
        /// carries one command together with its text.
        /// </summary>
        public UiAction UnavailableAction
        {
            get => unavailableAction;
            set => SetProperty(ref unavailableAction, value);
        }
        #endregion

        #endregion
    }
}
