// Stand-in for the Revit API (Autodesk.Revit.DB.ModelText): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class ModelText : Element
    {
    }
}
