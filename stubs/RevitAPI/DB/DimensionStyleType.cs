// Stand-in for the Revit API (Autodesk.Revit.DB.DimensionStyleType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum DimensionStyleType { Linear, Angular, Radial, ArcLength, SpotElevation, SpotCoordinate, Diameter }
}
