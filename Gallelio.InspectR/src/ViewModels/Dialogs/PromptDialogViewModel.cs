/*
 * Holds the state of a text prompt dialog: title, prompt, placeholder, keyboard, error text,
 * button labels and the entered value with its validity flag. Each property raises change
 * notification through the base setter, and ErrorText also announces HasError.
 */
using Xamarin.Forms;

namespace Gallelio.InspectR.ViewModels.Dialogs
{
    public class PromptDialogViewModel : ViewModelBase
    { 
        #region Private Fields

        private string promptText;
        private string promptPlaceholder;
        private Keyboard promptKeyboard;
        private string titleText;
        private string errorText;
        private string positiveText = "OK";
        private string negativeText = "Cancel";
        /// <summary>
        /// Starts empty rather than null, and the dialog starts valid, so an untouched prompt has a
        /// non-null value and no error.
        /// </summary>
        private string value = "";
        private bool isValid = true;

        #endregion

        #region Public Properties
        /// <summary>
        /// True for any non-empty ErrorText, so setting it to null or empty clears the error state.
        /// </summary>
        public bool HasError => !string.IsNullOrEmpty(ErrorText);

        public string PromptText
        {
            get => promptText;

            set => SetProperty(ref promptText, value);
        }

        public string PromptPlaceholder
        {
            get => promptPlaceholder;

            set => SetProperty(ref promptPlaceholder, value);
        }

        public Keyboard PromptKeyboard
        {
            get => promptKeyboard;

            set => SetProperty(ref promptKeyboard, value);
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
                SetProperty(ref errorText, value);
                // HasError has no setter of its own, so it is announced here on every ErrorText
                // assignment.
                OnPropertyChanged(nameof(HasError));
            }
        }

        public string PositiveText
        {
            get => positiveText;

            set => SetProperty(ref positiveText, value);
        }

        public string NegativeText
        {
            get => negativeText;

            set => SetProperty(ref negativeText, value);
        }

        public string Value
        {
            get => value;

            // The setter parameter shadows the field, so this.value names the field.
            set => SetProperty(ref this.value, value);
        }

        public bool IsValid
        {
            get => isValid;

            set => SetProperty(ref isValid, value);
        }
        #endregion
    }
}
