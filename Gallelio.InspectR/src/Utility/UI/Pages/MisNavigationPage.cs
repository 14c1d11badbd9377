/*
 * Navigation page that forwards its push, pop and pop-to-root events to pages implementing
 * IPushedPopped, and on iOS sets the bar text to white. Both constructors run the same setup, so
 * the hooks are in place however the page is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Gallelio.InspectR.Utility.UI.Pages
{
    public class MisNavigationPage : NavigationPage
    {
        public MisNavigationPage()
        {
            Init();
            HookEvents();
        }

        public MisNavigationPage(Page root)
            : base(root)
        {
            Init();
            HookEvents();
        }

        void Init()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                BarTextColor = Color.White;
            }
        }

        void HookEvents()
        {
            Pushed += OnPushed;
            Popped += OnPopped;
            PopToRootRequested += OnPoppingToRoot;
        }

        void OnPushed(object sender, NavigationEventArgs e)
        {
            if (e.Page is IPushedPopped pushedPopped)
            {
                pushedPopped.OnPushed(this, e);
            }
        }

        void OnPopped(object sender, NavigationEventArgs e)
        {
            if (e.Page is IPushedPopped pushedPopped)
            {
                pushedPopped.OnPopped(this, e);
            }
        }

        /// <summary>
        /// Tells every stacked page other than the request's page that it was popped, passing the
        /// request's arguments as the navigation arguments.
        /// </summary>
        private void OnPoppingToRoot(object sender, NavigationRequestedEventArgs e)
        {
            foreach (var page in Navigation.NavigationStack)
            {
                if (page != e.Page)
                {
                    if (page is IPushedPopped pushedPopped)
                    {
                        pushedPopped.OnPopped(sender, e);
                    }
                }
            }
        }
    }
}
