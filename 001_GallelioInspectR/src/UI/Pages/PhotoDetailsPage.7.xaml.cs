using Xamarin.Forms;
using Gallelio.InspectR.Utility.UI;

namespace Gallelio.InspectR.UI.Pages
{
    public partial class PhotoDetailsPage : ContentPage, IPushedPopped
    {
    }
}
