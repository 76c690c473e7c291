/*
 * Makes a name that is not in known_names by adding or raising a number in parentheses, and can
 * shorten the result to max_length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrareRio.Analysis {
    public static class Glossary {
        /// <summary>
        /// Truncation applies only when max_length is greater than 8. A proposal that is not an
        /// exact member of known_names is returned unchanged apart from that truncation.
        /// </summary>
        public static string BuildUniqueName(string proposal, IReadOnlyCollection<string> known_names, int max_length = 0) {
            var sb = max_length > 8 && proposal.Length > max_length 
                ? new StringBuilder(proposal.Substring(0, max_length)) 
                : new StringBuilder(proposal);

            string similarName = known_names.FirstOrDefault(n => n == proposal);
            if (similarName != null) {
                IEnumerable<string> similarNames;

                // A proposal that already ends in ")" keeps its prefix up to the last "(". So
                // "Wall (2)" counts among names starting "Wall (" and does not become "Wall (2)
                // (1)".
                if (proposal.EndsWith(")")) {
                    int num_pos = proposal.LastIndexOf('(');
                    sb.Clear().Append(proposal, 0, num_pos + 1);
                } else {
                    sb.Append(" (");
                }

                var b = sb.ToString();
                int l = b.Length;

                // Takes the highest number found between the prefix and the next ")" and adds one.
                // Example: known "Wall (1)" and "Wall (3)" give "Wall (4)".
                similarNames = known_names.Where(n => string.Compare(n, 0, b, 0, l) == 0);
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

                // If the numbered name is too long and its "(n)" part is shorter than 6
                // characters, the base is cut to fit and the method recurses to check it again.
                // Example: max_length 10 and "Basic Wall (1)" give "Basic  (1)".
                if (max_length > 8 && sb.Length > max_length) {
                    var candidate = sb.ToString();
                    int num_pos = candidate.LastIndexOf('(');
                    int nlen = sb.Length - num_pos;
                    sb.Clear();
                    if (nlen < 6) {
                        var capable = candidate.Substring(0, max_length - nlen - 1) + " " + candidate.Substring(num_pos, nlen);
                        sb.Append(BuildUniqueName(capable, known_names, max_length));
                    }
                }
            }
            return sb.ToString();
        }
    };
}
