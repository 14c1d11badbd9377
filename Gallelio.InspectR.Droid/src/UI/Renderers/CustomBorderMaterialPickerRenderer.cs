/*
 * Colors the outline of the Material-visual picker for CustomBorderPicker from its BorderColor.
 * UpdateBorder builds a stroke color list whose focused shade is BorderColor lightened by 0.02
 * luminosity, then sets it on the native control. It runs on attachment and on BorderColor or
 * focus changes. It also runs after every ApplyTheme, which text and background color changes call
 * again after re-applying those colors.
 */
using System.ComponentModel;
using Android.Content;
using Google.Android.Material.TextField;
using Gallelio.InspectR.Droid.Utility;
using Gallelio.InspectR.Utility.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Material.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomBorderPicker), typeof(Gallelio.InspectR.Droid.UI.Renderers.CustomBorderMaterialPickerRenderer), new[] { typeof(VisualMarker.MaterialVisual) })]

namespace Gallelio.InspectR.Droid.UI.Renderers
{
    public class CustomBorderMaterialPickerRenderer : MaterialPickerRenderer
    {
        public CustomBorderMaterialPickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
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

            // Focus changes re-apply the stroke list as well as BorderColor changes do.
            if (e.PropertyName == CustomBorderPicker.BorderColorProperty.PropertyName ||
                e.PropertyName == VisualElement.IsFocusedProperty.PropertyName)
            {
                UpdateBorder();
            }

            if (e.PropertyName == DatePicker.TextColorProperty.PropertyName ||
                e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                UpdateBackgroundColor();
                UpdateTextColor();

                // Need to refresh the theme so the border will keep its custom colors
                ApplyTheme();
            }
        }

        /// <summary>
        /// The base theme pass sets its own stroke colors, so the custom list is applied after it.
        /// </summary>
        protected override void ApplyTheme()
        {
            base.ApplyTheme();

            UpdateBorder();
        }

        void UpdateBorder()
        {
            var customBorderPicker = Element as CustomBorderPicker;

            if (customBorderPicker is null)
            {
                return;
            }

            // Color.Default keeps the theme's outline.
            if (customBorderPicker.BorderColor != Color.Default)
            {
                var strokeColor = MaterialUtilities.CreateEntryUnderlineColors(
                    customBorderPicker.BorderColor.AddLuminosity(0.02).ToAndroid(),
                    customBorderPicker.BorderColor.ToAndroid()
                );

                // The null-conditional call means that running UpdateBorder before the native
                // control exists does nothing.
                Control?.SetBoxStrokeColorStateList(strokeColor);
            }
        }
    }
}
