using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Gallelio.InspectR.Utility
{
    public class ColorReference : BindableObject
    {
        public static readonly BindableProperty BaseColorProperty = BindableProperty.Create(
            nameof(BaseColor),
            typeof(Color),
            typeof(ColorReference),
            defaultValue: Color.Black,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty AlphaProperty = BindableProperty.Create(
           nameof(Alpha),
           typeof(float),
           typeof(ColorReference),
           defaultValue: 1f,
           defaultBindingMode: BindingMode.OneWay);

        public Color BaseColor
        {
            get => (Color)GetValue(BaseColorProperty);
            set => SetValue(BaseColorProperty, value);
        }

        public float Alpha
        {
            get => (float)GetValue(AlphaProperty);
            set => SetValue(AlphaProperty, value);
        }

        public Color Value
        { 
            get
            {
                // Alpha is applied only when it has been set explicitly. The default of 1 leaves
                // BaseColor's own transparency unchanged.
                if (!IsSet(AlphaProperty))
                    return BaseColor;

                return ColorUtilities.FromColorWithAlpha(BaseColor, Alpha);
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Value is computed, so its change is raised here to let bindings on Value refresh.
            if (propertyName is nameof(BaseColor) or nameof(Alpha))
            {
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Binding converts to a live binding on Value. Color converts to a snapshot that does not
        /// follow later changes.
        /// </summary>
        public static implicit operator Binding(ColorReference colorReference) => new Binding(nameof(Value), source: colorReference);
        public static implicit operator Color(ColorReference colorReference) => colorReference.Value;
    }
}
