using Gallelio.InspectR.Utility.UI.Dialogs;

namespace Gallelio.InspectR.UI.Dialogs
{
    /// <summary>Represents the result of the <see cref="SupportRequestDialog"/>.</summary>
    public class SupportRequestDialogResult : DialogResult
    {
        /// <summary>The button that was selected.</summary>
        public DialogButton Button { get; set; }

        /// <summary>The comments that were entered by the user.</summary>
        public string Comments { get; set; }

        /// <summary>The username that was entered, when the user was not signed in.</summary>
        public string Username { get; set; }

        /// <summary>The password that was entered, when the user was not signed in.</summary>
        public string Password { get; set; }
    }
}
