using System;
using System.Collections.Generic;

namespace BrareRio.Analysis
{
    /// <summary>
    /// A load case combination as a rule: its number, action type, designation (the formula such
    /// as "1.35G(1+3)+1.5Q(2)") and the factor of each load case. Written from its callers (the
    /// load combination agent, exporter and design writers, the load combination admin dialog).
    /// </summary>
    [Serializable]
    public class CombinationRule
    {
        /// <summary>
        /// The action type of a combination. Names the callers use for one kind share its value:
        /// the ultimate design combination (ULS, Ultimate, ST, ULS_STR, 91), the quasi-permanent (QP,
        /// Permanent, Qperm), frequent (FR, Frequent, Freq) and rare (CO, Rare) serviceability ones.
        /// </summary>
        public enum ActionTypeEnum
        {
            None = 0,
            UndefinedType = None,
            LC = 1,
            SLS = 10,
            SDL = 11,
            Permanent = 12,
            QP = Permanent,
            Qperm = Permanent,
            Frequent = 13,
            FR = Frequent,
            Freq = Frequent,
            FrequentType = Frequent,
            Rare = 14,
            CO = Rare,
            RareType = Rare,
            Fcrack = 15,
            ENV = 20,
            ENV_SLS_QP = 21,
            ENV_SLS_RARE = 22,
            comb_fi = 30,
            ac_fi = 31,
            comb_fi_lim = 32,
            ULSPermanentAndTransient = 91,
            ULS = ULSPermanentAndTransient,
            Ultimate = ULSPermanentAndTransient,
            ST = ULSPermanentAndTransient,
            ULS_STR = ULSPermanentAndTransient,
            ULSVariableUnfavourable = 92,
            ULSAccidential = 93,
            ULS_ACC = ULSAccidential,
            AccidentialType = ULSAccidential,
            ULS_GEO = 94,
            ULS_FAT = 95,
        }

        public int Id { get; set; }
        public string Designation { get; set; } = string.Empty;
        public ActionTypeEnum ActionType { get; set; }
        public List<CombinationFactor> Factors { get; set; } = new List<CombinationFactor>();

        /// <summary>
        /// The short name of an action type, as load usages are named and design input files write
        /// it; None gives an empty string.
        /// </summary>
        public static string ActionTypeToString(ActionTypeEnum actionType)
        {
            switch (actionType)
            {
                case ActionTypeEnum.None: return string.Empty;
                case ActionTypeEnum.ULS: return "ULS";
                case ActionTypeEnum.ULS_ACC: return "ULS_ACC";
                case ActionTypeEnum.QP: return "QP";
                case ActionTypeEnum.FR: return "FR";
                case ActionTypeEnum.CO: return "CO";
                default: return Enum.IsDefined(typeof(ActionTypeEnum), actionType) ? actionType.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// The action type a name stands for, any of the enum's names regardless of case; an empty
        /// or unknown name (numbers included) gives None.
        /// </summary>
        public static ActionTypeEnum ActionTypeFromString(string name)
        {
            ActionTypeEnum result;
            if (!string.IsNullOrWhiteSpace(name) && char.IsLetter(name.Trim()[0]) && Enum.TryParse(name.Trim(), true, out result)
                && Enum.IsDefined(typeof(ActionTypeEnum), result))
                return result;
            return ActionTypeEnum.None;
        }
    }

    /// <summary>The factor of one load case in a combination, with its psi2 (creep share).</summary>
    [Serializable]
    public class CombinationFactor
    {
        public CombinationFactor(int loadCaseNumber, double factor, double psi2)
        {
            LoadCaseNumber = loadCaseNumber;
            Factor = factor;
            Psi2 = psi2;
        }

        public int LoadCaseNumber { get; set; }
        public double Factor { get; set; }
        public double Psi2 { get; set; }
    }

    public static class ActionTypeExtensions
    {
        /// <summary>The short name of the action type, as ActionTypeToString gives it.</summary>
        public static string ToAbbreviation(this CombinationRule.ActionTypeEnum actionType)
        {
            return CombinationRule.ActionTypeToString(actionType);
        }
    }
}
