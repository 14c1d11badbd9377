/*
 * Extends the Material date picker renderer so its text colors are reapplied whenever the app's
 * requested theme changes. The renderer subscribes to Application.Current.RequestedThemeChanged
 * while it has an element and unsubscribes on element swap or disposal. A change to TextColor or
 * BackgroundColor reapplies both colors through the base update methods.
 */
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Material.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(DatePicker), typeof(Gallelio.InspectR.Droid.UI.Renderers.MisMaterialDatePickerRenderer), new[] { typeof(VisualMarker.MaterialVisual) })]

namespace Gallelio.InspectR.Droid.UI.Renderers {
    /// <inheritdoc />
    public class MisMaterialDatePickerRenderer : MaterialDatePickerRenderer {
        /// <inheritdoc />
        public MisMaterialDatePickerRenderer(Context context) : base(context) {
        }

        /// <inheritdoc />
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e) {
            // note: this fixes the material date picker's text input color always being black
            base.OnElementChanged(e);

            // Removing before adding keeps a single handler when the element is swapped; removing
            // a handler that was never added does nothing.
            if (e.OldElement != null)
                Application.Current.RequestedThemeChanged -= OnApplicationRequestedThemeChanged;
            if (e.NewElement != null)
                Application.Current.RequestedThemeChanged += OnApplicationRequestedThemeChanged;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing) {
            // A renderer disposed with its page gets no element swap, so it unsubscribes here.
            if (disposing)
                Application.Current.RequestedThemeChanged -= OnApplicationRequestedThemeChanged;
            base.Dispose(disposing);
        }

        private void OnApplicationRequestedThemeChanged(object sender, AppThemeChangedEventArgs e) {
            // The temporary color always differs from Element.TextColor: black text gets white,
            // anything else gets black, e.g. Default gives black and then Default.
            var themeColor = (Element.TextColor == Color.Black) ? Color.White : Color.Black;

            Control.ApplyTheme(themeColor, themeColor);
            // Because a different color was just applied, this call is always a real change back
            // to the element's own color.
            Control.ApplyTheme(Element.TextColor, Color.Default);
        }

        /// <inheritdoc />
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == DatePicker.TextColorProperty.PropertyName
                || e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName) {
                UpdateBackgroundColor();
                UpdateTextColor();
            }
        }
    }
}
