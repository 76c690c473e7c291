// Data of the slab design dialog (missing from the repo): written from its callers in SlabDesignCmd,
// SlabDesignItem (SlabDesign.cs) and SlabDesignDatWriter.
using System.Collections.Generic;
using BrareRio.Analysis.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// What the slab design dialog shows and edits: the design's name and members, its source model,
    /// the design parameters, the four reinforcement layers and the load combination choice.
    /// </summary>
    public class SlabDesignDlgData
    {
        public enum CompressionStrutAngleMethodEnum { Automatic, Manual }
        public enum PunchingDesignMethodEnum { Applicable, Check }
        public enum CrackWidthMethodEnum { None, Tables, Parabola }
        /// <summary>The action types the dialog offers for crack width and deflection checks.</summary>
        public enum LoadCombinationTypeEnum { QP, FR, CO }

        /// <summary>One slab of the design: the name shown and the element id.</summary>
        public class MemberData
        {
            public string Name { get; set; }
            public int Id { get; set; }
        }

        /// <summary>What the dialog asks the command to do after it closes.</summary>
        public class DialogLogicData
        {
            /// <summary>Start the calculation at once when the design is stored.</summary>
            public bool ProcessImmediately { get; set; }
        }

        public string DesignName { get; set; }
        public string SourceModel { get; set; }
        public string SourceCdbPath { get; set; }
        public string DesignCodeName { get; set; }
        public string[] KnownDesigns { get; set; } = new string[0];
        public List<MemberData> Members { get; set; } = new List<MemberData>();

        public List<DesignCombination> RevitCombinations { get; } = new List<DesignCombination>();
        public bool UseRevitCombinations { get; set; }

        public List<string> EchoPresets { get; set; } = new List<string>();
        public string UtilizedEchoSet { get; set; }

        public DialogLogicData DialogLogic { get; } = new DialogLogicData();

        public CompressionStrutAngleMethodEnum _compressionStrutAngleMethod;
        public double CompressionStrutAngle { get; set; }
        public double MaxBendingReinfRatio { get; set; }

        public PunchingDesignMethodEnum _punchingDesignMethod;
        public double MaxPunchingReinfRatio { get; set; }

        public CrackWidthMethodEnum _crackWidthMethod;
        public double PermissibleCrackWidthTop { get; set; }
        public double PermissibleCrackWidthBottom { get; set; }

        public LoadCombinationTypeEnum CrackWidthLoadCombinationType { get; set; }
        public LoadCombinationTypeEnum DeflectionLoadCombinationType { get; set; }
        public double DeflectionLimit { get; set; }
        public double DeflectionLoadFactor { get; set; }

        public CombinationRule.ActionTypeEnum CrackWidthLoadCombinationTypeAsEnum => ToActionType(CrackWidthLoadCombinationType);
        public CombinationRule.ActionTypeEnum DeflectionLoadCombinationTypeAsEnum => ToActionType(DeflectionLoadCombinationType);

        /// <summary>Top major, top minor, bottom minor, bottom major.</summary>
        public List<SlabDesignDlgLayer> Layers { get; } = new List<SlabDesignDlgLayer>();

        private static CombinationRule.ActionTypeEnum ToActionType(LoadCombinationTypeEnum type)
        {
            switch (type)
            {
                case LoadCombinationTypeEnum.QP: return CombinationRule.ActionTypeEnum.QP;
                case LoadCombinationTypeEnum.FR: return CombinationRule.ActionTypeEnum.FR;
                default: return CombinationRule.ActionTypeEnum.CO;
            }
        }
    }
}
