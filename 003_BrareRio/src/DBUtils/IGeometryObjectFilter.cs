using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
  /// <summary>Decides which geometry objects a GeometryObjectCollector keeps.</summary>
  public interface IGeometryObjectFilter
  {
    bool passesFilter(GeometryObject geo);
  }
}
