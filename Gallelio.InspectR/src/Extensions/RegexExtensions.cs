/*
 * Runs the regex once, returning its success and always giving the Match out, even a failed one.
 */
using System.Text.RegularExpressions;

namespace Gallelio.InspectR.Extensions
{
    public static class RegexExtensions
    {
        public static bool TryMatch(this Regex regex, string input, out Match match)
        {
            match = regex.Match(input);

            return match.Success;
        }
    }
}
