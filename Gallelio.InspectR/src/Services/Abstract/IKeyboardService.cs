/*
 * Reports on-screen keyboard state through shown and hidden events, property-change notifications
 * and read-only properties, and lets callers dismiss the keyboard.
 */
using System.ComponentModel;

namespace Gallelio.InspectR.Services.Abstract
{
    public interface IKeyboardService : INotifyPropertyChanged
    {
        event System.Action KeyboardShown;
        event System.Action KeyboardHidden;

        bool IsKeyboardOpen { get; }
        int KeyboardHeight { get; }

        void DismissKeyboard();
    }
}
