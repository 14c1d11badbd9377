// Stands in for android.view (View, ViewGroup, Window, ViewTreeObserver, MotionEvent, GestureDetector),
// android.view.inputmethod.InputMethodManager (the soft keyboard), android.widget (TextView, EditText, Button,
// layouts, Toast) and Activity's window. A window is 1080 x 2280 px; the keyboard covers 900 px of it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public partial class Activity
    {
        private Window window;

        public Window Window => window ??= new Window(this);

        public View CurrentFocus => Window.CurrentFocus;
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public Context Context { get; }

        public bool Clickable { get; set; }

        public bool LongClickable { get; set; }

        public bool Enabled { get; set; } = true;

        public Drawable Background { get; set; }

        public Drawable Foreground { get; set; }

        public ColorStateList BackgroundTintList { get; set; }

        public float Elevation { get; set; }

        public string TooltipText { get; set; }

        public int Height { get; internal set; }

        public bool IsFocused => Window?.CurrentFocus == this;

        public View RootView => Window?.DecorView ?? this;

        public IBinder WindowToken => Window?.Token;

        public ViewTreeObserver ViewTreeObserver => Window?.ViewTreeObserver;

        internal virtual Window Window => (Context as Android.App.Activity)?.Window;

        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            outRect.Top = 0;
            outRect.Left = 0;
            outRect.Right = Window.Width;
            outRect.Bottom = Window.Height - Window.KeyboardHeight;
        }

        public bool Focusable { get; set; }

        /// <summary>This view or one inside it has the focus.</summary>
        public virtual bool HasFocus => IsFocused;

        /// <summary>A focusable view takes the focus; a group not focusable itself passes it to the first child that takes it.</summary>
        public virtual bool RequestFocus()
        {
            if (!Focusable || Window == null)
                return false;
            Window.CurrentFocus = this;
            RefreshDrawableState();
            return true;
        }

        /// <summary>Clearing the focus of the window's root clears whichever view has it.</summary>
        public void ClearFocus()
        {
            if (Window != null && (IsFocused || this == Window.DecorView))
                Window.CurrentFocus = null;
        }

        public void RefreshDrawableState() => OnCreateDrawableState(0);

        /// <summary>
        /// Only the enabled and focused states are produced in this stub; Android also adds states
        /// such as pressed and selected. RefreshDrawableState here builds the array and drops it,
        /// where Android updates the view's drawables.
        /// </summary>
        protected virtual int[] OnCreateDrawableState(int extraSpace)
        {
            var state = new List<int>();
            if (Enabled)
                state.Add(Android.Resource.Attribute.StateEnabled);
            if (IsFocused)
                state.Add(Android.Resource.Attribute.StateFocused);
            state.AddRange(new int[extraSpace]);
            return state.ToArray();
        }

        /// <summary>Copies the additional states into the free (zero) slots at the end of the base state.</summary>
        protected static int[] MergeDrawableStates(int[] baseState, int[] additionalState)
        {
            int i = baseState.Length - 1;
            while (i >= 0 && baseState[i] == 0)
                i--;
            Array.Copy(additionalState, 0, baseState, i + 1, additionalState.Length);
            return baseState;
        }

        /// <summary>
        /// A disabled clickable view returns false in this stub, unlike Android, where it still
        /// consumes the touch. No click is performed on Up here either.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => Enabled && (Clickable || LongClickable);

        /// <summary>The touch listener first (Touch handlers consume the event unless they say otherwise), then OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // The touch listener runs even when the view is disabled in this stub; Android calls
            // it only for an enabled view.
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        /// <summary>A finger held on the view: Down, then Up when the long-press time has passed.</summary>
        public bool PerformLongClick()
        {
            // In this stub a long click is a Down and a late Up sent through DispatchTouchEvent,
            // unlike Android, which calls the long-click listener directly without any touch
            // events.
            long downTime = System.Environment.TickCount;
            DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, downTime));
            return DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, downTime + GestureDetector.LongPressTimeout + 100));
        }

        internal void SendFocusChange(bool hasFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;

            public bool HasFocus { get; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public void AddView(View child) => children.Add(child);

        public override bool HasFocus => IsFocused || children.Exists(child => child.HasFocus);

        public override bool RequestFocus() => base.RequestFocus() || children.Exists(child => child.RequestFocus());

        public void RemoveView(View view) => children.Remove(view);

        /// <summary>The topmost child under the finger gets the event first; the group handles what no child takes.</summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Every child is offered the event, topmost first, because MotionEvent carries no
            // coordinates here; Android hit-tests and offers it only to children under the touch
            // point.
            for (int i = children.Count - 1; i >= 0; i--)
                if (children[i].DispatchTouchEvent(e))
                    return true;
            return base.DispatchTouchEvent(e);
        }
    }

    /// <summary>An activity's window: its root view, focus, navigation bar and the part the keyboard covers.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Android.App.Activity activity) => DecorView = new DecorViewLayout(activity, this);

        public View DecorView { get; }

        private View currentFocus;

        /// <summary>The focused view; the view losing and the one gaining the focus are told.</summary>
        public View CurrentFocus
        {
            get => currentFocus;
            internal set
            {
                View lost = currentFocus;
                if (lost == value)
                    return;
                currentFocus = value;
                lost?.SendFocusChange(false);
                value?.SendFocusChange(true);
            }
        }

        public int NavigationBarColor { get; private set; } = Color.Black;

        internal int Width => 1080;

        internal int Height => 2280;

        internal int KeyboardHeight { get; set; }

        internal IBinder Token { get; } = new Binder();

        internal ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        internal bool AppearanceLightNavigationBars { get; set; }

        public void SetNavigationBarColor(Color color)
        {
            NavigationBarColor = color;
            DeviceFolder.Show("navigation bar", $"#{color.ToArgb():X8}, {(AppearanceLightNavigationBars ? "dark" : "light")} icons");
        }

        private sealed class DecorViewLayout : Android.Widget.FrameLayout
        {
            private readonly Window window;

            public DecorViewLayout(Context context, Window window) : base(context)
            {
                this.window = window;
                Height = window.Height;
            }

            internal override Window Window => window;
        }
    }

    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> globalLayoutListeners = new List<IOnGlobalLayoutListener>();

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => globalLayoutListeners.Add(listener);

        public void DispatchOnGlobalLayout()
        {
            foreach (IOnGlobalLayoutListener listener in globalLayoutListeners.ToArray())
                listener.OnGlobalLayout();
        }
    }

    [Flags]
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action, long eventTime)
        {
            Action = action;
            EventTime = eventTime;
        }

        public MotionEventActions Action { get; }

        public long EventTime { get; }
    }

    /// <summary>Reads a touch stream: a press held for LongPressTimeout is a long press (reported by the next event),
    /// a shorter one a tap.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        internal const int LongPressTimeout = 500;

        private readonly IOnGestureListener listener;
        private MotionEvent down;
        private bool longPressed;

        public GestureDetector(Context context, IOnGestureListener listener) => this.listener = listener;

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        /// <summary>
        /// OnShowPress, OnScroll and OnFling are never called in this stub, unlike Android's
        /// detector. Move events only trigger the long-press check.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                down = e;
                longPressed = false;
                return listener.OnDown(e);
            }
            if (down == null)
                return false;
            if (!longPressed && e.EventTime - down.EventTime >= LongPressTimeout)
            {
                longPressed = true;
                listener.OnLongPress(down);
            }
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                bool tapped = e.Action == MotionEventActions.Up && !longPressed && listener.OnSingleTapUp(e);
                down = null;
                return tapped || longPressed;
            }
            return false;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    public enum ShowFlags
    {
        Forced = 2,
        Implicit = 1
    }

    /// <summary>The soft keyboard: showing or hiding it changes the window's visible frame and runs the window's
    /// global-layout listeners, as the resize of a real window does.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();

        private Window shownIn;

        private InputMethodManager()
        {
        }

        /// <summary>Whether the keyboard is on the screen (for the host's screen).</summary>
        public static bool IsKeyboardShown => Instance.shownIn != null;

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            Window window = view.Window;
            if (window == null || !view.HasFocus)
                return false;
            if (shownIn != window)
                Resize(window, 900, "shown");
            return true;
        }

        /// <summary>Hides the keyboard only for the window whose token is given (null hides nothing).</summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            // Both flag values are ignored in this stub, unlike Android, where ImplicitOnly leaves
            // a keyboard that was shown explicitly on screen. ShowSoftInput likewise ignores its
            // flags.
            if (shownIn == null || windowToken == null || windowToken != shownIn.Token)
                return false;
            Resize(shownIn, 0, "hidden");
            return true;
        }

        private void Resize(Window window, int keyboardHeight, string state)
        {
            shownIn = keyboardHeight > 0 ? window : null;
            window.KeyboardHeight = keyboardHeight;
            DeviceFolder.Show("keyboard", state);
            window.ViewTreeObserver.DispatchOnGlobalLayout();
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text) => this.text = text;

        /// <summary>
        /// The duration is ignored in this stub; Android shows a Long toast for longer than a Short
        /// one.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => DeviceFolder.Show("toast", text);
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public ColorStateList TextColors { get; private set; }

        public ColorStateList HintTextColors { get; private set; }

        public void SetTextColor(Color color) => TextColors = ColorStateList.ValueOf(color);

        public void SetHintTextColor(Color color) => HintTextColors = ColorStateList.ValueOf(color);
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) => Focusable = true;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) => Clickable = true;
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }
}
