// Stand-in for the Revit API (Autodesk.Revit.DB.SymbolTypeId): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public static class SymbolTypeId
    {
        public static ForgeTypeId Mm => new ForgeTypeId("symbol:mm");
    }
}
