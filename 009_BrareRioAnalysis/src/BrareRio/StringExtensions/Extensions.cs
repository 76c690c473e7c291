using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrareRio.StringExtensions {

    /// <summary>
    /// Provides type extensions for the String class.
    /// </summary>
    public static class Extensions {

        /// <summary>
        /// Calculates the length of a string in words.
        /// </summary>
        /// <param name="str">The string instance running this extension method.</param>
        /// <returns>The length of the string in words.</returns>
        public static int WordCount(this String str) {
            // Runs of spaces, periods and question marks count as one separator, and a blank
            // string gives 0.
            return str.Split(new char[] { ' ', '.', '?' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        /// <summary>
        /// Truncates the string and adds ellipsis to the cut.
        /// </summary>
        /// <param name="str">The string instance running this extension method.</param>
        /// <param name="cutlen">The desired length of the resultant string.</param>
        /// <returns>The string truncated to the preferred length.</returns>
        public static String Abbreviate(this String str, int cutlen) {
            if (cutlen < 1)
                return string.Empty;

            // Length is measured after trimming, so surrounding whitespace never forces a cut.
            String trimmed = str.Trim();

            // If the length of the remaining string is less than or equal to zero, don't chop any further
            int result = trimmed.Length - cutlen;

            if (result <= 0)
                return trimmed;

            
            // For lengths above three the ellipsis counts within cutlen, e.g. "Hello World" with
            // cutlen 8 gives "Hello...".
            int paddedLen = (cutlen > 3) ? cutlen - 3 : cutlen;
            return trimmed.Substring(0, paddedLen) + "...";
        }

        /// <summary>
        /// Calculates a new unique name from the base given and an enumeration of alreay known names.
        /// </summary>
        /// <param name="str">The proposed name</param>
        /// <param name="mass">An enumeration of strings wherein check the uniqueness of the name and generated names, if it is not (maybe because of limited length name).</param>
        /// <returns>A unique name formed from the concatenation of the original one and a counter startinf from 1 in form "Name Of Wall (1)". If the original name is not in the enumeration it will not be modified.</returns>
        public static string CountUp(this string str, IEnumerable<string> mass) {
            // Returns the name unchanged when mass is null or holds no exact, case-sensitive
            // match. Otherwise it appends one more than the highest existing counter, e.g. "Wall"
            // with {"Wall", "Wall (1)", "Wall (3)"} gives "Wall (4)".
            if (string.IsNullOrWhiteSpace(str))
                throw new ArgumentException("Null or empty", "name");

            if (mass == null || mass.FirstOrDefault(n => string.Compare(n, str) == 0) == null)
                return str;

            var sb = new StringBuilder(str).Append(" (");
            var b = sb.ToString();
            int l = b.Length;

            // Candidates start with "str (", and each counter is read up to the next ')'. mass is
            // enumerated several times, so it should be a stored collection rather than a one-shot
            // sequence.
            var similarNames = mass.Where(n => string.Compare(n, 0, b, 0, l) == 0);
            if (similarNames.Count() > 0) {
                int result = 0;
                try {
                    foreach (var n in similarNames) {
                        int rb = n.IndexOf(')', l) - l;
                        result = Math.Max(int.Parse(n.Substring(l, rb)), result);
                    }
                } catch (Exception) {
                    result = int.MaxValue;
                }
                sb.Append(result + 1).Append(")");
            } else {
                sb.Append("1)");
            }

            return sb.ToString();
        }
    };
};
