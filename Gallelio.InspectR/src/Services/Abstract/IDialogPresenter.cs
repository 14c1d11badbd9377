/*
 * Shows and hides a dialog page over a given page, each operation returning a Task.
 */
using System.Threading.Tasks;
using Gallelio.InspectR.Utility.UI.Dialogs;
using Xamarin.Forms;

namespace Gallelio.InspectR.Services.Abstract
{
    public interface IDialogPresenter
    {
        Task ShowDialogAsync(DialogPage dialogPage, Page overPage);
        Task HideDialogAsync(DialogPage dialogPage, Page overPage);
    }
}
