/*
 * Holds the text for a fingerprint dialog, where the hint line shows the current error or, when
 * there is none, a fixed default prompt.
 */
using System.Runtime.CompilerServices;

namespace Gallelio.InspectR.ViewModels.Dialogs
{
    public class FingerprintDialogViewModel : ViewModelBase
    {
        private const string DefaultHintText = "Touch the fingerprint sensor";

        #region Private Fields

        private string instructionText;
        private string titleText;
        private string errorText;

        #endregion

        #region Public Properties
        public bool HasError => !string.IsNullOrEmpty(ErrorText);

        /// <summary>
        /// Falls back to the default only on null; an empty ErrorText gives an empty hint while
        /// HasError stays false.
        /// </summary>
        public string HintText => ErrorText ?? DefaultHintText;

        public string InstructionText
        {
            get => instructionText;

            set => SetProperty(ref instructionText, value);
        }

        public string TitleText
        {
            get => titleText;

            set => SetProperty(ref titleText, value);
        }

        public string ErrorText
        {
            get => errorText;

            set
            {
                // Both derived properties are announced on every assignment, even when SetProperty
                // found the value unchanged.
                SetProperty(ref errorText, value);
                OnPropertyChanged(nameof(HasError));
                OnPropertyChanged(nameof(HintText));
            }
        } 
        #endregion
    }
}
