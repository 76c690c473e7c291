// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.StructuralMaterialType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralMaterialType
    {
        Undefined,
        Steel,
        Concrete,
        PrecastConcrete,
        Wood,
        Other,
        Aluminum,
        Generic,
    }
}
