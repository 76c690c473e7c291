namespace BrareRio.Analysis.Data.Info
{
    /// <summary>A load case of the analysis results.</summary>
    public class LoadCase
    {
        public int Id;
        public string Name;
        /// <summary>The action (load nature) of the load case, e.g. "G"; empty if it has none.</summary>
        public string Action;
        public TypeEnum Type;
        public DesignTargetEnum DesignTarget;
        /// <summary>Factor of the dead load (self weight) in this load case; 0 if it has none.</summary>
        public double FactorDeadLoad;
        /// <summary>True when the database holds results (support, member or area forces) of this load case.</summary>
        public bool ContainsAnalysisResults;

        /// <summary>
        /// How the load case was computed. The callers name a standard linear case STANDARD,
        /// Standard, LINEAR and Linear.
        /// </summary>
        public enum TypeEnum
        {
            STANDARD = 0,
            Standard = STANDARD,
            LINEAR = STANDARD,
            Linear = STANDARD,
            Combination = 1,
        }

        /// <summary>The design the load case is made for; none is named DESIGIN_NONE and Standard.</summary>
        public enum DesignTargetEnum
        {
            DESIGIN_NONE = 0,
            Standard = DESIGIN_NONE,
        }
    }
}
