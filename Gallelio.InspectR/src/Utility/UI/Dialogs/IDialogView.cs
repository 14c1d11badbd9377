namespace Gallelio.InspectR.Utility.UI.Dialogs
{
    /// <summary>
    /// What a DialogPage needs of the dialog it hosts.
    /// </summary>
    public interface IDialogView
    {
        /// <summary>
        /// Returns true when the dialog handled the back action itself.
        /// </summary>
        bool OnBackButtonPressed();

        void Cancel();
    }
}
