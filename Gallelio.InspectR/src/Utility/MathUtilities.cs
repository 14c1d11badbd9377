/*
 * Linearly maps a value from one range to another and clamps to the target range by default; e.g.
 * MapRange(5, 0, 10, 100, 200) is halfway, giving 150, and 15 clamps to 200.
 */
using System;

namespace Gallelio.InspectR.Utility
{
    public static class MathUtilities
    {
        public static double MapRange(double source, double sourceMin = 0, double sourceMax = 1, double destMin = 0, double destMax = 1, bool clamp = true)
        {
            var sourceProportion = (source - sourceMin) / (sourceMax - sourceMin);

            if (clamp)
                sourceProportion = Clamp(sourceProportion, 0, 1);

            return (sourceProportion * (destMax - destMin)) + destMin;
        }

        public static double Clamp(double source, double min, double max) => Math.Max(Math.Min(source, max), min);
    }
}
