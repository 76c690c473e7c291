// Data of the beam design dialog (missing from the repo): written from its callers in BeamDesignCmd and the beam design records CTRL, DESI, DEFL, CRCK.
using System.Collections.Generic;
using System.Linq;
using BrareRio.WPF;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// What BeamDesignCmd fills in before the beam design dialog opens and reads back after it
    /// closes with OK.
    /// </summary>
    public class BeamDesignDlgData
    {
        /// <summary>
        /// A stretch of the beam chain with one cross section and material, Start and End measured
        /// along the whole beam in m.
        /// </summary>
        public class Segment
        {
            public double Start { get; set; }
            public double End { get; set; }
            public int CrossSectionId { get; set; }
            public int Material { get; set; }
        }

        /// <summary>
        /// A support of the beam at Location (m along the beam).
        /// </summary>
        public class SupportData
        {
            public double Location { get; set; }
            public string LocationMark { get; set; } = string.Empty;
            public double SupportWidth { get; set; } = 0.2;
            public bool IsUserDefined { get; set; }
        }

        public class CtrlData
        {
            public Beam.CTRL.SMOO Smoothing { get; set; } = Beam.CTRL.SMOO.YES;
            public Beam.CTRL.DEFL Deflection { get; set; } = Beam.CTRL.DEFL.P;
            public Beam.CTRL.AXIA AxialForces { get; set; } = Beam.CTRL.AXIA.NO;
            public Beam.CTRL.NETT NetCrossSection { get; set; } = Beam.CTRL.NETT.NO;
            public bool VariableStrutAngle { get; set; } = true;
            public double StrutAngle { get; set; } = 45.0;
            public bool RedistBendingMoments { get; set; }
            public double RedistBendingMomentsRatio { get; set; } = 1.0;
        }

        public class DeflData
        {
            /// <summary>
            /// 0 none, 1 with the kernel's defaults, 2 with creep and shrinkage given, 3 with them
            /// derived from time, humidity and temperature.
            /// </summary>
            public int AnalysisRequest { get; set; } = 2;
            public double CreepCoefficient { get; set; } = 2.5;
            public double ShrinkageStrain { get; set; } = 0.4;
            public double Beta { get; set; } = 0.5;
            public double IntervalDuration { get; set; } = 18250.0;
            public double AirHumidity { get; set; } = 50.0;
            public double Temperature { get; set; } = 20.0;
            public double LoadingAge { get; set; } = 28.0;
            public double ShrinkingAge { get; set; } = 3.0;
        }

        public class CrckData
        {
            public bool AnalysisRequest { get; set; } = true;
            /// <summary>Allowed crack width in m.</summary>
            public double CrackWidth { get; set; } = 0.0003;
            public double TensileStrengthConcrete { get; set; }
        }

        public class Logic
        {
            /// <summary>Start the calculation right after the design is created.</summary>
            public bool ProcessImmediately { get; set; }
        }

        public string Name { get; set; } = string.Empty;
        public bool NameIsReadonly { get; set; }
        public string[] KnownDesigns { get; set; } = new string[0];
        public string SourceModel { get; set; } = string.Empty;

        public string LevelName { get; set; } = string.Empty;
        public double LevelElevation { get; set; }

        public string DesignCode { get; set; } = string.Empty;
        public bool IsDesignCodeOverridden { get; set; }

        public List<Segment> Segments { get; } = new List<Segment>();
        public List<SupportData> Supports { get; } = new List<SupportData>();
        public SortedObservableCollection<BeamDesignLocation> DesignLocations { get; } = new SortedObservableCollection<BeamDesignLocation>();

        public List<DesignCombination> Combinations { get; } = new List<DesignCombination>();
        public List<DesignCombination> RevitCombinations { get; } = new List<DesignCombination>();
        public List<DesignCombination> UserDefinedCombinations { get; } = new List<DesignCombination>();
        public bool UseRevitCombinations { get; set; }
        public List<string> LoadCasePool { get; } = new List<string>();

        public List<string> EchoPresets { get; set; } = new List<string>();
        public string UtilizedEchoSet { get; set; }

        public CtrlData Ctrl { get; } = new CtrlData();
        public DeflData Defl { get; } = new DeflData();
        public CrckData Crck { get; } = new CrckData();
        public Logic DialogLogic { get; } = new Logic();

        /// <summary>
        /// The cross sections of the segments that reach the location (two at a joint).
        /// </summary>
        public List<int> GetCrossSectionIdsAtLocation(double location)
        {
            return Segments.Where(s => s.Start - BeamDesignLocation.Tolerance <= location && location <= s.End + BeamDesignLocation.Tolerance)
                           .Select(s => s.CrossSectionId).Distinct().ToList();
        }
    }
}
