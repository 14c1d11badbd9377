/*
 * Gives the local time elapsed since midnight as a TimeSpan.
 */
using System;

namespace Gallelio.InspectR.Utility
{
    public static class TimeSpanUtilities
    {
        public static TimeSpan CurrenTimeSpan => DateTime.Now - DateTime.Today;
    }
}
