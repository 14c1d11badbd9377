using Xamarin.Forms;

namespace Gallelio.InspectR.Utility.UI.Controls
{
    /// <summary>
    /// Picker whose underline/border the platform renderer draws in BorderColor; Transparent hides
    /// it and Default keeps the platform's own.
    /// </summary>
    public class CustomBorderPicker : Picker
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            nameof(BorderColor),
            typeof(Color),
            typeof(CustomBorderPicker),
            Color.Default);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
    }
}
