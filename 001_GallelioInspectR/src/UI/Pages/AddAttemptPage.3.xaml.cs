using Acr.UserDialogs;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAttemptPage : ContentPage
    {
        public AddAttemptPage()
        {
            // BindingContext is set before InitializeComponent, so XAML bindings resolve against
            // the view model as the page is built.
            BindingContext = DependencyService.Resolve<ViewModels.AddAttemptViewModel>();

            InitializeComponent();
        }
    }
}
