using System;

namespace BrareRio.Analysis
{
    /// <summary>
    /// How one displayed result (category, result type, display type, value) is drawn: its name in
    /// the view, the analysis display style element, the diagram scale and the colour range.
    /// </summary>
    [Serializable]
    public class ResultTypeStyle
    {
        /// <summary>Schema name; empty means the name is made from the result path.</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>Id of the AnalysisDisplayStyle element; -1 until one is created or found.</summary>
        public int DisplayStyleId { get; set; } = -1;

        /// <summary>Factor on the case's diagram scale.</summary>
        public double Scale { get; set; } = 1.0;

        /// <summary>When set, the colour range comes from the case's values instead of the style.</summary>
        public bool OverrideColors { get; set; }

        /// <summary>When set, the colour range is taken between the quantiles Probability and 1 - Probability.</summary>
        public bool AutoProbabilities { get; set; }

        public double Probability { get; set; }
    }
}
