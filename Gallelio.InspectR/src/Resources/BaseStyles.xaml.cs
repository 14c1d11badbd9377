using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.Resources
{
    /// <summary>
    /// Compiled so that App.xaml's Source merge creates it directly.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseStyles : ResourceDictionary
    {
        public BaseStyles()
        {
            InitializeComponent();
        }
    }
}
