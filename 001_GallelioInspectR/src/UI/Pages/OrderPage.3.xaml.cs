using Gallelio.InspectR.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Gallelio.InspectR.UI.Pages.Base;
using Gallelio.InspectR.Utility;
using TorvoRio.Utility;
using Autofac;
using Gallelio.InspectR.Services;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Gallelio.InspectR.Views;
using Gallelio.InspectR.Models.ApiContract;
using Gallelio.InspectR.UI.Views;
using Gallelio.InspectR.UI.Controls;
using Nito.AsyncEx;
using Gallelio.InspectR.UI.Pages.Base.Generic;
using Gallelio.InspectR.Utility.Services;
using Gallelio.InspectR.Utility.UI;

namespace Gallelio.InspectR.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : ContentPage, IDisposable, IPushedPopped
    {
        /// <summary>
        /// Builds the page from its XAML, which is compiled at build time because of the
        /// XamlCompilation attribute.
        /// </summary>
        public OrderPage()
        {
            // Must run first in the constructor, since named elements from the XAML are not
            // assigned until this call returns.
            InitializeComponent();
        }
    }
}
