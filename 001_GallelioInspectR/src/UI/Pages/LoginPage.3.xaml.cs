using Gallelio.InspectR.Utility;
using Xamarin.Forms;

namespace Gallelio.InspectR.UI.Pages {
    public partial class LoginPage : ContentPage, IApplicationEventHandler {
    }
}
