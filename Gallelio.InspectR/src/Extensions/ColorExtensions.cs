/*
 * Adds a fluent WithAlpha to Color that forwards to ColorUtilities.FromColorWithAlpha.
 */
using System;
using Xamarin.Forms;
using static Gallelio.InspectR.Utility.ColorUtilities;

namespace Gallelio.InspectR.Extensions
{
    public static class ColorExtensions
    {
        public static Color WithAlpha(this Color color, Double alpha) => FromColorWithAlpha(color, alpha);
    }
}
