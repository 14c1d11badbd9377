/*
 * Empty base class; DialogView<TResult> requires its result type to derive from it.
 */
namespace Gallelio.InspectR.Utility.UI.Dialogs
{
    public class DialogResult
    {
    }
}
