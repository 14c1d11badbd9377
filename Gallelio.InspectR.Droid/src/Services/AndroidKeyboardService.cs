/*
 * Tracks whether the soft keyboard is open by watching global layout passes of the activity window
 * and comparing the visible frame with the root view height. A private listener forwards each
 * layout pass to OnGlobalLayout, which updates IsKeyboardOpen and KeyboardHeight and raises the
 * shown or hidden event only when the state flips. DismissKeyboard hides the keyboard for the
 * focused view's window and clears focus.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Gallelio.InspectR.Services.Abstract;
using System;

namespace Gallelio.InspectR.Droid.Services {
    class AndroidKeyboardService : KeyboardServiceBase {
        private readonly Activity activity;
        private readonly KeyboardServiceLayoutListener layoutListener;
        /// <summary>
        /// Not readonly: the InputManager property replaces it when the injected manager is null or
        /// its Java handle is gone.
        /// </summary>
        private InputMethodManager inputManager;

        public AndroidKeyboardService(Activity activity, InputMethodManager inputManager) {
            this.activity       = activity;
            layoutListener      = new KeyboardServiceLayoutListener(OnGlobalLayout);
            this.inputManager   = inputManager;

            // Registered in the constructor, so tracking starts as soon as the service is
            // resolved.
            activity.Window
                .DecorView
                .ViewTreeObserver
                .AddOnGlobalLayoutListener(layoutListener);
        }

        private InputMethodManager InputManager {
            get {
                if (inputManager == null || inputManager.Handle == IntPtr.Zero) {
                    inputManager = (InputMethodManager) activity.GetSystemService(Android.Content.Context.InputMethodService);
                }

                return inputManager;
            }
        }

        public void OnGlobalLayout() {
            using Rect visibleFrame = new Rect();
            using View contentView = activity.Window.DecorView;

            contentView.GetWindowVisibleDisplayFrame(visibleFrame);
            var height       = contentView.RootView.Height;
            var  visibleHeight  = visibleFrame.Bottom - visibleFrame.Top;
            var  keyboardSize = height - visibleHeight;
            var  wasKeyboardShown = IsKeyboardOpen;
            // Open means the hidden strip exceeds 15% of the root height. Example: root 2000 px
            // and visible frame 1200 px give 800 > 300, so open.
            IsKeyboardOpen =  keyboardSize > (height * 0.15);

            // KeyboardHeight keeps its last open value after the keyboard closes.
            if (IsKeyboardOpen)
                KeyboardHeight = keyboardSize;

            if (IsKeyboardOpen != wasKeyboardShown) {
                if (IsKeyboardOpen)
                    RaiseKeyboardShown();
                else
                    RaiseKeyboardHidden();
            }
        }

        public override void DismissKeyboard()
        {
            IBinder windowToken = activity.CurrentFocus?.WindowToken;
            InputManager.HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);

            activity.Window?.DecorView?.ClearFocus();
        }

        private sealed class KeyboardServiceLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener {
            private readonly Action globalLayoutCallback;

            public KeyboardServiceLayoutListener(Action globalLayoutCallback) {
                this.globalLayoutCallback = globalLayoutCallback;
            }

            public void OnGlobalLayout() {
                globalLayoutCallback?.Invoke();
            }
        }
    }
}
