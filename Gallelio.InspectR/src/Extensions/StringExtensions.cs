/*
 * String helpers for null checks, taking a suffix, case-aware Contains, and stripping a string
 * down so it can be used as a filename.
 */
using System;
using System.IO;
using Gallelio.InspectR.Annotations;

namespace Gallelio.InspectR.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The annotations tell code analyzers that a null input returns true.
        /// </summary>
        [ContractAnnotation("null => true")]
        public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);

        [ContractAnnotation("null => true")]
        public static bool IsNullOrWhiteSpace(this string s) => string.IsNullOrWhiteSpace(s);

        /// <summary>
        /// "abcdef" with 3 gives "def"; "ab" with 3 gives "ab" unchanged; a count of 0 gives an
        /// empty string.
        /// </summary>
        public static string LastN(this string s, int count)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count), "Count must be greater than or equal to zero");
            if (count == 0)
                return string.Empty;

            if (s.Length <= count)
                return s;

            return s.Substring(s.Length - count);
        }

        public static bool Contains(this string str, string value, StringComparison comparisonType)
        {
            return str.IndexOf(value, comparisonType) >= 0;
        }

        /// <summary>
        /// The set of invalid filename characters depends on the platform; spaces are removed as
        /// well, so "My File?.pdf" becomes "MyFile.pdf" wherever '?' is invalid.
        /// </summary>
        public static string MakeSafeForFilename(this string s)
        {
            var updated = s;

            foreach (var c in Path.GetInvalidFileNameChars())
                updated = updated.Replace(c.ToString(), "");

            return updated.Replace(" ", "");
        }
    }
}
