// Stand-in for the Revit API (Autodesk.Revit.DB.DecimalSymbol): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum DecimalSymbol
    {
        Dot,
        Comma
    }
}
