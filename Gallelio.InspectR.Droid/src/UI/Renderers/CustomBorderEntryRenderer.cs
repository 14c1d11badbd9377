/*
 * Shows a CustomBorderEntry as a native Android entry whose underline takes the element's
 * BorderColor. Each time an element is attached or BorderColor changes, UpdateBackground runs
 * first. A transparent BorderColor hides the native background behind a transparent drawable. Any
 * other color restores the background captured on the first call. UpdateBorder then applies
 * BorderColor as a state-independent background tint.
 */
using System.ComponentModel;
using Android.Content;
using AndroidX.Core.View;
using Gallelio.InspectR.Utility.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomBorderEntry), typeof(Gallelio.InspectR.Droid.UI.Renderers.CustomBorderEntryRenderer))]

namespace Gallelio.InspectR.Droid.UI.Renderers
{
    public class CustomBorderEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Stores the entry's native background, taken once on the first UpdateBackground call, so
        /// it can be restored after BorderColor stops being transparent.
        /// </summary>
        Android.Graphics.Drawables.Drawable originalBackgroundDrawable;

        public CustomBorderEntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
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

            if (e.PropertyName == CustomBorderEntry.BorderColorProperty.PropertyName)
            {
                UpdateBackground();
                UpdateBorder();
            }
        }

        void UpdateBackground()
        {
            var customBorderEntry = Element as CustomBorderEntry;

            if (customBorderEntry is null)
            {
                return;
            }

            // The capture happens only while the field is null. That keeps the first native
            // drawable rather than the transparent replacement assigned a few lines below.
            if (originalBackgroundDrawable is null)
            {
                originalBackgroundDrawable = Control.Background;
            }

            if (customBorderEntry.BorderColor == Color.Transparent)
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
            var customBorderEntry = Element as CustomBorderEntry;

            if (customBorderEntry is null)
            {
                return;
            }

            // The tint list has a single color for all states, so focused and unfocused entries
            // share the same underline color.
            var colorList = Android.Content.Res.ColorStateList.ValueOf(customBorderEntry.BorderColor.ToAndroid());
            ViewCompat.SetBackgroundTintList(Control, colorList);
        }
    }
}
