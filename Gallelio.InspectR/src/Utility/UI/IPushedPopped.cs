/*
 * Lets pages opt into push and pop callbacks; both default to doing nothing.
 */
using Xamarin.Forms;

namespace Gallelio.InspectR.Utility.UI
{
    public interface IPushedPopped
    {
        void OnPushed(object sender, NavigationEventArgs args) { }

        void OnPopped(object sender, NavigationEventArgs args) { }
    }
}
