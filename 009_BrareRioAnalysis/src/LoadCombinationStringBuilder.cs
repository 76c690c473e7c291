/*
 * Collects load case numbers per action and factor and renders them as one load combination text.
 * Append files each case under its action name and under a factor that matches within 0.0001.
 * ToString writes the actions sorted by name, the factors in the order first appended and the case
 * numbers ascending, all joined with '+'.
 */
using System;
using System.Linq;
using System.Resources;
using System.Collections.Generic;


namespace BrareRio.Analysis
{
    #region Load combination string builder

    public class LoadCombinationStringBuilder
    {
        public void Clear() { _actionTree.Clear(); }

        public void Append(string elbenorActionName, double Factor, int lcNumber)
        {
            if (_actionTree.ContainsKey(elbenorActionName)) {
                var factorList = _actionTree[elbenorActionName];
                // Factors closer than 0.0001 count as equal, so 1.35 and 1.35004 share one group.
                int index = factorList.FindIndex((ValueTuple<double, SortedSet<int>> l) => (Math.Abs(l.Item1 - Factor) < 0.0001));
                if (index >= 0) {
                    // The tuple is a value, but its SortedSet is a reference, so adding through
                    // the copy updates the stored set; a repeated case number is ignored by the
                    // set.
                    factorList.ElementAt(index).Item2.Add(lcNumber);
                    return;
                }
                else {
                    // A new factor for a known action is stored rounded to three decimals, which
                    // the 0.0## format below prints in full.
                    factorList.Add(new ValueTuple<double, SortedSet<int>>(Math.Round(Factor, 3), new SortedSet<int>(new int[] { lcNumber })));
                    return;
                }
            }
            _actionTree.Add(elbenorActionName, new List<ValueTuple<double, SortedSet<int>>> { new ValueTuple<double, SortedSet<int>>(Factor, new SortedSet<int>() { lcNumber } ) });
        }

        public override string ToString()
        {
            var text = new System.Text.StringBuilder(255);

            int actionsCount = _actionTree.Count();
            foreach (var actionName in _actionTree.Keys.OrderBy(k => k)) {
                var factorsList = _actionTree[actionName];
                int factorCount = factorsList.Count;
                foreach (var fact in factorsList) {
                    // Example: Append("G",1.35,1), Append("G",1.35,2), Append("Q",1.5,3) gives
                    // 1.35G(1+2)+1.5Q(3); the 0.0## format keeps at least one decimal, so a factor
                    // of 1 prints as 1.0.
                    text.AppendFormat(AnalysisDesignWorkflow.CultureEN.NumberFormat,
                                      "{0:0.0##}{1}(", fact.Item1, actionName);
                    int lcCount = fact.Item2.Count;
                    foreach (int num in fact.Item2) {
                        text.AppendFormat(AnalysisDesignWorkflow.CultureEN.NumberFormat,
                                          "{0}", num);
                        if (--lcCount > 0)
                            text.Append('+');
                    }
                    text.Append(')');

                    if (--factorCount > 0)
                        text.Append('+');     // Factors separator
                }
                if (--actionsCount > 0)
                    text.Append('+');     // Actions separator
            }
            return text.ToString();
        }

        private Dictionary<string, List<(double factor, SortedSet<int> lc_numbers)>> _actionTree = new Dictionary<string, List<(double, SortedSet<int>)>>();
    }

    #endregion
}
