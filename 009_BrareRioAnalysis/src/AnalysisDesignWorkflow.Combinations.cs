using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using BrareRio.Analysis.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The steps of the analysis and design workflow: this part reads the load case combination
    /// formulas that LoadCombinationStringBuilder writes.
    /// </summary>
    public static partial class AnalysisDesignWorkflow
    {
        /// <summary>The culture numbers of formulas and input files are written in (decimal point).</summary>
        public static CultureInfo CultureEN { get; } = new CultureInfo("en-US", false);

        /// <summary>One load case of a combination formula with its action and factor.</summary>
        public class LoadcaseComponent
        {
            public double Factor { get; set; }
            public string Action { get; set; }
            public int LcNumber { get; set; }
        }

        // One term: factor, action name, load case numbers in brackets, e.g. "1.35G(1+3)".
        private static readonly Regex s_term = new Regex(@"([-+]?\d+(?:\.\d+)?)\s*([^()+\d\s][^()]*?)\s*\(([^)]*)\)");

        /// <summary>
        /// The load cases of a formula such as "1.35G(1+3)+1.5Q(2)": (1.35, G, 1), (1.35, G, 3),
        /// (1.5, Q, 2). An empty or null formula gives an empty list.
        /// </summary>
        public static List<LoadcaseComponent> ParseLoadCaseCombinationString(string formula)
        {
            var components = new List<LoadcaseComponent>();
            if (string.IsNullOrWhiteSpace(formula))
                return components;

            foreach (Match term in s_term.Matches(formula))
            {
                double factor = double.Parse(term.Groups[1].Value, CultureEN.NumberFormat);
                string action = term.Groups[2].Value;
                foreach (string lc in term.Groups[3].Value.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (int.TryParse(lc.Trim(), NumberStyles.Integer, CultureEN.NumberFormat, out int number))
                        components.Add(new LoadcaseComponent { Factor = factor, Action = action, LcNumber = number });
                }
            }
            return components;
        }

        /// <summary>A combination of the given number, action type and formula, its factors read from the formula (psi2 1.0).</summary>
        private static DesignCombination CreateDesignCombination(int number, string actionType, string formula)
        {
            return new DesignCombination(new CombinationRule
            {
                Id = number,
                ActionType = CombinationRule.ActionTypeFromString(actionType),
                Designation = formula ?? string.Empty,
                Factors = ParseLoadCaseCombinationString(formula).ConvertAll(c => new CombinationFactor(c.LcNumber, c.Factor, 1.0)),
            });
        }
    }
}
