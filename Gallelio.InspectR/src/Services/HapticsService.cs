/*
 * Offers click and long-press haptic effects, both routed through one helper that calls
 * HapticFeedback.Perform and swallows any exception it throws.
 */
using System;
using Xamarin.Essentials;

namespace Gallelio.InspectR.Services
{
    public class HapticsService
    {
        public void PerformClick()
        {
            PerformHaptic(HapticFeedbackType.Click);
        }

        public void PerformLongPress()
        {
            PerformHaptic(HapticFeedbackType.LongPress);
        }

        private void PerformHaptic(HapticFeedbackType type)
        {
            try
            {
                HapticFeedback.Perform(type);
            }
            catch (Exception)
            {
                // Do nothing; not all devices support haptic feedback.
            }
        }
    }
}
