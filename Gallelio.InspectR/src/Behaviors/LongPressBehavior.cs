/*
 * Attaches one LongPressEffect to a visual element and relays its long press. Command and
 * CommandParameter are bindable, and every change to either is copied onto the effect. So that
 * those bindings resolve against the element's data, the behavior copies the element's
 * BindingContext on attach and follows its changes. On detach it undoes each step.
 */
using System;
using System.Windows.Input;
using Gallelio.InspectR.Effects;
using Xamarin.Forms;

namespace Gallelio.InspectR.Behaviors
{
    /// <summary>
    /// Adds a LongPressEffect to the element and passes its long press on as the LongPressed event
    /// and the Command. The behavior follows the element's BindingContext, so CommandParameter can
    /// bind to it.
    /// </summary>
    public class LongPressBehavior : Behavior<VisualElement>
    {
        /// <summary>
        /// Any change, including null, is pushed to the effect at once through UpdateEffect.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command),
            typeof(ICommand),
            typeof(LongPressBehavior),
            propertyChanged: (bindable, oldValue, newValue) => ((LongPressBehavior)bindable).UpdateEffect());

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter),
            typeof(object),
            typeof(LongPressBehavior),
            propertyChanged: (bindable, oldValue, newValue) => ((LongPressBehavior)bindable).UpdateEffect());

        /// <summary>
        /// Created once per behavior, so attaching and detaching reuse the same effect and its
        /// subscription.
        /// </summary>
        private readonly LongPressEffect effect = new LongPressEffect();

        public LongPressBehavior()
        {
            // Subscribed here rather than on attach, so LongPressed keeps working across repeated
            // attach and detach.
            effect.LongPressed += OnEffectLongPressed;
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public event EventHandler<EventArgs> LongPressed;

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);

            // Copies the element's BindingContext at attach time; later changes arrive through the
            // handler subscribed next.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnElementBindingContextChanged;
            bindable.Effects.Add(effect);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            bindable.Effects.Remove(effect);
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            // Clearing it releases the element's data and makes bindings on Command and
            // CommandParameter stop resolving.
            BindingContext = null;

            base.OnDetachingFrom(bindable);
        }

        private void OnElementBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = ((BindableObject)sender).BindingContext;
        }

        /// <summary>
        /// Copies both values together, so the effect never holds a command from one update and a
        /// parameter from another.
        /// </summary>
        private void UpdateEffect()
        {
            effect.LongPressCommand = Command;
            effect.LongPressCommandParameter = CommandParameter;
        }

        private void OnEffectLongPressed(object sender, EventArgs e)
        {
            LongPressed?.Invoke(sender, e);
        }
    }
}
