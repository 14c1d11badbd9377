/*
 * Adds an attached "TooltipText" property that can be set on any bindable object. When it changes
 * on a VisualElement, the element gets exactly one TooltipEffect, created on first use and reused
 * afterwards, and the new text is pushed into it. Each assignment to the effect raises
 * PropertyChanged, so a platform effect can update the shown tooltip while it is attached.
 */
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Gallelio.InspectR.Effects
{
    public static class Tooltip
    {
        public static readonly BindableProperty TooltipTextProperty = BindableProperty.CreateAttached(
            "TooltipText",
            typeof(string),
            typeof(Tooltip),
            null,
            propertyChanged: TooltipTextPropertyChanged
        );

        public static string GetTooltipText(BindableObject target) => (string)target.GetValue(TooltipTextProperty);

        public static void SetTooltipText(BindableObject target, string value) => target.SetValue(TooltipTextProperty, value);

        private static void TooltipTextPropertyChanged(BindableObject target, object oldValue, object newValue)
        {
            if (!(target is VisualElement element))
                return;

            // A null value fails this check, so clearing the property leaves the effect showing
            // its previous text.
            if (!(newValue is string text))
                return;

            // SingleOrDefault throws if two TooltipEffects are already attached; reusing the
            // existing one keeps it at one.
            var effect = element.Effects.OfType<TooltipEffect>().SingleOrDefault();

            if (effect == null)
            {
                effect = new TooltipEffect();

                element.Effects.Add(effect);
            }

            effect.Text = text;
        }
    }

    public class TooltipEffect : RoutingEffect, INotifyPropertyChanged
    {
        public const string EffectId = "TooltipEffect";

        private string text;

        public TooltipEffect() : base($"Gallelio.{EffectId}")
        {
        }

        /// <summary>
        /// The change is raised under the attached property's name, which the platform effects
        /// listen for.
        /// </summary>
        public string Text
        {
            get => text;
            set
            {
                text = value;
                // The event is raised on every assignment, even when the text is unchanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Tooltip.TooltipTextProperty.PropertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
