/*
 * Code-behind for a help page whose tap handlers either start a support request or open a log
 * browser, each run as fire-and-forget async work through AsyncHelper.SafeAsyncVoid.
 */
using System;
using System.Net.Http.Headers;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HelpPage : ContentPage
	{
		public HelpPage ()
		{
			InitializeComponent ();

			NavigationPage.SetBackButtonTitle (this, "Back");
		}

        /// <summary>
        /// Resolved from IoC.Dependency on every access rather than cached in a field.
        /// </summary>
        private HelpAndSupportService HelpAndSupportService => IoC.Dependency.For<HelpAndSupportService>();

        private void OnEmailSupportTapped(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(() => HelpAndSupportService.SubmitSupportRequestAsync(this), false);
        }

        private void OnViewLogsTapped(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                // Disabling the page while the push is awaited keeps repeated taps from stacking
                // several log pages.
                IsEnabled = false;
                await Navigation.PushAsync(new BrowseLogsPage());
                IsEnabled = true;
            }, false);
        }
	}
}
