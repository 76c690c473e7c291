using System.Linq;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Rules for design names beyond the forbidden characters: a design name becomes part of the
    /// design's file name (AnalysisDesignUtil.CreateDesignFileName), which refuses a trailing '.'.
    /// </summary>
    public static class DesignNameUtils
    {
        /// <summary>True (a conflict) for a blank name or one that ends with '.'.</summary>
        public static bool NameValidation(string name)
        {
            return string.IsNullOrWhiteSpace(name) || name.Last() == '.';
        }
    }
}
