// Stand-in for the Revit API (Autodesk.Revit.DB.FaceWall): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class FaceWall : Element
    {
    }
}
