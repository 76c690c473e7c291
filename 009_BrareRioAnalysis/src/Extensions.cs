/*
 * Extension helpers for report text. They turn a combination action type into a localized long
 * name or "-", test whether an action type is one of the ULS kinds, and append indentation of four
 * spaces per level to a StringBuilder.
 */
namespace BrareRio.Analysis
{
    using System.Windows;
    using System.Windows.Controls;

    public static class Extensions
    {
        /// <summary>
        /// Looks up localized text for three action types. UndefinedType and every other value give
        /// "-".
        /// </summary>
        public static string ToLongString (this CombinationRule.ActionTypeEnum actionTypeEnum)
        {
            switch(actionTypeEnum)
            {
                case CombinationRule.ActionTypeEnum.AccidentialType:
                    return Texts.TextResources.Instance.GetString("SD_DAT_TPREM");
                case CombinationRule.ActionTypeEnum.FrequentType:
                    return Texts.TextResources.Instance.GetString("SD_DAT_TFREQ");
                case CombinationRule.ActionTypeEnum.RareType:
                    return Texts.TextResources.Instance.GetString("SD_DAT_TRARE");
                case CombinationRule.ActionTypeEnum.UndefinedType:
                default:
                    return "-";
            }
        }

        /// <summary>
        /// Only the three ULS members return true; all other values return false.
        /// </summary>
        public static bool IsULSType (this CombinationRule.ActionTypeEnum actionType)
        {
            switch(actionType)
            {
                case CombinationRule.ActionTypeEnum.ULSPermanentAndTransient: // 91
                case CombinationRule.ActionTypeEnum.ULSVariableUnfavourable: // 92
                case CombinationRule.ActionTypeEnum.ULSAccidential:          // 93
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the same builder so calls can be chained. A tabs value of zero or less appends
        /// nothing.
        /// </summary>
        public static System.Text.StringBuilder Indent(this System.Text.StringBuilder sbIn, int tabs)
        {
            if(tabs > 0)
            {
                // Levels 1 to 3 append fixed literals of 4, 8 and 12 spaces. The default branch
                // appends tabs × 4 spaces, so 4 gives 16.
                switch(tabs)
                {
                    case 1:
                        return sbIn.Append("    ");
                    case 2:
                        return sbIn.Append("        ");
                    case 3:
                        return sbIn.Append("            ");
                    case 5:
                        return sbIn.Append("                ");
                    default:
                        return sbIn.Append(new string(' ', tabs * 4));
                }
            }
            else
            {
                return sbIn;
            }
        }
    }
}
