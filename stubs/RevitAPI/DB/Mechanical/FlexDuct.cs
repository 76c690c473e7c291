// Stand-in for the Revit API (Autodesk.Revit.DB.Mechanical.FlexDuct): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Mechanical
{
    public class FlexDuct : Element
    {
    }
}
