namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// One row of the load case explorer: a load with its load case, nature, mapped action, kind,
    /// extent, vertical force (per unit extent and in total), level and visibility in the view.
    /// </summary>
    public class LoadCaseExploredData
    {
        public string LoadId { get; set; }
        public int LoadCaseNumber { get; set; }
        public string LoadCaseName { get; set; }
        public string LoadNatureName { get; set; }
        public string BrareRioAction { get; set; }
        public string LoadCategory { get; set; }
        public double Extend { get; set; }
        public double Force_Z { get; set; }
        public string Force_Z_Formatted { get; set; }
        public double Force_Z_Total { get; set; }
        public string Level { get; set; }
        public bool IsVisibleInView { get; set; }
    }
}
