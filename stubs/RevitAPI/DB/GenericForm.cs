// Stand-in for the Revit API (Autodesk.Revit.DB.GenericForm): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class GenericForm : Element
    {
    }
}
