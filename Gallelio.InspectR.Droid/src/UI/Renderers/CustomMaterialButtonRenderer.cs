/*
 * Renders MaterialButton with its own background, text color and elevation on top of the
 * Xamarin.Forms Material button renderer. On attach, and again when a relevant property changes,
 * it recomputes shadow from HasShadow and Elevation, text color from TextColor and IsEnabled, and
 * a rounded or oval ripple background from CornerRadius, IsCircular, RippleColor and
 * BackgroundColor. Each update runs after the base handler, so these values replace what the base
 * renderer set.
 */
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.View;
using Gallelio.InspectR.Utility.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Material.Android;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using Button = Xamarin.Forms.Button;
using Color = Xamarin.Forms.Color;

[assembly: ExportRenderer(typeof(MaterialButton), typeof(Gallelio.InspectR.Droid.UI.Renderers.CustomMaterialButtonRenderer))]

namespace Gallelio.InspectR.Droid.UI.Renderers
{
    ///<inheritdoc />
    public class CustomMaterialButtonRenderer : MaterialButtonRenderer {
        /// <summary>
        /// Elevation used when HasShadow is on but Elevation was never set on the element.
        /// </summary>
        private const int DefaultRestingElevation = 2;
        /// <summary>
        /// Corner radius in device-independent units, used when CornerRadius is negative.
        /// </summary>
        private const int DefaultCornerRadius = 4;

        public CustomMaterialButtonRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Narrows the base Element to MaterialButton; the cast throws if another Button type is
        /// attached, so callers rely on the guards in OnElementChanged and OnElementPropertyChanged.
        /// </summary>
        public new MaterialButton Element
        {
            get => (MaterialButton) base.Element;
            set => base.Element = value;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e) {
            base.OnElementChanged(e);

            // Without a native control or a MaterialButton element there is nothing these updates
            // can style.
            if (Control == null || e.NewElement is not MaterialButton)
                return;

            UpdateForeground();
            UpdateBackground();

            UpdateShadow();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) {
            base.OnElementPropertyChanged(sender, e);

            if (base.Element is not MaterialButton)
                return;

            if (e.PropertyName == MaterialButton.HasShadowProperty.PropertyName ||
                e.PropertyName == MaterialButton.ElevationProperty.PropertyName)
                UpdateShadow();

            if (e.PropertyName == Button.TextColorProperty.PropertyName ||
                e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
                UpdateForeground();

            if (e.PropertyName == Button.CornerRadiusProperty.PropertyName ||
                e.PropertyName == MaterialButton.RippleColorProperty.PropertyName ||
                e.PropertyName == MaterialButton.IsCircularProperty.PropertyName ||
                e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
                UpdateBackground();
        }

        private void UpdateShadow() {
            // Examples: HasShadow false gives 0; HasShadow true with no Elevation set gives 2;
            // with Elevation 6 set gives 6.
            var elevation = Element.HasShadow
                ? Element.IsSet(MaterialButton.ElevationProperty)
                    ? Element.Elevation
                    : DefaultRestingElevation
                : 0;

            Control.Elevation = elevation;
            ElevationHelper.SetElevation(this, Element);
        }

        private void UpdateForeground() {
            var color = Element.TextColor;

            // Disabled buttons keep their color but fade: an opaque color ends at alpha 0.35.
            if (!Element.IsEnabled)
                color = color.MultiplyAlpha(0.35);

            SetTextColor(color.ToAndroid());
        }

        private void UpdateBackground() {
            var button = Element;

            // Negative radius falls back to 4; e.g. 4 at a display density of 2.75 becomes 11
            // pixels below.
            var cornerRadiusValue = button.CornerRadius >= 0 ? button.CornerRadius : DefaultCornerRadius;

            // Eight entries are the x and y radius of each of the four corners, all equal here;
            // GradientDrawable ignores them for an oval shape.
            float[] radii = {
                Context.ToPixels(cornerRadiusValue),
                Context.ToPixels(cornerRadiusValue),
                Context.ToPixels(cornerRadiusValue),
                Context.ToPixels(cornerRadiusValue),
                Context.ToPixels(cornerRadiusValue),
                Context.ToPixels(cornerRadiusValue),
                Context.ToPixels(cornerRadiusValue),
                Context.ToPixels(cornerRadiusValue),
            };

            // The mask only bounds the ripple, so any opaque color works.
            Drawable CreateMask() {
                var drawable = new GradientDrawable();
                drawable.SetShape(button.IsCircular ? ShapeType.Oval : ShapeType.Rectangle);
                drawable.SetColor(ColorStateList.ValueOf(Xamarin.Forms.Color.Black.ToAndroid()));
                drawable.SetCornerRadii(radii);

                return drawable;
            }

            Drawable CreateBackground(Xamarin.Forms.Color color) {
                var drawable = new GradientDrawable();
                drawable.SetShape(button.IsCircular ? ShapeType.Oval : ShapeType.Rectangle);
                drawable.SetColor(ColorStateList.ValueOf(color.ToAndroid()));
                drawable.SetCornerRadii(radii);

                return drawable;
            }

            RippleDrawable CreateRipple(Xamarin.Forms.Color backgroundColor, Xamarin.Forms.Color rippleColor) {
                return new RippleDrawable(ColorStateList.ValueOf(rippleColor.ToAndroid()),
                    CreateBackground(backgroundColor), CreateMask());
            }

            // Only the enabled state has an item, so a disabled button gets no drawable from this
            // list.
            var stateListDrawable = new StateListDrawable();
            stateListDrawable.AddState(new[] {global::Android.Resource.Attribute.StateEnabled},
                CreateRipple(Element.BackgroundColor, button.RippleColor));

            // A transparent background is tinted white; any other color tints with the background
            // color itself.
            if (Element.BackgroundColor == Color.Transparent)
                ViewCompat.SetBackgroundTintList(this, ColorStateList.ValueOf(global::Android.Graphics.Color.White));
            else
                ViewCompat.SetBackgroundTintList(this, ColorStateList.ValueOf(Element.BackgroundColor.ToAndroid()));

            // Set last, after the tint, replacing the native control's background with the state
            // list.
            Control.Background = stateListDrawable;
            }
    }
}
