// Stand-in for the Revit API (Autodesk.Revit.DB.LabelUtils): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
  public static class LabelUtils
  {
    /// <summary>The text of a unit symbol: the last part of its type id (e.g. "unit:kN" gives "kN").</summary>
    public static string GetLabelForSymbol(ForgeTypeId symbolTypeId)
    {
      var id = symbolTypeId?.TypeId ?? string.Empty;
      var colon = id.LastIndexOf(':');
      return colon >= 0 ? id.Substring(colon + 1) : id;
    }
  }
}
