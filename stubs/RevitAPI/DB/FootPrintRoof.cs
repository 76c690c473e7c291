// Stand-in for the Revit API (Autodesk.Revit.DB.FootPrintRoof): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class FootPrintRoof : RoofBase
    {
    }
}
