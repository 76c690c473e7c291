// Stand-in for the Revit API (Autodesk.Revit.DB.ImageExportOptions): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>What Document.ExportImage writes: file, size, format and the views.</summary>
    public class ImageExportOptions
    {
        private List<ElementId> _views = new List<ElementId>();

        public string FilePath { get; set; } = string.Empty;
        public FitDirectionType FitDirection { get; set; }
        public ImageFileType HLRandWFViewsFileType { get; set; } = ImageFileType.PNG;
        public ImageResolution ImageResolution { get; set; } = ImageResolution.DPI_72;
        public bool ShouldCreateWebSite { get; set; }
        public ZoomFitType ZoomType { get; set; }
        public ExportRange ExportRange { get; set; } = ExportRange.CurrentView;

        public void SetViewsAndSheets(IList<ElementId> viewsAndSheets) => _views = viewsAndSheets.ToList();

        /// <summary>The part the export adds to FilePath for the view: " - " and the view's name.</summary>
        public static string GetFileName(Document document, ElementId viewId) => " - " + (document.GetElement(viewId)?.Name ?? string.Empty);
    }
}
