// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetPropertyType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Visual
{
    public enum AssetPropertyType
    {
        Unknown,
        Boolean,
        Enumeration,
        Integer,
        Float,
        Double,
        Double44,
        DoubleArray2d,
        DoubleArray3d,
        DoubleArray4d,
        DoubleMatrix44,
        String,
        Time,
        Distance,
        Asset,
        Reference,
    }
}
