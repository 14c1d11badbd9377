/*
 * Gives the Material-visual entry for CustomBorderEntry an outline colored from BorderColor. The
 * text input layout created by the base renderer is kept in a field. UpdateBorder sets that
 * layout's stroke color list, using a slightly lighter shade when the entry is focused. The border
 * is applied when an element is attached and when BorderColor changes. The base UpdateColor and
 * UpdatePlaceholderColor are overridden so that the border is re-applied after their base work.
 */
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Widget;
using Google.Android.Material.TextField;
using Gallelio.InspectR.Droid.Utility;
using Gallelio.InspectR.Utility.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Material.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomBorderEntry), typeof(Gallelio.InspectR.Droid.UI.Renderers.CustomBorderMaterialEntryRenderer), new[] { typeof(VisualMarker.MaterialVisual) })]

namespace Gallelio.InspectR.Droid.UI.Renderers
{
    public class CustomBorderMaterialEntryRenderer : MaterialEntryRenderer
    {
        /// <summary>
        /// Captured from CreateNativeControl and used without a null check in UpdateBorder. The
        /// control must therefore exist before UpdateBorder runs.
        /// </summary>
        MaterialFormsTextInputLayout textInputLayout;

        public CustomBorderMaterialEntryRenderer(Context context) : base(context) { }

        protected override MaterialFormsTextInputLayout CreateNativeControl() =>
            textInputLayout = base.CreateNativeControl();

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                UpdateBorder();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == CustomBorderEntry.BorderColorProperty.PropertyName)
            {
                UpdateBorder();
            }

            // A text or background color change re-runs the base color updates. The overridden
            // UpdatePlaceholderColor then re-applies the border as part of this sequence.
            if (e.PropertyName == DatePicker.TextColorProperty.PropertyName ||
                e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                UpdateBackgroundColor();
                UpdateTextColor(Element.TextColor);
                UpdatePlaceholderColor();
            }
        }

        protected override void UpdateColor()
        {
            base.UpdateColor();

            UpdateBorder();
        }

        protected override void UpdatePlaceholderColor()
        {
            base.UpdatePlaceholderColor();

            UpdateBorder();
        }

        void UpdateBorder()
        {
            var customBorderEntry = Element as CustomBorderEntry;

            if (customBorderEntry is null)
            {
                return;
            }

            // Color.Default leaves the theme stroke in place. Any other color replaces it, with
            // the focused row lightened by 0.02 luminosity, for example 0.30 becomes 0.32.
            if (customBorderEntry.BorderColor != Color.Default)
            {
                ColorStateList strokeColor = MaterialUtilities.CreateEntryUnderlineColors(customBorderEntry.BorderColor.AddLuminosity(0.02).ToAndroid(), customBorderEntry.BorderColor.ToAndroid());

                textInputLayout.SetBoxStrokeColorStateList(strokeColor);
            }
        }
    }
}
