using Gallelio.InspectR.Utility.UI;
using Xamarin.Forms;

namespace Gallelio.InspectR.UI.Pages
{
    public partial class PhotosPage : ContentPage, IPushedPopped
    {
    }
}
