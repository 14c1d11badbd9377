/*
 * Truncates a DateTimeOffset to midnight of its own calendar day and keeps its offset, so 15:30 at
 * +02:00 becomes 00:00 at +02:00.
 */
using System;

namespace Gallelio.InspectR.Extensions {
    public static class DateTimeExtensions {
        public static DateTimeOffset DayOf(this DateTimeOffset dateTime)
            => new DateTimeOffset(
                dateTime.Year,
                dateTime.Month,
                dateTime.Day,
                0, 0, 0,
                dateTime.Offset
            );
    }
}
