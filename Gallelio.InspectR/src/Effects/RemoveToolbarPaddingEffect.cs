/*
 * Routing effect with no settings, resolved by its fixed effect name.
 */
using Xamarin.Forms;

namespace Gallelio.InspectR.Effects
{
    public class RemoveToolbarPaddingEffect : RoutingEffect
    {
        public RemoveToolbarPaddingEffect() : base("Gallelio.RemoveToolbarPaddingEffect")
        {
        }
    }
}
