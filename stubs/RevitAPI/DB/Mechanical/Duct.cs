// Stand-in for the Revit API (Autodesk.Revit.DB.Mechanical.Duct): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Mechanical
{
    public class Duct : Element
    {
    }
}
