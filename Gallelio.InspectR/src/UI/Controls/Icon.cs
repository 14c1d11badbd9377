/*
 * A Label whose bindable Glyph, Color and Size are copied by their change handlers into Text,
 * TextColor and FontSize. The font family comes from a dynamic resource lookup, so it follows the
 * resource if it is replaced.
 */
using Xamarin.Forms;

namespace Gallelio.InspectR.UI.Controls
{
    /// <summary>
    /// One glyph of the app's icon font (the MaterialIconFont resource) in Color at Size.
    /// </summary>
    public class Icon : Label
    {
        public static readonly BindableProperty GlyphProperty = BindableProperty.Create(
            nameof(Glyph),
            typeof(string),
            typeof(Icon),
            null,
            propertyChanged: (bindable, oldValue, newValue) => ((Icon)bindable).Text = (string)newValue);

        public static readonly BindableProperty ColorProperty = BindableProperty.Create(
            nameof(Color),
            typeof(Color),
            typeof(Icon),
            Color.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((Icon)bindable).TextColor = (Color)newValue);

        public static readonly BindableProperty SizeProperty = BindableProperty.Create(
            nameof(Size),
            typeof(double),
            typeof(Icon),
            24d,
            propertyChanged: (bindable, oldValue, newValue) => ((Icon)bindable).FontSize = (double)newValue);

        public Icon()
        {
            // Change handlers run only when a value changes, so the default size of 24 would never
            // reach FontSize without this line.
            FontSize = Size;
            // Dynamic rather than a fixed string, so the font is taken from the MaterialIconFont
            // resource.
            SetDynamicResource(FontFamilyProperty, "MaterialIconFont");
        }

        public string Glyph
        {
            get => (string)GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public double Size
        {
            get => (double)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }
    }
}
