/*
 * Adds a touch ripple to Frame by setting the native frame's foreground to a ripple drawable
 * clipped to a rounded-rectangle shape matching the frame's corner radius. Touch events set and
 * clear a pressed flag that OnCreateDrawableState adds to the view state, which starts and ends
 * the ripple. Changing the corner radius rebuilds the shape and the whole ripple; changing the
 * ripple color only recolors the existing ripple.
 */
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Views;
using AndroidX.CardView.Widget;
using Gallelio.InspectR.Utility.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.FastRenderers;

[assembly: ExportRenderer(typeof(RippleFrame), typeof(Gallelio.InspectR.Droid.UI.Renderers.RippleFrameRenderer))]

namespace Gallelio.InspectR.Droid.UI.Renderers {
    /// <inheritdoc />
    public class RippleFrameRenderer : Xamarin.Forms.Platform.Android.FastRenderers.FrameRenderer {
        private bool isPressed;
        private Shape maskShape;
        private ShapeDrawable fgMaskDrawable, fgColorDrawable;
        private RippleDrawable fgRippleDrawable;
        /// <summary>
        /// -1 means not yet captured; UpdateCornerRadius stores Radius here on its first run, for
        /// use when CornerRadius is negative.
        /// </summary>
        private float defaultCornerRadius = -1.0f;

        /// <inheritdoc />
        public RippleFrameRenderer(Context context) : base(context) {
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing) {
            // UpdateRipple disposes the drawables it replaces; the last shape, ripple and its two
            // layer drawables are released here.
            base.Dispose(disposing);

            if (disposing) {
                maskShape?.Dispose();
                maskShape = null;

                fgMaskDrawable?.Dispose();
                fgMaskDrawable = null;

                fgColorDrawable?.Dispose();
                fgColorDrawable = null;

                fgRippleDrawable?.Dispose();
                fgRippleDrawable = null;
            }
        }

        /// <inheritdoc cref="RippleFrameRenderer" path="[@name='Element']"/>
        // ReSharper disable once MemberHidesStaticFromOuterClass
        public new RippleFrame Element => (RippleFrame) base.Element;
        
        /// <inheritdoc />
        protected override int[] OnCreateDrawableState(int extraSpace) {
            // One extra slot is requested because MergeDrawableStates writes the pressed state
            // into free space at the end of the base array.
            var drawableState = base.OnCreateDrawableState(extraSpace + 1);
            if (isPressed)
                drawableState = MergeDrawableStates(drawableState, new[] { global::Android.Resource.Attribute.StatePressed });

            return drawableState;
        }

        /// <inheritdoc />
        public override bool OnTouchEvent(MotionEvent e) {
            // Action is compared whole: Down sets the pressed state, Up or Cancel clears it.
            if (e.Action == MotionEventActions.Down) {
                isPressed = true;
                // RefreshDrawableState calls OnCreateDrawableState again, so the pressed state
                // reaches the state list and its ripple.
                RefreshDrawableState();
            }
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel) {
                isPressed = false;
                RefreshDrawableState();
            }

            // Returning the base result leaves click handling to the base renderer.
            return base.OnTouchEvent(e);
        }

        /// <inheritdoc />
        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e) {
            base.OnElementChanged(e);

            if (e.NewElement != null) {
                LongClickable = true;

                // UpdateRipple runs twice on attach: here, then again from UpdateCornerRadius
                // after the fallback radius is captured and the shape rebuilt, so the final ripple
                // uses that shape.
                UpdateRipple();
                UpdateCornerRadius();
            }
        }

        /// <inheritdoc />
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == RippleFrame.RippleColorProperty.PropertyName)
                UpdateRippleColor();
            if (e.PropertyName == Frame.CornerRadiusProperty.PropertyName)
                UpdateCornerRadius();

            base.OnElementPropertyChanged(sender, e);
        }

        #region Ripple

        /// <summary>
        /// Updates the ripple displayed by this frame
        /// </summary>
        protected void UpdateRipple() {
            var frame = Element;

            Drawable CreateMask() {
                fgMaskDrawable?.Dispose();
                fgMaskDrawable = new ShapeDrawable(maskShape);
                // The opaque white mask lets the ripple cover the whole rounded shape and nothing
                // outside it.
                fgMaskDrawable.Paint.Color = global::Android.Graphics.Color.White;

                return fgMaskDrawable;
            }

            Drawable CreateColor() {
                fgColorDrawable?.Dispose();
                fgColorDrawable = new ShapeDrawable(maskShape);

                // The content layer is transparent, so at rest the foreground draws nothing over
                // the frame's children.
                fgColorDrawable.Paint.Color = global::Android.Graphics.Color.Transparent;

                return fgColorDrawable;
            }

            RippleDrawable CreateRipple() {
                fgRippleDrawable?.Dispose();
                fgRippleDrawable = new RippleDrawable(ColorStateList.ValueOf(frame.RippleColor.ToAndroid()), CreateColor(), CreateMask());

                return fgRippleDrawable;
            }

            // Keeps an existing shape; only UpdateCornerRadius replaces it.
            maskShape ??= CreateMaskShape();

            // Only the enabled state has an item, so a disabled frame shows no ripple.
            var stateListDrawable = new StateListDrawable();
            stateListDrawable.AddState(new[] {global::Android.Resource.Attribute.StateEnabled}, CreateRipple());

            Foreground = stateListDrawable;
        }

        private void UpdateRippleColor() {
            var frame = Element;
            // Does nothing before the first UpdateRipple, when no ripple exists yet.
            fgRippleDrawable?.SetColor(ColorStateList.ValueOf(frame.RippleColor.ToAndroid()));
        }

        #endregion

        #region Shape

        private void UpdateCornerRadius() {
            if (defaultCornerRadius == -1.0f)
                defaultCornerRadius = Radius;

            // The old shape is disposed first; UpdateRipple then rebuilds the mask and color
            // drawables, which are created from the shape.
            maskShape?.Dispose();
            maskShape = CreateMaskShape();

            UpdateRipple();
        }

        private Shape CreateMaskShape() {
            var frame = Element;

            var cornerRadiusValue = frame.CornerRadius >= 0 ? frame.CornerRadius : defaultCornerRadius;

            var cornerRadius = Context.ToPixels(cornerRadiusValue);
            // Eight equal radii round all four corners, and no inset keeps it solid. Example:
            // CornerRadius 8 at density 3 gives 24 pixels per corner.
            return new RoundRectShape(new[] { cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius }, null, null);
        }

        #endregion
    }
}
