using System;
using System.Collections.Generic;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The data that configures the generation of the analysis model: the settings stored in the
    /// exported 3D view (ViewData) and the names and paths of the system to write.
    /// </summary>
    public class SystemGenerateData
    {
        public enum MeshDetermineEnum
        {
            MeshDetermineAutomatically,
            MeshDetermineManually
        }

        public enum MeshElementTypeEnum
        {
            QuadrilateralElement,
            TriangularElement
        }

        /// <summary>
        /// Settings stored in the dictionary of the exported 3D view under Key.
        /// </summary>
        [Serializable()]
        public class ViewDependentData
        {
            public static string Key { get { return "ELBENOR_SYSTEM_GENERATE_VIEW"; } }

            public bool TaskGenerateSystem { get; set; } = true;
            public bool TaskApplyLoads { get; set; } = true;
            public bool TaskCalculate { get; set; } = true;
            public bool TaskSystemStabilityCheck { get; set; }
            public bool IsEnableDeadLoadCase { get; set; } = true;
            public int NumberDeadLoadCase { get; set; } = 1;
            public bool IsProcessImmediately { get; set; }
            public bool IsExportLoadCombinations { get; set; } = true;
            public bool IsExportGridLines { get; set; } = true;
            public bool IsExportStoreyLevels { get; set; } = true;
            public bool IsCalculateLinearLoadCases { get; set; } = true;
            public bool SubsystemApplyLoadTransfer { get; set; }
            public bool SubsystemGenerateBoundaryConditions { get; set; } = true;
            public MeshDetermineEnum MeshDetermine { get; set; } = MeshDetermineEnum.MeshDetermineAutomatically;
            public MeshElementTypeEnum MeshElementType { get; set; } = MeshElementTypeEnum.QuadrilateralElement;
            /// <summary>Mesh size in internal length units (feet).</summary>
            public double MeshDensity { get; set; }
            public double MeshRefinementEdges { get; set; }
            public double MeshRefinementPoints { get; set; }
        }

        /// <summary>
        /// Settings stored in the project dictionary under Key: the 3D view the main system was
        /// last exported from.
        /// </summary>
        [Serializable()]
        public class ProjectDependendData
        {
            public static string Key { get { return "ELBENOR_SYSTEM_GENERATE_PROJECT"; } }

            public int MainSystemExportViewId { get; set; } = -1;
            public string MainSystemExportViewUniqueID { get; set; } = string.Empty;
        }

        public SystemGenerateData(ViewDependentData viewData)
        {
            ViewData = viewData ?? new ViewDependentData();
        }

        public ViewDependentData ViewData { get; private set; }

        /// <summary>The (number, name) pairs offered for the dead load case.</summary>
        public IEnumerable<(int, string)> DeadLoadCases { get; set; } = new List<(int, string)>();

        public string ProjectName { get; set; }
        public string MainSystemDirectory { get; set; }
        public string ProjectCdbPath { get; set; }
        public string AnalysisName { get; set; }
        public string SubSystemName { get; set; }
        public string SubSystemDirectory { get; set; }
        public bool IsSubsystemSyst3D { get; set; } = true;
        public bool CloseSPSDialog { get; set; }
        public bool IsExperimentalEnabled { get; set; }
        /// <summary>Only the database is initialized; no system is written.</summary>
        public bool DoInitializationOnly { get; set; }
    }
}
