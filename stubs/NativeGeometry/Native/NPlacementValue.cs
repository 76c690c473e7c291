// Stand-in for the maker's native geometry library (a named axis placement record pair): not the maker's code, written from the callers.
namespace BrareRio.Geometry.Native
{
  internal sealed class NPlacementValue
  {
    public string first = "";
    /// <summary>The axis placement record (CDB_AXIS_PLC) the pair refers to.</summary>
    public object second;
  }
}
