using System.Collections.Generic;
using Autodesk.Revit.DB;
using boost;

namespace BrareRio.Utils
{
  public static class GraphHelper
  {
    /// <summary>
    /// Looks up a vertex by tolerance, so a point almost equal to a stored key reuses that vertex
    /// and is not added twice.
    /// </summary>
    private static unsafe ulong addCurveVertexToGraph(NativeGraph* g, XYZ pt, Dictionary<XYZ, ulong> point2VertexMap)
    {
      foreach (KeyValuePair<XYZ, ulong> entry in point2VertexMap)
        if (entry.Key.IsAlmostEqualTo(pt))
          return entry.Value;

      ulong v = Module1.AddVertex((NativeVertexRecord*)g);
      point2VertexMap[pt] = v;
      return v;
    }
  }
}
