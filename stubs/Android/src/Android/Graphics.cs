// Stands in for android.graphics (Color, Rect, Paint, Bitmap, Canvas, PorterDuff), android.graphics.drawables and
// their shapes: plain value holders, and ARGB pixel arrays that a Canvas composes (source-over, or SrcIn).
using System;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb) => this.argb = argb;

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color Transparent => new Color(0);

        public int ToArgb() => argb;

        public static implicit operator int(Color color) => color.argb;
    }

    public class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    public class RectF : Java.Lang.Object
    {
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1
    }

    public class Xfermode : Java.Lang.Object
    {
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            public static Mode SrcIn { get; } = new Mode();
        }
    }

    public class PorterDuffXfermode : Xfermode
    {
        public PorterDuffXfermode(PorterDuff.Mode mode) => Mode = mode;

        internal PorterDuff.Mode Mode { get; }
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags) => AntiAlias = flags.HasFlag(PaintFlags.AntiAlias);

        public Color Color { get; set; }

        public float StrokeWidth { get; set; }

        public bool AntiAlias { get; set; }

        internal Style PaintStyle { get; private set; } = Style.Fill;

        internal Xfermode Xfermode { get; private set; }

        public void SetStyle(Style style) => PaintStyle = style;

        public Xfermode SetXfermode(Xfermode xfermode) => Xfermode = xfermode;

        public sealed class Style : Java.Lang.Object
        {
            public static Style Fill { get; } = new Style();
        }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
            Pixels = new int[width * height];
        }

        public int Width { get; }

        public int Height { get; }

        internal int[] Pixels { get; }

        /// <summary>
        /// The config is ignored and every bitmap holds one ARGB int per pixel, whereas Android
        /// throws IllegalArgumentException for a width or height of zero or less.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public void EraseColor(int c) => Array.Fill(Pixels, c);


        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new Config();
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly Bitmap bitmap;

        public Canvas(Bitmap bitmap) => this.bitmap = bitmap;

        /// <summary>Source-over by default; with a SrcIn xfermode the source is kept only where the destination has alpha.</summary>
        public void DrawBitmap(Bitmap source, float left, float top, Paint paint)
        {
            bool srcIn = (paint?.Xfermode as PorterDuffXfermode)?.Mode == PorterDuff.Mode.SrcIn;
            for (int y = 0; y < source.Height; y++)
                for (int x = 0; x < source.Width; x++)
                {
                    int dx = x + (int)left, dy = y + (int)top;
                    if (dx < 0 || dy < 0 || dx >= bitmap.Width || dy >= bitmap.Height)
                        continue;
                    int src = source.Pixels[y * source.Width + x], dstIndex = dy * bitmap.Width + dx;
                    uint dstAlpha = (uint)bitmap.Pixels[dstIndex] >> 24, srcAlpha = (uint)src >> 24;
                    // SrcIn scales the source alpha by the destination alpha. In source-over, a
                    // partly transparent source over a covered pixel keeps the source colour and
                    // only combines the alphas, whereas Android also blends the colours; the
                    // paint's antialiasing is ignored.
                    if (srcIn)
                        bitmap.Pixels[dstIndex] = (int)((uint)src & 0xFFFFFF | (srcAlpha * dstAlpha / 255) << 24);
                    else if (srcAlpha == 255 || dstAlpha == 0)
                        bitmap.Pixels[dstIndex] = src;
                    else if (srcAlpha > 0)
                        bitmap.Pixels[dstIndex] = (int)((uint)src & 0xFFFFFF | (srcAlpha + dstAlpha * (255 - srcAlpha) / 255) << 24);
                }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) => Color = color;

        public Color Color { get; }
    }

    public enum ShapeType
    {
        Rectangle = 0,
        Oval = 1
    }

    public class GradientDrawable : Drawable
    {
        public ShapeType Shape { get; private set; }

        public ColorStateList Color { get; private set; }

        public float[] CornerRadii { get; private set; }

        public void SetShape(ShapeType shape) => Shape = shape;

        public void SetColor(ColorStateList colorStateList) => Color = colorStateList;

        public void SetCornerRadii(float[] radii) => CornerRadii = radii;
    }

    public class RippleDrawable : Drawable
    {
        public RippleDrawable(ColorStateList color, Drawable content, Drawable mask)
        {
            Color = color;
            Content = content;
            Mask = mask;
        }

        public ColorStateList Color { get; private set; }

        public Drawable Content { get; }

        public Drawable Mask { get; }

        public void SetColor(ColorStateList color) => Color = color;
    }

    public class StateListDrawable : Drawable
    {
        public System.Collections.Generic.List<(int[] StateSet, Drawable Drawable)> States { get; } = new System.Collections.Generic.List<(int[], Drawable)>();

        public void AddState(int[] stateSet, Drawable drawable) => States.Add((stateSet, drawable));
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable(Shapes.Shape s) => Shape = s;

        public Shapes.Shape Shape { get; }

        public Paint Paint { get; } = new Paint();
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
    }

    public class RoundRectShape : Shape
    {
        /// <summary>
        /// The inset and inner radii are ignored in this stub, whereas Android cuts an inner
        /// rounded hole when they are given.
        /// </summary>
        public RoundRectShape(float[] outerRadii, RectF inset, float[] innerRadii) => OuterRadii = outerRadii;

        public float[] OuterRadii { get; }
    }
}
