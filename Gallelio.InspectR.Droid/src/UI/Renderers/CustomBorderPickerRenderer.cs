/*
 * Renders a CustomBorderPicker as a native Android picker whose underline follows BorderColor. On
 * attachment and on each BorderColor change, UpdateBackground runs first. For a transparent
 * BorderColor it installs a transparent background drawable. Otherwise it restores the native
 * background captured on the first call. UpdateBorder then tints the view background with
 * BorderColor for all states.
 */
using System.ComponentModel;
using Android.Content;
using AndroidX.Core.View;
using Gallelio.InspectR.Utility.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomBorderPicker), typeof(Gallelio.InspectR.Droid.UI.Renderers.CustomBorderPickerRenderer))]

namespace Gallelio.InspectR.Droid.UI.Renderers
{
    public class CustomBorderPickerRenderer : PickerRenderer
    {
        /// <summary>
        /// The picker's native background from the first UpdateBackground call, kept so a
        /// non-transparent BorderColor can restore it.
        /// </summary>
        Android.Graphics.Drawables.Drawable originalBackgroundDrawable;

        public CustomBorderPickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                UpdateBackground();
                UpdateBorder();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == CustomBorderPicker.BorderColorProperty.PropertyName)
            {
                UpdateBackground();
                UpdateBorder();
            }
        }

        void UpdateBackground()
        {
            var customBorderPicker = Element as CustomBorderPicker;

            if (customBorderPicker is null)
            {
                return;
            }

            // This is only assigned while still null. It therefore keeps the first native drawable
            // instead of the transparent drawable set below.
            if (originalBackgroundDrawable is null)
            {
                originalBackgroundDrawable = Control.Background;
            }

            if (customBorderPicker.BorderColor == Color.Transparent)
            {
                Control.Background = new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent);
            }
            else
            {
                Control.Background = originalBackgroundDrawable;
            }
        }

        void UpdateBorder()
        {
            var customBorderPicker = Element as CustomBorderPicker;

            if (customBorderPicker is null)
            {
                return;
            }

            // A single-color list means the underline stays the same color whether or not the
            // picker is focused.
            var colorList = Android.Content.Res.ColorStateList.ValueOf(customBorderPicker.BorderColor.ToAndroid());
            ViewCompat.SetBackgroundTintList(Control, colorList);
        }
    }
}
