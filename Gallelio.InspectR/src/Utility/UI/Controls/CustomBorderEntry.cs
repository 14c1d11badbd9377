using Xamarin.Forms;

namespace Gallelio.InspectR.Utility.UI.Controls
{
    /// <summary>
    /// Entry whose underline/border the platform renderer draws in BorderColor; Transparent hides
    /// it and Default keeps the platform's own.
    /// </summary>
    public class CustomBorderEntry : Entry
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            nameof(BorderColor),
            typeof(Color),
            typeof(CustomBorderEntry),
            Color.Default);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
    }
}
