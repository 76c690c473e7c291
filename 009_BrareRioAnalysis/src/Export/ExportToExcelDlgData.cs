// Settings of the Excel results export (ExcelResultsExporter): which results go to the workbook, the
// load case filter, the file and the names of its sheets. Written from the exporter's and the Dynamo
// node's use of it.
namespace BrareRio.Analysis
{
    public class ExportToExcelDlgData
    {
        public string AnalysisName { get; set; } = string.Empty;
        public string PathExcelFile { get; set; } = string.Empty;

        public bool ExportBeamEndForces { get; set; } = true;
        public bool ExportColumnEndForces { get; set; } = true;
        public bool ExportWallForces { get; set; } = true;
        public bool ExportDesignElementForces { get; set; }
        public bool ExportSupportForces { get; set; } = true;

        /// <summary>All load cases, or (FilterLinearLoadCases) the linear ones only.</summary>
        public bool FilterAllLoadCases { get; set; }
        public bool FilterLinearLoadCases { get; set; } = true;

        public string WorksheetGeneralData { get; set; } = "General";
        public string WorksheetLoadCaseProperties { get; set; } = "Load Cases";
        public string WorksheetBeamProperties { get; set; } = "Beams";
        public string WorksheetBeamForces { get; set; } = "Beam Forces";
        public string WorksheetColumnProperties { get; set; } = "Columns";
        public string WorksheetColumnForces { get; set; } = "Column Forces";
        public string WorksheetWallProperties { get; set; } = "Walls";
        public string WorksheetWallForces { get; set; } = "Wall Forces";
        public string WorksheetDesignElementProperties { get; set; } = "Design Elements";
        public string WorksheetDesignElementForces { get; set; } = "Design Element Forces";
        public string WorksheetSupportProperties { get; set; } = "Supports";
        public string WorksheetSupportForces { get; set; } = "Support Forces";
    }
}
