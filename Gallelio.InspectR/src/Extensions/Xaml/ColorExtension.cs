/*
 * Acts as a markup extension that returns itself as a binding to its own Value property. Value
 * recomputes from BaseColor and Alpha, and a change to either raises a change of Value. This lets
 * the target follow a BaseColor or Alpha that is itself bound.
 */
using System;
using Gallelio.InspectR.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.Extensions.Xaml
{
    /// <summary>
    /// {e:Color BaseColor=..., Alpha=...}: a live binding to BaseColor with Alpha applied, so the
    /// target follows a BaseColor that is itself bound.
    /// </summary>
    public class ColorExtension : BindableObject, IMarkupExtension<BindingBase>
    {
        /// <summary>
        /// Black until set; OneWay lets a binding on BaseColor feed the extension.
        /// </summary>
        public static readonly BindableProperty BaseColorProperty = BindableProperty.Create(
            nameof(BaseColor),
            typeof(Color),
            typeof(ColorExtension),
            defaultValue: Color.Black,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty AlphaProperty = BindableProperty.Create(
           nameof(Alpha),
           typeof(double),
           typeof(ColorExtension),
           defaultValue: 1d,
           defaultBindingMode: BindingMode.OneWay);

        public Color BaseColor
        {
            get => (Color)GetValue(BaseColorProperty);
            set => SetValue(BaseColorProperty, value);
        }

        public double Alpha
        {
            get => (double)GetValue(AlphaProperty);
            set => SetValue(AlphaProperty, value);
        }

        public Color Value
        { 
            get
            {
                // An unset Alpha keeps BaseColor's own alpha, while an explicit Alpha, even 1,
                // goes through FromColorWithAlpha.
                if (!IsSet(AlphaProperty))
                    return BaseColor;

                return ColorUtilities.FromColorWithAlpha(BaseColor, Alpha);
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The nested change notice for Value re-enters this method with "Value", which matches
            // neither name, so it stops there.
            if (propertyName is nameof(BaseColor) or nameof(Alpha))
            {
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// ProvideValue relies on this conversion, binding to Value with the extension itself as
        /// source.
        /// </summary>
        public static implicit operator Binding(ColorExtension colorReference) => new Binding(nameof(Value), source: colorReference);
        public static implicit operator Color(ColorExtension colorReference) => colorReference.Value;

        public BindingBase ProvideValue(IServiceProvider serviceProvider) => this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
