/*
 * Shows one glyph of the font that the MaterialIconFont resource names on a FlatButton with
 * IsCircular set and no padding. Setting Icon copies the string into Text, and setting IconSize
 * copies it into FontSize, so the base button draws whatever these two bindable properties hold.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Gallelio.InspectR.Utility.UI.Controls
{
    /// <summary>
    /// Round flat button showing one glyph of the app's icon font (the MaterialIconFont resource).
    /// </summary>
    [DesignTimeVisible(true)]
    public class IconButton : FlatButton
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(
            nameof(Icon),
            typeof(string),
            typeof(IconButton),
            null,
            propertyChanged: (bindable, oldValue, newValue) => ((IconButton)bindable).Text = (string)newValue);

        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(
            nameof(IconSize),
            typeof(double),
            typeof(IconButton),
            24d,
            propertyChanged: (bindable, oldValue, newValue) => ((IconButton)bindable).FontSize = (double)newValue);

        public IconButton()
        {
            IsCircular = true;
            Padding = new Thickness(0);
            // IconSize's change callback does not run for its default value, so the default of 24
            // has to be copied into FontSize here by hand.
            FontSize = IconSize;
            SetDynamicResource(FontFamilyProperty, "MaterialIconFont");
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }
    }
}
