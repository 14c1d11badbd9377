/*
 * Provides a pinch-zoom and pan view around an inner Image that keeps zoom near MinZoom–MaxZoom
 * and slides the image back when blank space would show at an edge. Both gesture handlers run
 * their work through AsyncHelper.SafeAsyncVoid, change Image.Scale and Image.Translation, then
 * call ApplyTranslationLimits. That method measures the four gaps between the scaled image and
 * this view and animates back only once a gesture has completed or been canceled. Fields record
 * translation and finger offsets on the Started update for the later Running updates to build on.
 * PinchStarted, PinchEnded and PanMoved let listeners follow the gestures, and Debug shows the
 * four gaps in labels.
 */
using Humanizer;
using Gallelio.InspectR.Utility;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageView : ContentView
    {
        /// <summary>
        /// Sets how fast the overshoot resistance grows: each further 5% past a limit halves the
        /// share of the finger's scale change that is applied, so at exactly the limit the share is
        /// 2, at 5% past it is 1 and at 10% past it is 0.5.
        /// </summary>
        const double ZoomSpringFactor = 0.05;

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(
                nameof(ImageSource),
                typeof(ImageSource),
                typeof(ImageView),
                null,
                BindingMode.OneWay,
                null);

        /// <summary>
        /// The validator compares against the current MaxZoom, so raising both limits above 3.0
        /// needs MaxZoom set first. Xamarin.Forms throws ArgumentException when a validator rejects
        /// a value.
        /// </summary>
        public static readonly BindableProperty MinZoomProperty =
            BindableProperty.Create(
                nameof(MinZoom),
                typeof(double),
                typeof(ImageView),
                1.0,
                BindingMode.OneWay,
                ValidateMinZoom,
                null);

        private static bool ValidateMinZoom(BindableObject bindable, object value)
        {
            return (double)value < (double)bindable.GetValue(MaxZoomProperty);
        }

        public static readonly BindableProperty MaxZoomProperty =
            BindableProperty.Create(
                nameof(MaxZoom),
                typeof(double),
                typeof(ImageView),
                3.0,
                BindingMode.OneWay,
                ValidateMaxZoom,
                null);
        /// <summary>
        /// Requires MaxZoom to stay strictly above the current MinZoom.
        /// </summary>
        private static bool ValidateMaxZoom(BindableObject bindable, object value)
        {
            return (double)value > (double)bindable.GetValue(MinZoomProperty);
        }

        public static readonly BindableProperty DebugProperty =
            BindableProperty.Create(
                nameof(Debug),
                typeof(bool),
                typeof(ImageView),
                null,
                BindingMode.OneWay,
                null);

        public event EventHandler? PinchStarted;
        public event EventHandler? PinchEnded;
        public event EventHandler<PanUpdatedEventArgs>? PanMoved;

        /// <summary>
        /// Fraction of the scaled image's width and height under the fingers when the pinch
        /// started; Running updates keep that same point under the fingers.
        /// </summary>
        double pinchStartOffsetX;
        double pinchStartOffsetY;

        /// <summary>
        /// Translation at pan start; e.TotalX and e.TotalY are cumulative, so they are added to
        /// these rather than to the current translation.
        /// </summary>
        double panStartX;
        double panStartY;

        /// <summary>
        /// Last translation recorded while the scale was at or below MaxZoom; used as the target
        /// when a pinch ends above MaxZoom.
        /// </summary>
        double snapBackX;
        double snapBackY;

        public ImageView()
        {
            InitializeComponent();
        }

        private void OnPinchGestureUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                // ScaleOrigin is relative to this view (0 to 1), so multiplying by Width and
                // Height gives the finger centre in view coordinates.
                var fingerCenterX = e.ScaleOrigin.X * Width;
                var fingerCenterY = e.ScaleOrigin.Y * Height;

                var imageX = Image.X + Image.TranslationX;
                var imageY = Image.Y + Image.TranslationY;

                var scaledWidth = Image.Width * Image.Scale;
                var scaledHeight = Image.Height * Image.Scale;

                // Example: fingers at x 200, image left edge at 100 and scaled width 400 gives
                // (200 - 100) / 400 = 0.25.
                var pinchCenterOffsetX = (fingerCenterX - imageX) / scaledWidth;
                var pinchCenterOffsetY = (fingerCenterY - imageY) / scaledHeight;

                if (e.Status == GestureStatus.Started)
                {
                    pinchStartOffsetX = pinchCenterOffsetX;
                    pinchStartOffsetY = pinchCenterOffsetY;

                    PinchStarted?.Invoke(this, EventArgs.Empty);
                }

                if (e.Status == GestureStatus.Running | e.Status == GestureStatus.Started)
                {
                    var oldScale = Image.Scale;

                    Image.Scale *= e.Scale;

                    // Spring simulation for zoom limiting

                    // If we're past MinZoom, we reduce the amount of relative movement by a 
                    // fraction of the amount we are beyond.
                    // Speed varies based on SpringFactor, so we subtract that proportion from
                    // the total fraction of this action
                    if (Image.Scale < MinZoom)
                    {
                        // Example with MinZoom 1, old scale 0.95 and e.Scale 0.9: the product
                        // 0.855 gives proportionOfMin 2.9, resistance about 0.27 and
                        // amountIntoNegative about 0.027. The scale becomes about 0.95 × 0.973 =
                        // 0.924 instead of 0.855.
                        var proportionOfMin = (1 - Image.Scale / MinZoom) / ZoomSpringFactor;
                        var diminishingResistance = Math.Pow(2, 1 - proportionOfMin);
                        var amountIntoNegative = (1 - e.Scale) * diminishingResistance;

                        Image.Scale = oldScale * (1 - amountIntoNegative);
                    }

                    // Same thing if we're beyond our maximum zoom factor.
                    else if (Image.Scale > MaxZoom)
                    {
                        // Mirror of the MinZoom case, measured as a fraction beyond MaxZoom.
                        var proportionOfMax = ((Image.Scale / MaxZoom) - 1) / ZoomSpringFactor;
                        var diminishingResistance = Math.Pow(2, 1 - proportionOfMax);
                        var amountIntoPositive = (e.Scale - 1) * diminishingResistance;

                        Image.Scale = oldScale * (1 + amountIntoPositive);
                    }

                    scaledWidth = Image.Width * Image.Scale;
                    scaledHeight = Image.Height * Image.Scale;

                    // Places the image so the fraction recorded at pinch start lands under the
                    // current finger centre at the new scale.
                    var newImageX = fingerCenterX - pinchStartOffsetX * scaledWidth;
                    var newImageY = fingerCenterY - pinchStartOffsetY * scaledHeight;

                    var imageOffsetX = imageX - newImageX;
                    var imageOffsetY = imageY - newImageY;

                    // A top-left anchor makes scaling grow from the image's top-left corner, which
                    // the translation math above assumes.
                    Image.AnchorX = 0;
                    Image.AnchorY = 0;

                    Image.TranslationX -= imageOffsetX;
                    Image.TranslationY -= imageOffsetY;

                    // Overshoot positions above MaxZoom are not stored, so the snap-back target
                    // stays at the last in-range position.
                    if (Image.Scale <= MaxZoom)
                    {
                        snapBackX = Image.TranslationX;
                        snapBackY = Image.TranslationY;
                    }

                    // Within this block the status is Started or Running, so this call passes
                    // false, which skips the spring-back animation.
                    await ApplyTranslationLimits(e.Status == GestureStatus.Completed | e.Status == GestureStatus.Canceled);
                }

                if (e.Status == GestureStatus.Completed || e.Status == GestureStatus.Canceled)
                {
                    PinchEnded?.Invoke(this, EventArgs.Empty);

                    // spring back after pinch to no-lower-than-min
                    if (Image.Scale < MinZoom)
                    {
                        // Below MinZoom the image returns to MinZoom and zero translation over 100
                        // ms.
                        await Task.WhenAll(Image.ScaleTo(MinZoom, 100, Easing.CubicOut),
                                            Image.TranslateTo(0, 0, 100, Easing.CubicOut));
                    }

                    // spring back after pinch to no-higher-than-max
                    if (Image.Scale > MaxZoom)
                    {
                        await Task.WhenAll(Image.ScaleTo(MaxZoom, 100, Easing.CubicOut),
                                Image.TranslateTo(snapBackX, snapBackY, 100, Easing.CubicOut));
                    }

                    // Runs after either zoom animation finishes, so the edge clamp is measured at
                    // the settled scale and translation.
                    await ApplyTranslationLimits(true);
                }
            }, false);
        }

        private void OnPanGestureUpdated(object sender, PanUpdatedEventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
            {
                if (e.StatusType == GestureStatus.Started)
                {
                    panStartX = Image.TranslationX;
                    panStartY = Image.TranslationY;
                }

                if (e.StatusType == GestureStatus.Running)
                {
                    Image.TranslationX = panStartX + e.TotalX;
                    Image.TranslationY = panStartY + e.TotalY;
                }

                // Changes of 0.01 or less count as no movement, so PanMoved is not raised for
                // them.
                var deltaX = Math.Abs(panStartX - Image.TranslationX);
                var deltaY = Math.Abs(panStartY - Image.TranslationY);

                if (deltaX > 0.01 || deltaY > 0.01)
                {
                    PanMoved?.Invoke(this, e);
                }

                // While the pan is running the image may pass the edges freely; the clamp only
                // animates once the pan completes or is canceled.
                await ApplyTranslationLimits(e.StatusType == GestureStatus.Completed || e.StatusType == GestureStatus.Canceled);
            }, false);
        }

        /// <summary>
        /// Each gap is the blank space between an image edge and the matching view edge, and a
        /// positive gap means the image falls short. Example: Width 400, scaled width 800 and
        /// TranslationX -500 give right = 400 - 300 = 100, so clampedX becomes -400.
        /// </summary>
        private async Task ApplyTranslationLimits(bool shouldSpringBack)
        {
            var scaledWidth = Image.Width * Image.Scale;
            var scaledHeight = Image.Height * Image.Scale;

            var left = Image.TranslationX;
            var right = Width - (scaledWidth + Image.TranslationX);
            var top = Image.TranslationY;
            var bottom = Height - (scaledHeight + Image.TranslationY);

            var needsSpringBack = false;
            var clampedX = Image.TranslationX;
            var clampedY = Image.TranslationY;

            if (Debug)
            {
                Label_LM.Text = left.ToString("F0");
                Label_RM.Text = right.ToString("F0");
                Label_TM.Text = top.ToString("F0");
                Label_BM.Text = bottom.ToString("F0");
            }

            // Shift left if blank space on right
            if (right > 0)
            {
                clampedX += right;
                needsSpringBack = true;
            }

            // Shift right if blank space on left
            if (left > 0)
            {
                clampedX -= left;
                needsSpringBack = true;
            }

            // Shift up if blank space on bottom
            if (bottom > 0)
            {
                clampedY += bottom;
                needsSpringBack = true;
            }

            // Shift down if blank space on top
            if (top > 0)
            {
                clampedY -= top;
                needsSpringBack = true;
            }

            // The gaps and clamped values are computed on every call, but the image is only moved
            // when springing back is requested.
            if (needsSpringBack && shouldSpringBack)
            {
                await Image.TranslateTo(clampedX, clampedY, 100, Easing.CubicOut);
            }
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public double MinZoom
        {
            get => (double)GetValue(MinZoomProperty);
            set => SetValue(MinZoomProperty, value);
        }

        public double MaxZoom
        {
            get => (double)GetValue(MaxZoomProperty);
            set => SetValue(MaxZoomProperty, value);
        }

        public bool Debug
        {
            get => (bool)GetValue(DebugProperty);
            set => SetValue(DebugProperty, value);
        }
    }
}
