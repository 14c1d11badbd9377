using Xamarin.Forms;

namespace Gallelio.InspectR.Utility.UI.Controls
{
    /// <summary>
    /// Editor whose underline/border the platform renderer draws in BorderColor; Transparent hides
    /// it and Default keeps the platform's own.
    /// </summary>
    public class CustomBorderEditor : Editor
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            nameof(BorderColor),
            typeof(Color),
            typeof(CustomBorderEditor),
            Color.Default);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
    }
}
