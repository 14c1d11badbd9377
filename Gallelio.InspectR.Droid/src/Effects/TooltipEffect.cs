/*
 * Mirrors the tooltip text of a shared routing effect onto the native Android view the effect is
 * attached to. OnAttached finds the routing effect, subscribes to its property changes and applies
 * the text once; later changes to the tooltip text property apply it again. OnDetached
 * unsubscribes and drops both references, leaving the last applied tooltip on the view.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using Java.Util;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using GallelioEffects = Gallelio.InspectR.Effects;
using XamarinPlatform = Xamarin.Forms.Platform.Android.Platform;
using AndroidUtil = Android.Util;
using GallelioUtility = Gallelio.InspectR.Utility;
using View = Android.Views.View;

[assembly: ExportEffect(typeof(Gallelio.InspectR.Droid.Effects.TooltipEffect), "TooltipEffect")]

namespace Gallelio.InspectR.Droid.Effects
{
    /// <summary>
    /// Puts the shared effect's tooltip text on the native view and keeps it in sync with later
    /// changes.
    /// </summary>
    public class TooltipEffect : PlatformEffect
    {
        private GallelioEffects.TooltipEffect routingEffect;
        private View attachedView;

        protected override void OnAttached()
        {
            // Only the first matching routing effect is used; without one the effect stays inert
            // and OnDetached has nothing to undo.
            var effect = Element.Effects.OfType<GallelioEffects.TooltipEffect>().FirstOrDefault();
            if (effect == null)
            {
                GallelioUtility.Log.Warning($"Warning: RoutingEffect instance not found for {nameof(TooltipEffect)} on {Element.GetType().Name} element");
                return;
            }

            routingEffect = effect;
            routingEffect.PropertyChanged += RoutingEffectPropertyChanged;
            // Falls back to the container when the element has no native control.
            attachedView = Control ?? Container;

            // Applies the current text once, since PropertyChanged only reports later changes.
            UpdateTooltipText();
        }

        protected override void OnDetached()
        {
            // Null when OnAttached returned early because no routing effect was found.
            if (routingEffect != null)
            {
                routingEffect.PropertyChanged -= RoutingEffectPropertyChanged;
            }

            routingEffect = null;
            attachedView = null;
        }

        private void RoutingEffectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes on the routing effect are ignored.
            if (e.PropertyName == GallelioEffects.Tooltip.TooltipTextProperty.PropertyName)
            {
                UpdateTooltipText();
            }
        }

        private void UpdateTooltipText()
        {
            // API 26 and later support tooltips natively; older versions go through the AppCompat
            // compatibility helper.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Relies on routingEffect and attachedView being set, which holds because this is
                // reached only from OnAttached after the effect was found or from the handler
                // subscribed there.
                attachedView.TooltipText = routingEffect.Text;
                return;
            }

            TooltipCompat.SetTooltipText(attachedView, routingEffect.Text);
        }
    }
}
