// Stand-in for the Revit API (Autodesk.Revit.DB.FitDirectionType, ImageFileType, ImageResolution, ZoomFitType, ExportRange): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum FitDirectionType { Horizontal, Vertical }

    public enum ImageFileType { BMP, JPEGLossless, JPEGSmallest, JPEGMedium, PNG, TARGA, TIFF }

    public enum ImageResolution { DPI_72, DPI_150, DPI_300, DPI_600 }

    public enum ZoomFitType { FitToPage, Zoom }

    public enum ExportRange { CurrentView, VisibleRegionOfCurrentView, SetOfViews }
}
