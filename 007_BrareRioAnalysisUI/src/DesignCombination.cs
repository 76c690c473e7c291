using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using BrareRio.WPF;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// A load case combination as the dialogs list and the design commands choose it: the rule
    /// (number, action type, formula, factors) with its Revit name and selection and protection
    /// state. Written from its callers (load combination admin dialog, load combination agent,
    /// beam, column and slab design).
    /// </summary>
    public class DesignCombination : INotifyPropertyChanged
    {
        private readonly CombinationRule _rule;
        private string _name;
        private bool _selected = true;

        public DesignCombination(CombinationRule rule)
        {
            _rule = rule ?? new CombinationRule();
        }

        public int Number => _rule.Id;
        public string Formula => _rule.Designation;
        public CombinationRule.ActionTypeEnum ActionType => _rule.ActionType;
        public string ActionTypeAsString => CombinationRule.ActionTypeToString(_rule.ActionType);
        public List<CombinationFactor> Factors => _rule.Factors;

        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(); }
        }

        public bool Selected
        {
            get => _selected;
            set { _selected = value; OnPropertyChanged(); }
        }

        public bool IsSelectionEnabled { get; set; } = true;
        public bool IsNew { get; set; }
        public bool IsProtected { get; set; }
        public string ProtectionReason { get; set; }
        public bool IsPartOf { get; set; }

        /// <summary>
        /// The selected combinations as the design items store them, one line each:
        /// number, action type and formula separated by tabs.
        /// </summary>
        public static List<string> GetSelected(IEnumerable<DesignCombination> combinations)
        {
            return (combinations ?? Enumerable.Empty<DesignCombination>()).Where(c => c.Selected)
                .Select(c => c.Number + "\t" + c.ActionTypeAsString + "\t" + c.Formula).ToList();
        }

        /// <summary>The combination as design items store it: number, action type and formula separated by tabs.</summary>
        public string ToStorableString()
        {
            return Number + "\t" + ActionTypeAsString + "\t" + Formula;
        }

        /// <summary>The action types a combination can be given in the editor: every type but None.</summary>
        public static IEnumerable<CombinationRule.ActionTypeEnum> GetSupportedActionTypes()
        {
            return System.Enum.GetValues(typeof(CombinationRule.ActionTypeEnum)).Cast<CombinationRule.ActionTypeEnum>()
                .Distinct().Where(t => t != CombinationRule.ActionTypeEnum.None).ToList();
        }

        /// <summary>
        /// Opens the combination editor on a copy of the combination. On OK the result is the copy
        /// with the edited action type and formula, its factors read from the formula; the
        /// combination itself stays unchanged.
        /// </summary>
        public static bool InvokeEditor(DesignCombination combination, IEnumerable<string> loadCaseStock, ILoadCaseService lcUIService, Window owner, out DesignCombination result)
        {
            result = null;
            var dlg = new DesignCombinationEditDlg(combination, loadCaseStock, lcUIService) { Owner = owner };
            WindowPlacingManager.Instance.Manage(dlg);
            if (dlg.ShowDialog() != true)
                return false;
            result = combination.CopyWith(dlg.ActionType, dlg.Formula);
            return true;
        }

        /// <summary>
        /// A copy with the given action type and formula. The factors are read from the formula
        /// ("1.35G(1+3)+1.5Q(2)": load cases 1 and 3 with 1.35, 2 with 1.5), each with psi2 1.0.
        /// </summary>
        internal DesignCombination CopyWith(CombinationRule.ActionTypeEnum actionType, string formula)
        {
            var factors = new List<CombinationFactor>();
            var en = System.Globalization.CultureInfo.InvariantCulture;
            foreach (System.Text.RegularExpressions.Match term in System.Text.RegularExpressions.Regex.Matches(formula ?? string.Empty, @"([-+]?\d+(?:\.\d+)?)\s*[^()+\d\s][^()]*?\s*\(([^)]*)\)"))
            {
                double factor = double.Parse(term.Groups[1].Value, en);
                foreach (string lc in term.Groups[2].Value.Split('+'))
                    if (int.TryParse(lc.Trim(), System.Globalization.NumberStyles.Integer, en, out int number))
                        factors.Add(new CombinationFactor(number, factor, 1.0));
            }
            return new DesignCombination(new CombinationRule { Id = Number, ActionType = actionType, Designation = formula ?? string.Empty, Factors = factors })
            {
                Name = Name, Selected = Selected, IsSelectionEnabled = IsSelectionEnabled, IsNew = IsNew,
                IsProtected = IsProtected, ProtectionReason = ProtectionReason, IsPartOf = IsPartOf
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
