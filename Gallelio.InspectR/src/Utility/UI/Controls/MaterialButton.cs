/*
 * Extends the Xamarin.Forms Button with bindable properties for shadow, elevation, circular shape
 * and ripple colour, each two-way by default. It keeps an IsDisabled style class in step with
 * IsEnabled, so styles can target disabled buttons. When IsCircular is set it measures as a
 * square.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace Gallelio.InspectR.Utility.UI.Controls
{
    [DesignTimeVisible(true)]
    public class MaterialButton : Button
    {
        /// <summary>
        /// Defaults to true, so a button has a shadow unless it is turned off.
        /// </summary>
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(
            nameof(HasShadow),
            typeof(bool),
            typeof(MaterialButton),
            true,
            BindingMode.TwoWay);

        public bool HasShadow
        {
            get { return (bool)GetValue(HasShadowProperty); }
            set { SetValue(HasShadowProperty, value); }
        }

        public static readonly BindableProperty ElevationProperty = BindableProperty.Create(
            nameof(Elevation),
            typeof(float),
            typeof(MaterialButton),
            null,
            BindingMode.TwoWay);

        public float Elevation
        {
            get { return (float)GetValue(ElevationProperty); }
            set { SetValue(ElevationProperty, value); }
        }

        /// <summary>
        /// When true, OnMeasure returns square sizes.
        /// </summary>
        public static readonly BindableProperty IsCircularProperty = BindableProperty.Create(
            nameof(IsCircular),
            typeof(bool),
            typeof(MaterialButton),
            false,
            BindingMode.TwoWay);

        public bool IsCircular
        {
            get { return (bool)GetValue(IsCircularProperty); }
            set { SetValue(IsCircularProperty, value); }
        }

        /// <summary>
        /// Defaults to white, unlike RippleFrame's translucent black.
        /// </summary>
        public static readonly BindableProperty RippleColorProperty = BindableProperty.Create(
            nameof(RippleColor),
            typeof(Color),
            typeof(MaterialButton),
            Color.White,
            BindingMode.TwoWay);

        public Color RippleColor
        {
            get { return (Color)GetValue(RippleColorProperty); }
            set { SetValue(RippleColorProperty, value); }
        }

        /// <summary>
        /// The class is toggled on the changed notification, so the checks below read the new
        /// IsEnabled value.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            // Runs first, so PropertyChanged subscribers are notified before the style class
            // changes.
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(IsEnabled))
            {
                // StyleClass can be null, so a list is created before it is read.
                if (StyleClass == null)
                {
                    StyleClass = new System.Collections.Generic.List<string>();
                }

                // The Contains checks keep the class present at most once, however many
                // notifications arrive.
                if (!IsEnabled && !StyleClass.Contains("IsDisabled"))
                {
                    StyleClass.Add("IsDisabled");
                }

                if (IsEnabled && StyleClass.Contains("IsDisabled"))
                {
                    StyleClass.Remove("IsDisabled");
                }
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            if (IsCircular)
            {
                // Measures against the smaller constraint: with 200 by 80 the base is asked for 80
                // by 80.
                var size = Math.Min(widthConstraint, heightConstraint);

                var result = base.OnMeasure(size, size);

                // Taking the smaller side squares the result: a request of 80 by 40 becomes 40 by
                // 40, and the minimum is squared the same way.
                var request = Math.Min(result.Request.Width, result.Request.Height);
                var minimum = Math.Min(result.Minimum.Width, result.Minimum.Height);

                return new SizeRequest(new Size(request, request), new Size(minimum, minimum));
            }

            // A button that is not circular measures as a plain Button.
            return base.OnMeasure(widthConstraint, heightConstraint);
        }
    }
}
