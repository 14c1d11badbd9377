/*
 * Platform effect that reports long presses on an Android view back to its shared routing effect.
 * On attach it finds the matching routing effect on the element, makes the native view
 * long-clickable and hooks its Touch event. Each touch is fed to a GestureDetector whose listener
 * calls OnViewLongClicked, which calls SendLongPressed on the routing effect. Detach restores the
 * view's long-clickable flag, unhooks the touch handler and disposes the detector and listener.
 */
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.Graphics;
using AndroidX.Core.OS;
using AndroidX.Core.View;
using Java.Lang;
using Java.Util.Concurrent;
using Xamarin.Forms.Platform.Android;
using GallelioEffects = Gallelio.InspectR.Effects;
using XamarinPlatform = Xamarin.Forms.Platform.Android.Platform;
using AndroidColor = Android.Graphics.Color;
using GallelioUtility = Gallelio.InspectR.Utility;
using XamarinEssentials = Xamarin.Essentials;
using Android.Text;
using Xamarin.Forms;
using Object=Java.Lang.Object;
using View = Android.Views.View;

[assembly: ExportEffect(typeof(Gallelio.InspectR.Droid.Effects.LongPressEffect), "LongPressEffect")]

namespace Gallelio.InspectR.Droid.Effects
{
    public class LongPressEffect : PlatformEffect
    {
        private GallelioEffects.LongPressEffect routingEffect;
        private View attachedView;
        private bool originalLongClickable;
        private LongPressGestureListener gestureListener;
        private GestureDetector longPressGestureDetector;
        

        protected override void OnAttached()
        {
            // Only the first routing effect of this type is used. If none is attached, the effect
            // logs and stays inactive with every field null, so OnDetached only runs its null-safe
            // cleanup.
            var effect = Element.Effects.OfType<GallelioEffects.LongPressEffect>().FirstOrDefault();
            if (effect == null)
            {
                GallelioUtility.Log.Warning($"Warning: RoutingEffect instance not found for {nameof(LongPressEffect)} on {Element.GetType().Name} element");
                return;
            }

            routingEffect = effect;

            // Control is null for layout-type renderers, so the container view receives the
            // touches instead.
            attachedView = Control ?? Container;
            // The previous flag is kept so OnDetached can put it back.
            originalLongClickable = attachedView.LongClickable;
            attachedView.LongClickable = true;
            
            gestureListener = new LongPressGestureListener(OnViewLongClicked);
            longPressGestureDetector = new GestureDetector((Context)XamarinEssentials.Platform.AppContext, gestureListener);
            attachedView.Touch += OnViewTouch;

        }

        protected override void OnDetached()
        {
            if (attachedView is not null)
            {
                attachedView.LongClickable = originalLongClickable;
                attachedView.Touch -= OnViewTouch;
            }

            longPressGestureDetector?.Dispose();
            gestureListener?.Dispose();
            longPressGestureDetector = null;
            gestureListener = null;
            attachedView = null;
            routingEffect = null;
        }

        private void OnViewTouch( object sender, View.TouchEventArgs e )
        {
            longPressGestureDetector?.OnTouchEvent(e.Event);
            // Leaving the event unhandled lets the view and its renderer keep processing the same
            // touch, so taps and scrolls still work while the detector watches for a long press.
            e.Handled = false;
        }

        private void OnViewLongClicked()
        {
            routingEffect?.SendLongPressed();
        }

        private sealed class LongPressGestureListener : Object, GestureDetector.IOnGestureListener
        {
            private readonly Action onLongPress;
            public LongPressGestureListener( Action onLongPress )
            {
                this.onLongPress = onLongPress;
            }
            /// <summary>
            /// Constructor used by the Java bridge when it wraps an existing native handle;
            /// onLongPress is not set by this path.
            /// </summary>
            public LongPressGestureListener( nint handle, JniHandleOwnership transfer ) : base(handle, transfer)
            { }

            /// <summary>
            /// Every callback except OnLongPress returns false and claims no gesture; OnViewTouch
            /// ignores the detector's result anyway.
            /// </summary>
            public bool OnDown( MotionEvent e )
            {
                return false;
            }

            public bool OnFling( MotionEvent e1, MotionEvent e2, float velocityX, float velocityY )
            {
                return false;
            }

            public void OnLongPress( MotionEvent e )
            {
                onLongPress();
            }

            public bool OnScroll( MotionEvent e1, MotionEvent e2, float distanceX, float distanceY )
            {
                return false;
            }

            public void OnShowPress( MotionEvent e )
            { }

            public bool OnSingleTapUp( MotionEvent e )
            {
                return false;
            }
        }
    }

}
