/*
 * Draws a CustomBorderEditor on Android as a native editor whose underline follows the element's
 * BorderColor. When an element is attached, and whenever BorderColor changes, UpdateBackground
 * does one of two things. If BorderColor is transparent, it swaps the native background for a
 * transparent drawable. Otherwise it restores the background it remembered on its first call.
 * UpdateBorder then tints the view's background with a single-color tint list built from
 * BorderColor.
 */
using System.ComponentModel;
using Android.Content;
using AndroidX.Core.View;
using Gallelio.InspectR.Utility.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomBorderEditor), typeof(Gallelio.InspectR.Droid.UI.Renderers.CustomBorderEditorRenderer))]

namespace Gallelio.InspectR.Droid.UI.Renderers
{
    public class CustomBorderEditorRenderer : EditorRenderer
    {
        /// <summary>
        /// Holds the native background from the first UpdateBackground call, so that a
        /// non-transparent color can put it back after a transparent color replaced it.
        /// </summary>
        Android.Graphics.Drawables.Drawable originalBackgroundDrawable;

        public CustomBorderEditorRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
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

            if (e.PropertyName == CustomBorderEditor.BorderColorProperty.PropertyName)
            {
                UpdateBackground();
                UpdateBorder();
            }
        }

        void UpdateBackground()
        {
            var customBorderEditor = Element as CustomBorderEditor;

            if (customBorderEditor is null)
            {
                return;
            }

            // This is only filled while it is still null. Once a native drawable is held, later
            // calls do not overwrite it with the transparent drawable set below.
            if (originalBackgroundDrawable is null)
            {
                originalBackgroundDrawable = Control.Background;
            }

            if (customBorderEditor.BorderColor == Color.Transparent)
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
            var customBorderEditor = Element as CustomBorderEditor;

            if (customBorderEditor is null)
            {
                return;
            }

            // ValueOf gives one color for every view state, so the underline tint does not change
            // with focus or enabled state.
            var colorList = Android.Content.Res.ColorStateList.ValueOf(customBorderEditor.BorderColor.ToAndroid());
            ViewCompat.SetBackgroundTintList(Control, colorList);
        }
    }
}
