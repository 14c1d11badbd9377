/*
 * Colors the outline of the Material-visual editor for CustomBorderEditor from its BorderColor.
 * The layout created by the base renderer is kept in a field. UpdateBorder builds a
 * focused/unfocused stroke color list from BorderColor and sets it on that layout. Base theme
 * application sets its own stroke colors, so ApplyTheme is overridden to run UpdateBorder
 * afterwards. Text or background color changes re-apply those colors and then the theme, which
 * brings the border back with it.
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

[assembly: ExportRenderer(typeof(CustomBorderEditor), typeof(Gallelio.InspectR.Droid.UI.Renderers.CustomBorderMaterialEditorRenderer), new[] { typeof(VisualMarker.MaterialVisual) })]

namespace Gallelio.InspectR.Droid.UI.Renderers
{
    public class CustomBorderMaterialEditorRenderer : MaterialEditorRenderer
    {
        /// <summary>
        /// Set by CreateNativeControl. UpdateBorder uses it without a null check, so
        /// base.OnElementChanged must already have created the control when UpdateBorder runs.
        /// </summary>
        MaterialFormsTextInputLayout textInputLayout;

        public CustomBorderMaterialEditorRenderer(Context context) : base(context) { }

        protected override MaterialFormsTextInputLayout CreateNativeControl() => 
            textInputLayout = base.CreateNativeControl();

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                UpdateBorder();

                // Setting the hint to transparent is the only way to avoid it appearing above the editor.
                EditText.SetHintTextColor(Color.Transparent.ToAndroid());
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == CustomBorderEditor.BorderColorProperty.PropertyName)
            {
                UpdateBorder();
            }

            if (e.PropertyName == DatePicker.TextColorProperty.PropertyName ||
                e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                UpdateBackgroundColor();
                UpdateTextColor();
                UpdatePlaceholderColor();
                
                // Need to refresh the theme so the border will keep its custom colors
                ApplyTheme();
            }
        }

        /// <summary>
        /// The base theme pass sets its own stroke colors, so the custom border is laid on after
        /// it.
        /// </summary>
        protected override void ApplyTheme()
        {
            base.ApplyTheme();

            UpdateBorder();
        }

        void UpdateBorder()
        {
            var customBorderEditor = Element as CustomBorderEditor;

            if (customBorderEditor is null)
            {
                return;
            }

            // With Color.Default the outline is left to the Material theme.
            if (customBorderEditor.BorderColor != Color.Default)
            {
                // The focused stroke is BorderColor with luminosity raised by 0.02, for example
                // 0.50 becomes 0.52. The unfocused stroke is BorderColor itself.
                ColorStateList strokeColor = MaterialUtilities.CreateEntryUnderlineColors(customBorderEditor.BorderColor.AddLuminosity(0.02).ToAndroid(), customBorderEditor.BorderColor.ToAndroid());

                textInputLayout.SetBoxStrokeColorStateList(strokeColor);
            }
        }
    }
}
