/*
 * Shows a text prompt dialog and returns what the user chose, as a positive result carrying the
 * entered text or a negative result. The view model is the binding context, so all display state
 * goes through it. Callers chain the Set methods, then await ShowDialogAsync. That call fills in
 * the title and prompt, validates once and then waits on the base dialog. Validation runs again on
 * every text change and on the positive button.
 */
using System;
using System.Threading.Tasks;
using Gallelio.InspectR.Utility.UI.Dialogs;
using Gallelio.InspectR.ViewModels.Dialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptDialog : DialogView<PromptDialogResult>
    {
        /// <summary>
        /// Returns null when the text is valid; any non-null string means invalid and becomes the
        /// shown error text. When it is unset, every value counts as valid.
        /// </summary>
        private Func<string, string?>? validationCallback;

        public PromptDialog()
        {
            InitializeComponent();

            this.Model = new PromptDialogViewModel();
            this.BindingContext = this.Model;
        }

        public PromptDialogViewModel Model { get; }

        public Task<PromptDialogResult> ShowDialogAsync(string title, string prompt)
        {
            this.Model.TitleText = title;
            this.Model.PromptText = prompt;

            // Validating before showing makes the initial value's state show at once. This also
            // replaces any error text set earlier with SetErrorText.
            this.Validate();

            return this.ShowDialogAsync();
        }

        public PromptDialog SetPositiveText(string text)
        {
            this.Model.PositiveText = text;

            return this;
        }

        public PromptDialog SetNegativeText(string text)
        {
            this.Model.NegativeText = text;

            return this;
        }

        public PromptDialog SetInputKeyboard(Keyboard keyboard)
        {
            this.Model.PromptKeyboard = keyboard;

            return this;
        }

        public PromptDialog SetInputPlaceholder(string placeholder)
        {
            this.Model.PromptPlaceholder = placeholder;

            return this;
        }

        public PromptDialog SetValidationCallback(Func<string, bool> validationCallback)
        {
            // Adapts a yes/no check to the error-string form. False maps to an empty string, which
            // marks the text invalid but shows no message.
            this.validationCallback = x =>
            {
                if (!validationCallback(x))
                {
                    return string.Empty;
                }
                return null;
            };

            return this;
        }

        public PromptDialog SetValidationCallback(Func<string, string?> validationCallback)
        {
            this.validationCallback = validationCallback;

            return this;
        }

        public PromptDialog SetErrorText(string errorText)
        {
            this.Model.ErrorText = errorText;

            return this;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            this.Validate();
        }

        /// <summary>
        /// Writes both ErrorText and IsValid on every run and returns the same validity flag.
        /// </summary>
        private bool Validate()
        {
            if (this.validationCallback != null)
            {
                string? err = this.validationCallback(this.Model.Value);

                bool valid = err == null;

                this.Model.ErrorText = err;
                this.Model.IsValid = valid;

                return valid;
            }
            else
            {
                this.Model.ErrorText = null;
                this.Model.IsValid = true;

                return true;
            }
        }

        private void OnPositiveButtonClicked(object sender, EventArgs e)
        {
            // Invalid input leaves the dialog open, with no result set.
            if (!this.Validate())
            {
                return;
            }

            this.SetResult(PromptDialog.PositiveResult(this.Model.Value));
        }

        private void OnNegativeButtonClicked(object sender, EventArgs e)
        {
            this.SetResult(PromptDialog.NegativeResult());
        }

        /// <summary>
        /// Closing without a button gives the same negative result, whose Value stays unset.
        /// </summary>
        public override void Cancel()
        {
            this.SetResult(PromptDialog.NegativeResult());
        }

        private static PromptDialogResult PositiveResult(string value)
        {
            return new PromptDialogResult()
            {
                Button = Utility.UI.Dialogs.DialogButton.Positive,
                Value = value
            };
        }

        private static PromptDialogResult NegativeResult()
        {
            return new PromptDialogResult()
            {
                Button = Utility.UI.Dialogs.DialogButton.Negative
            };
        }
    }
}
