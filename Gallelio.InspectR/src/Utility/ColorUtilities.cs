using Xamarin.Forms;

namespace Gallelio.InspectR.Utility
{
    public static class ColorUtilities
    {
        /// <summary>
        /// Replaces the colour's own alpha with the given one (0 to 1).
        /// </summary>
        public static Color FromColorWithAlpha(Color color, double alpha) =>
            new Color(color.R, color.G, color.B, alpha);

        /// <summary>
        /// Blends each channel linearly; t = 0 gives from, t = 1 gives to.
        /// </summary>
        public static Color Blend(Color from, Color to, double t) =>
            new Color(
                from.R + (to.R - from.R) * t,
                from.G + (to.G - from.G) * t,
                from.B + (to.B - from.B) * t,
                from.A + (to.A - from.A) * t);
    }
}
