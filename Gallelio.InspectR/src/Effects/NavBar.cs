/*
 * Keeps a page's navigation bar colour effect in step with an attached Color property. Setting a
 * non-default colour adds one NavigationBarColorEffect to the page, or reuses the existing one,
 * and copies the colour into it. Setting Color.Default removes the effect. The effect then raises
 * PropertyChanged so that its listeners can apply the new colour.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Gallelio.InspectR.Effects
{
    /// <summary>
    /// Attached property that adds a NavigationBarColorEffect to a page and removes it again when
    /// the colour is set back to Color.Default.
    /// </summary>
    public static class NavBar
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.CreateAttached(
            "Color",
            typeof(Color),
            typeof(NavBar),
            Color.Default,
            propertyChanged: ColorPropertyChanged
        );

        public static Color GetColor(BindableObject target) => (Color)target.GetValue(ColorProperty);

        public static void SetColor(BindableObject target, Color value) => target.SetValue(ColorProperty, value);

        private static void ColorPropertyChanged(BindableObject target, object oldValue, object newValue)
        {
            if (!(newValue is Color newColor))
                return;

            // Unlike the other attached effects, a non-Page target throws instead of being
            // ignored.
            if (!(target is Page page))
                throw new InvalidOperationException($"{nameof(NavigationBarColorEffect)} can only be applied to a {nameof(Page)}");

            // SingleOrDefault throws if the page already holds two such effects; this handler only
            // adds one when none is found.
            var effect = page.Effects.OfType<NavigationBarColorEffect>().SingleOrDefault();

            if (newColor.IsDefault)
            {
                if (effect != null)
                    page.Effects.Remove(effect);
            }
            else
            {
                if (effect == null)
                {
                    effect = new NavigationBarColorEffect();

                    page.Effects.Add(effect);
                }

                // An existing effect is updated in place and is not re-added, so a later colour
                // reaches it only through its PropertyChanged event.
                effect.Color = newColor;
            }
        }
    }

    public class NavigationBarColorEffect : RoutingEffect, INotifyPropertyChanged
    {
        public const string EffectId = "NavigationBarColorEffect";

        private Color color;

        /// <summary>
        /// The routing name is "Gallelio." followed by EffectId, and the platform effect must be
        /// registered under that same name.
        /// </summary>
        public NavigationBarColorEffect() : base($"Gallelio.{EffectId}")
        {
        }

        public Color Color
        {
            get => color;
            set
            {
                color = value;
                // The change is raised under the attached property's name, as in TooltipEffect.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(NavBar.ColorProperty.PropertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
