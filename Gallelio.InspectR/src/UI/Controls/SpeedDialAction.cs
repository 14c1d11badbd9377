/*
 * FabWithSpeedDial binds each action button to this object's bindable Text and IconImageSource, so
 * changes made after the action is added still show on its button. After closing the dial on a
 * click, FabWithSpeedDial calls SendTapped.
 */
using System;
using Xamarin.Forms;

namespace Gallelio.InspectR.UI.Controls
{
    /// <summary>
    /// One entry of a FabWithSpeedDial: a text with an icon, raising Tapped when chosen.
    /// </summary>
    public class SpeedDialAction : BindableObject
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(SpeedDialAction));

        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(
            nameof(IconImageSource),
            typeof(ImageSource),
            typeof(SpeedDialAction));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource IconImageSource
        {
            get => (ImageSource)GetValue(IconImageSourceProperty);
            set => SetValue(IconImageSourceProperty, value);
        }

        public event EventHandler Tapped;

        /// <summary>
        /// Internal, so code outside this assembly can only listen to Tapped. With no subscribers,
        /// nothing happens.
        /// </summary>
        internal void SendTapped() => Tapped?.Invoke(this, EventArgs.Empty);
    }
}
