// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.SurfaceGraph): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>The values of one result type at the points (metres) of a surface.</summary>
    public class SurfaceGraph : BaseGraph
    {
        /// <summary>0 for an arbitrary (named) result.</summary>
        public SurfaceResultType ResultType { get; internal set; }
        public IList<XYZ> Points { get; internal set; } = new List<XYZ>();
        public IList<double> Values { get; internal set; } = new List<double>();
    }
}
