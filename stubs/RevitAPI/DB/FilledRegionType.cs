// Stand-in for the Revit API (Autodesk.Revit.DB.FilledRegionType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A type of filled regions: its foreground pattern and colour.</summary>
    public class FilledRegionType : ElementType
    {
        public ElementId ForegroundPatternId { get; set; } = ElementId.InvalidElementId;
        public Color ForegroundPatternColor { get; set; } = new Color(0, 0, 0);
    }
}
