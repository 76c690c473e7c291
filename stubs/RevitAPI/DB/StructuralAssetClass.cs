// Stand-in for the Revit API (Autodesk.Revit.DB.StructuralAssetClass): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum StructuralAssetClass
    {
        Undefined,
        Basic,
        Generic,
        Metal,
        Concrete,
        Wood,
        Liquid,
        Gas,
        Plastic,
    }
}
