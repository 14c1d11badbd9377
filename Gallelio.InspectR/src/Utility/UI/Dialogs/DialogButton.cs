namespace Gallelio.InspectR.Utility.UI.Dialogs
{
    /// <summary>
    /// The button a dialog was closed with.
    /// </summary>
    public enum DialogButton
    {
        Positive,
        Negative
    }
}
