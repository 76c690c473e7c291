// What ExcelResultsExporter reads from the analysis database before it writes the workbook: general
// information, materials, cross sections, load cases and actions, and the members with their results.
// Written from the exporter's use of it.
using System.Collections.Generic;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.Data.Info;

namespace BrareRio.Analysis
{
    public class ExcelAnalysisResults
    {
        public string cdb_filename = string.Empty;
        public string DesignCode = string.Empty;

        public MaterialDictionary Materials = new MaterialDictionary();
        public Dictionary<int, CrossSection> Sections = new Dictionary<int, CrossSection>();

        public List<LoadCase> LoadCases = new List<LoadCase>();
        public List<LoadAction> Actions = new List<LoadAction>();

        /// <summary>Members by Revit Guid.</summary>
        public Dictionary<string, StructuralBeam> BeamData = new Dictionary<string, StructuralBeam>();
        public Dictionary<string, StructuralColumn> ColumnData = new Dictionary<string, StructuralColumn>();
        public Dictionary<string, StructuralWall> WallData = new Dictionary<string, StructuralWall>();
        /// <summary>Design elements by their id.</summary>
        public Dictionary<int, DesignElement> DesignElementInfos = new Dictionary<int, DesignElement>();

        public List<BeamResults> BeamResults = new List<BeamResults>();
        public List<ColumnResults> ColumnResults = new List<ColumnResults>();
        public List<WallResultants> WallResults = new List<WallResultants>();
        public List<DesignElementResults> DesignElementResults = new List<DesignElementResults>();
        public List<SupportForce> SupportResults = new List<SupportForce>();
    }
}
