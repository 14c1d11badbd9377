using System;

namespace Gallelio.InspectR.Utility
{
    public static class Constants
    {
        public const string Copyright = "© Gallelio. All rights reserved.";

        public static class Api
        {
            /// <summary>
            /// Routes relative to Api:BaseUrl, so none starts with "/".
            /// </summary>
            public static class Routes
            {
                /// <summary>
                /// Each route puts its argument into the path unescaped, so Order("A1") gives
                /// "orders/A1" and CreateAttempt("A1") gives "orders/A1/attempts".
                /// </summary>
                public static string Order(string code) => $"orders/{code}";
                public static string CreateAttempt(string code) => $"orders/{code}/attempts";
                public static string InspectorNotes(string code) => $"orders/{code}/inspector_notes";
                public static string UploadPhoto(string orderCode) => $"orders/{orderCode}/photos";
                public static string ImageThumb(string bfileId) => $"photos/{bfileId}/thumb";
            }
        }

        public static class Attempt
        {
            /// <summary>
            /// Attempt action ids whose description must be typed in.
            /// </summary>
            public static readonly int[] ActionsWithOther = new[] { 4 };
        }

        public static class Calls
        {
            /// <summary>
            /// This is static readonly because a TimeSpan cannot be a C# const; two hours is 7200
            /// seconds.
            /// </summary>
            public static readonly TimeSpan MaximumCallDuration = TimeSpan.FromHours(2);
        }

        /// <summary>
        /// There are five entries, numbered 1 to 5. The tuple elements are unnamed, so code reads
        /// them as Item1 and Item2.
        /// </summary>
        public static class DailyQueues
        {
            /// <summary>
            /// Queue number (an order's DailyQueueId) and the name shown for it.
            /// </summary>
            public static readonly (int, string)[] AllDailyQueues = new[]
            {
                (1, "Monday"),
                (2, "Tuesday"),
                (3, "Wednesday"),
                (4, "Thursday"),
                (5, "Friday"),
            };
        }

        public static class Logging
        {
            public const string LogFileHeader = "InspectR log file - time (device local) - [level] [tag] message";
        }
    }
}
