// Stands in for the AndroidX and Material view helpers the Android head and the renderer base classes use: ColorUtils, ViewCompat,
// WindowInsetsControllerCompat, TooltipCompat, the AppCompat Toolbar and Button, CardView, ResourcesCompat,
// Material's TextInputLayout and MaterialButton.
using System;
using Android.Content;
using Android.Content.Res;

namespace AndroidX.Core.Graphics
{
    public static class ColorUtils
    {
        /// <summary>Relative luminance (WCAG) of an ARGB colour, 0 (black) to 1 (white).</summary>
        public static double CalculateLuminance(int color)
        {
            static double Linear(int channel)
            {
                double c = channel / 255.0;
                return c <= 0.03928 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
            }
            return 0.2126 * Linear((color >> 16) & 0xFF) + 0.7152 * Linear((color >> 8) & 0xFF) + 0.0722 * Linear(color & 0xFF);
        }
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        public static void SetBackgroundTintList(Android.Views.View view, ColorStateList tintList) => view.BackgroundTintList = tintList;

        public static WindowInsetsControllerCompat GetWindowInsetsController(Android.Views.View view) =>
            view.Window == null ? null : new WindowInsetsControllerCompat(view.Window);
    }

    public sealed class WindowInsetsControllerCompat : Java.Lang.Object
    {
        private readonly Android.Views.Window window;

        internal WindowInsetsControllerCompat(Android.Views.Window window) => this.window = window;

        /// <summary>True: the navigation bar is light, so its icons are dark.</summary>
        public bool AppearanceLightNavigationBars
        {
            get => window.AppearanceLightNavigationBars;
            // In this stub the value is stored whatever the SDK level; AndroidX has no effect on
            // the navigation-bar icons below API 26.
            set => window.AppearanceLightNavigationBars = value;
        }
    }
}

namespace AndroidX.Core.Content.Resources
{
    /// <summary>Resource helpers (the Android head imports the namespace; no resource is looked up).</summary>
    public static class ResourcesCompat
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    public static class TooltipCompat
    {
        public static void SetTooltipText(Android.Views.View view, string tooltipText) => view.TooltipText = tooltipText;
    }

    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public int ContentInsetStart { get; private set; }

        public int ContentInsetEnd { get; private set; }

        public void SetContentInsetsAbsolute(int contentInsetLeft, int contentInsetRight)
        {
            ContentInsetStart = contentInsetLeft;
            ContentInsetEnd = contentInsetRight;
        }
    }

    public class AppCompatButton : Android.Widget.Button
    {
        public AppCompatButton(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : Android.Widget.FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }

        public float Radius { get; set; }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : global::Android.Widget.LinearLayout
    {
        public TextInputLayout(Context context) : base(context)
        {
        }

        public ColorStateList BoxStrokeColorStateList { get; private set; }

        public global::Android.Widget.EditText EditText { get; protected set; }

        public void SetBoxStrokeColorStateList(ColorStateList boxStrokeColorStateList) => BoxStrokeColorStateList = boxStrokeColorStateList;
    }
}

namespace Google.Android.Material.Button
{
    public class MaterialButton : AndroidX.AppCompat.Widget.AppCompatButton
    {
        public MaterialButton(Context context) : base(context)
        {
        }
    }
}
