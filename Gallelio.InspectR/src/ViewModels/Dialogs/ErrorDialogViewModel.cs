/*
 * Holds the bindable state of an error dialog: title and message text, plus two flags, one for
 * whether an error id exists and one for whether a retry option shows. Nothing here is derived;
 * each setter raises change notification only when the value differs.
 */
namespace Gallelio.InspectR.ViewModels.Dialogs
{
    public class ErrorDialogViewModel : ViewModelBase
    {
        #region Private Fields

        private string titleText;
        private string errorText;
        private bool hasErrorId;
        private bool showRetry;

        #endregion

        #region Public Members

        #region Public Properties

        public string TitleText
        {
            get => titleText;

            set => SetProperty(ref titleText, value);
        }

        public string ErrorText
        {
            get => errorText;

            set => SetProperty(ref errorText, value);
        }

        public bool HasErrorId
        {
            get => hasErrorId;

            set => SetProperty(ref hasErrorId, value);
        }

        public bool ShowRetry
        {
            get => showRetry;

            set => SetProperty(ref showRetry, value);
        }
        #endregion

        #endregion
    }
}
