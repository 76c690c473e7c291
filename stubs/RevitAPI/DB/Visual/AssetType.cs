// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Visual
{
    public enum AssetType
    {
        Appearance,
    }
}
