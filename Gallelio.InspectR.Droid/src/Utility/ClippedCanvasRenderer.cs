/*
 * Draws whatever DrawSource subscribers paint, masked to the shape that DrawClipPath subscribers
 * paint. Measure allocates two offscreen ARGB bitmaps of the view size. Draw clears both bitmaps
 * and lets the clip handler fill the mask and the source handler paint the content. It then
 * composites the content onto the mask with SrcIn and copies the result to the target canvas.
 * Measure must run with a positive size before Draw produces anything. Dispose releases the
 * paints, bitmaps and canvases.
 */
using System;
using Android.Graphics;

namespace Gallelio.InspectR.Droid.Utility
{
    public class ClippedCanvasRenderer : IDisposable
    {
        readonly Xfermode sourceXfermode;
        readonly Paint clipPaint;
        readonly Paint sourcePaint;
        readonly Paint destPaint;

        int width;
        int height;
        Bitmap clipBitmap;
        Bitmap sourceBitmap;
        Canvas clipCanvas;
        Canvas sourceCanvas;

        public event Action<Canvas, Paint> DrawClipPath;
        public event Action<Canvas> DrawSource;

        public ClippedCanvasRenderer()
        {
            // SrcIn keeps source pixels only where the mask already has alpha, scaled by that
            // alpha, so anti-aliased mask edges fade the content.
            sourceXfermode = new PorterDuffXfermode(PorterDuff.Mode.SrcIn);

            // Handed to DrawClipPath subscribers. Only its alpha matters for the mask, because
            // SrcIn uses the destination's alpha and discards its color.
            clipPaint = new Paint()
            {
                Color = Color.Black,
                StrokeWidth = 0.1f,
                AntiAlias = true
            };

            sourcePaint = new Paint(PaintFlags.AntiAlias);

            destPaint = new Paint()
            {
                Color = Color.White,
                AntiAlias = true
            };

            clipPaint.SetStyle(Paint.Style.Fill);
            sourcePaint.SetXfermode(sourceXfermode);
        }

        public void Dispose()
        {
            clipPaint?.Dispose();
            sourcePaint?.Dispose();
            destPaint?.Dispose();

            clipBitmap?.Dispose();
            sourceBitmap?.Dispose();
            clipCanvas?.Dispose();
            sourceCanvas?.Dispose();
        }

        void InitializeClipCanvas()
        {
            clipBitmap?.Dispose();
            clipCanvas?.Dispose();

            clipBitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            clipCanvas = new Canvas(clipBitmap);
        }

        void InitializeSourceCanvas()
        {
            sourceBitmap?.Dispose();
            sourceCanvas?.Dispose();

            sourceBitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            sourceCanvas = new Canvas(sourceBitmap);
        }

        public void Measure(int width, int height)
        {
            // Non-positive sizes are ignored and the existing bitmaps are kept, so Measure(0, 100)
            // changes nothing.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            // Bitmaps are reallocated only when the size changes. Calling Measure(200, 100) twice
            // reuses the bitmaps from the first call.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                InitializeClipCanvas();
                InitializeSourceCanvas();
            }
        }

        public void Draw(Canvas targetCanvas)
        {
            // Before the first successful Measure there are no bitmaps, so nothing is drawn.
            if (clipBitmap is null || clipCanvas is null || sourceBitmap is null || sourceCanvas is null)
            {
                return;
            }

            // clear the clipCanvas of old shapes
            clipBitmap.EraseColor(Android.Graphics.Color.Transparent);

            // draw the clip
            DrawClipPath?.Invoke(clipCanvas, clipPaint);

            // clear the source bitmap
            sourceBitmap.EraseColor(Android.Graphics.Color.Transparent);

            // draw the source
            DrawSource?.Invoke(sourceCanvas);

            // draw the source inside the clip
            clipCanvas.DrawBitmap(sourceBitmap, 0, 0, sourcePaint);

            // draw combined image
            targetCanvas.DrawBitmap(clipBitmap, 0, 0, destPaint);
        }
    }
}
