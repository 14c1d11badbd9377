/*
 * Adds an attached "Type" property that can be set on any bindable object. When it changes on a
 * VisualElement, the element gets exactly one AutoFillEffect, created on first use and reused
 * afterwards, and the new value is copied into it. The platform effect resolved by the effect's
 * name reads Type from there.
 */
using System.Linq;
using Xamarin.Forms;

namespace Gallelio.InspectR.Effects
{
    public static class AutoFill
    {
        public static readonly BindableProperty TypeProperty = BindableProperty.CreateAttached(
            "Type",
            typeof(AutofillContentType),
            typeof(AutoFill),
            AutofillContentType.None,
            propertyChanged: TypePropertyChanged
        );

        public static AutofillContentType GetType(BindableObject target) => (AutofillContentType)target.GetValue(TypeProperty);

        public static void SetType(BindableObject target, AutofillContentType value) => target.SetValue(TypeProperty, value);

        private static void TypePropertyChanged(BindableObject target, object oldValue, object newValue)
        {
            // Bindable objects that are not VisualElements have no Effects collection, so the
            // value is stored and nothing else happens.
            if (!(target is VisualElement element))
                return;

            // A value that is not an AutofillContentType leaves any existing effect unchanged.
            if (!(newValue is AutofillContentType type))
                return;

            // SingleOrDefault throws if two AutoFillEffects are already attached; reusing the
            // existing effect keeps it at one.
            var effect = element.Effects.OfType<AutoFillEffect>().SingleOrDefault();

            if (effect == null)
            {
                effect = new AutoFillEffect();

                element.Effects.Add(effect);
            }

            // Resetting to None still leaves the effect attached, now carrying None.
            effect.Type = type;
        }
    }

    public class AutoFillEffect : RoutingEffect
    {
        public const string EffectId = "AutoFillEffect";

        /// <summary>
        /// The resolved effect name is "Gallelio.AutoFillEffect", which must match the name each
        /// platform exports.
        /// </summary>
        public AutoFillEffect() : base($"Gallelio.{EffectId}")
        {
        }

        public AutofillContentType Type { get; set; }
    }
}
