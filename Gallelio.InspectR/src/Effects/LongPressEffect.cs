/*
 * Carries a command, its parameter and an event that a platform long-press effect triggers through
 * SendLongPressed.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Gallelio.InspectR.Effects
{
    public class LongPressEffect : RoutingEffect
    {
        public LongPressEffect() : base("Gallelio.LongPressEffect")
        {
        }

        public ICommand LongPressCommand { get; set; }

        public object LongPressCommandParameter { get; set; }

        public event EventHandler<EventArgs> LongPressed;

        /// <summary>
        /// Returns false without acting only when a command exists and refuses; with no command,
        /// the event still fires, sent from the attached Element.
        /// </summary>
        internal bool SendLongPressed()
        {
            if (LongPressCommand?.CanExecute(LongPressCommandParameter) == false)
                return false;

            LongPressCommand?.Execute(LongPressCommandParameter);
            LongPressed?.Invoke(Element, EventArgs.Empty);

            return true;
        }
    }
}
