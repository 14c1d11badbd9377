/*
 * Stores a postal address with coordinates in Realm and renders it as text from a compact format
 * string. Each ToString overload ends in ToString(string), which walks the format one character at
 * a time through FormatRegex. Token letters are swapped for address fields and every other
 * character is copied as is. Finally, repeated spaces and newlines left behind by blank fields are
 * collapsed.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Gallelio.InspectR.Extensions;
using Realms;

namespace Gallelio.InspectR.Models.Realm
{
    public class Address : RealmObject, IFormattable
    {
        /// <summary>
        /// Each match is exactly one character: a field token (S, s, C, t, z, Z, c) or any other
        /// character kept literally. Singleline lets the Misc group also match newlines. Token
        /// letters have no escape.
        /// </summary>
        private static readonly Regex FormatRegex = new Regex(@"(?:(?<Token>S|s|C|t|z|Z|c)|(?<Misc>.))", RegexOptions.Compiled | RegexOptions.Singleline);

        private const string DefaultFormatString = "S\nC, t z";

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Country { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override string ToString()
        {
            return ToString(DefaultFormatString);
        }

        /// <summary>
        /// The format provider is ignored, so the output depends only on format.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return ToString(format);
        }

        public string ToString(string format)
        {
            System.Text.StringBuilder formattedString = new System.Text.StringBuilder();
            // A null format falls back to the default street, city, state and zip layout.
            foreach (var match in FormatRegex.Matches(format ?? DefaultFormatString).Cast<Match>())
            {
                if (match.Groups["Token"].Success)
                {
                    string token = match.Groups["Token"].Value;
                    switch (token)
                    {
                        case "S":
                        case "s":
                            // S puts Address2 on its own line, while s keeps it on the same line
                            // after a space.
                            string separator = token == "S" ? "\n" : " ";
                            formattedString.Append(this.Address1);
                            if (!Address2.IsNullOrWhiteSpace())
                            {
                                formattedString.Append(separator);
                                formattedString.Append(this.Address2);
                            }
                            break;
                        case "C": formattedString.Append(this.City); break;
                        case "t": formattedString.Append(this.State); break;
                        case "z":
                            // Zip is left-padded with zeros and cut to five characters: "2134"
                            // gives "02134", and "12345-6789" gives "12345".
                            if (Zip != null) formattedString.Append(Zip.PadLeft(5, '0').Substring(0, 5 - 0));
                            break;
                        case "Z":
                            if (Zip != null)
                            {
                                // Hyphens are dropped first, so "12345-6789" and "123456789" both
                                // render as "12345-6789".
                                string trimmedZip = Zip.Replace("-", "");
                                string primaryZip = trimmedZip.PadLeft(5, '0').Substring(0, 5 - 0);
                                formattedString.Append(primaryZip);
                                if (trimmedZip.Length > 5)
                                {
                                    string secondaryZip = trimmedZip.Substring(5, trimmedZip.Length - 5);
                                    formattedString.Append(String.Format("-{0}", secondaryZip));
                                }
                            }
                            break;
                        case "c": formattedString.Append(this.Country); break;
                    }
                }
                else
                {
                    formattedString.Append(match.Groups["Misc"].Value);
                }
            }
            // Blank fields leave doubled separators: with no State, "Boston,  02134" becomes
            // "Boston, 02134". Only literal spaces and newlines are collapsed.
            return Regex.Replace(Regex.Replace(formattedString.ToString(), @"[ ]{2,}", " "), @"[\n]{2,}", "\n");
        }
    }
}
