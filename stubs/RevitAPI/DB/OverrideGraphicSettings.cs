// Stand-in for the Revit API (Autodesk.Revit.DB.OverrideGraphicSettings): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>Graphic overrides of a view for an element, a category or a filter; empty by default.</summary>
    public class OverrideGraphicSettings
    {
        public Color SurfaceForegroundPatternColor { get; private set; } = Color.InvalidColorValue;

        public bool IsSurfaceForegroundPatternVisible { get; private set; } = true;

        public ElementId SurfaceForegroundPatternId { get; private set; } = ElementId.InvalidElementId;

        public int Transparency { get; private set; }

        public bool Halftone { get; private set; }

        public OverrideGraphicSettings SetHalftone(bool halftone)
        {
            Halftone = halftone;
            return this;
        }

        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color)
        {
            SurfaceForegroundPatternColor = color;
            return this;
        }

        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId fillPatternId)
        {
            SurfaceForegroundPatternId = fillPatternId;
            return this;
        }

        public Color ProjectionLineColor { get; private set; } = Color.InvalidColorValue;

        public OverrideGraphicSettings SetProjectionLineColor(Color color)
        {
            ProjectionLineColor = color;
            return this;
        }

        public Color SurfaceBackgroundPatternColor { get; private set; } = Color.InvalidColorValue;

        public OverrideGraphicSettings SetSurfaceBackgroundPatternColor(Color color)
        {
            SurfaceBackgroundPatternColor = color;
            return this;
        }

        public OverrideGraphicSettings SetSurfaceTransparency(int transparency)
        {
            Transparency = transparency;
            return this;
        }
    }
}
