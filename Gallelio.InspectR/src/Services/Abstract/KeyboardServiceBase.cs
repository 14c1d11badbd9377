/*
 * Abstract base for keyboard services. It holds the keyboard's open state and height as
 * change-notifying properties through ViewModelBase.SetProperty, and offers shown and hidden
 * events. Subclasses set these properties, raise the events and implement DismissKeyboard.
 */
using System;
using Gallelio.InspectR.ViewModels;

namespace Gallelio.InspectR.Services.Abstract
{
    public abstract class KeyboardServiceBase : ViewModelBase, IKeyboardService
    {
        private bool isKeyboardOpen;
        public bool IsKeyboardOpen
        {
            get => isKeyboardOpen;
            // The setter is protected, so only subclasses can change the state that outside
            // callers observe.
            protected set => SetProperty(ref isKeyboardOpen, value);
        }

        private int keyboardHeight;
        public int KeyboardHeight
        {
            get => keyboardHeight;
            protected set => SetProperty(ref keyboardHeight, value);
        }

        public event Action KeyboardShown;
        public event Action KeyboardHidden;

        protected void RaiseKeyboardShown()
        {
            // With no subscribers the null-conditional call does nothing, so raising the event is
            // harmless at any time.
            KeyboardShown?.Invoke();
        }

        protected void RaiseKeyboardHidden()
        {
            KeyboardHidden?.Invoke();
        }

        public abstract void DismissKeyboard();
    }
}
