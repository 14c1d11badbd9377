using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Utility.IoC;
using IoC = Gallelio.InspectR.IoC.Dependency;
using Gallelio.InspectR.Utility.Collections;
using static Gallelio.InspectR.Utility.UI.Pages.DrawerPage;
using Gallelio.InspectR.Utility.UI.Pages;
using Gallelio.InspectR.UI.Controls;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Extensions;
using Gallelio.InspectR.Utility.UI;
using Newtonsoft.Json;
using Gallelio.InspectR.ViewModels;

namespace Gallelio.InspectR.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Flyout : ContentPage, IDisposable
    {
    }
}
