/*
 * A Xamarin.Forms Frame with one extra bindable property, RippleColor, which defaults to black at
 * 25% opacity and binds two-way by default; the constructor adds nothing.
 */
using Xamarin.Forms;

namespace Gallelio.InspectR.Utility.UI.Controls
{
    public class RippleFrame : Frame
    {
        public static readonly BindableProperty RippleColorProperty = BindableProperty.Create(
            nameof(RippleColor),
            typeof(Color),
            typeof(RippleFrame),
            Color.FromRgba(0, 0, 0, 0.25),
            BindingMode.TwoWay);

        public Color RippleColor
        {
            get { return (Color)GetValue(RippleColorProperty); }
            set { SetValue(RippleColorProperty, value); }
        }

        public RippleFrame()
        {
        }
    }
}
