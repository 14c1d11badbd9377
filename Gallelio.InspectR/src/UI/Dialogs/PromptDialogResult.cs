using Gallelio.InspectR.Utility.UI.Dialogs;

namespace Gallelio.InspectR.UI.Dialogs
{
    /// <summary>Represents the result of an implementation of the <see cref="IPromptDialogService"/>.</summary>
    public class PromptDialogResult : DialogResult
    {
        /// <summary>The button that was selected.</summary>
        public DialogButton Button { get; set; }

        /// <summary>The value that was entered by the user.</summary>
        public string Value { get; set; }
    }
}
