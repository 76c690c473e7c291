// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.LineGraph): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>The values of one result type along a bar: U is the station (metres), V the value.</summary>
    public class LineGraph : BaseGraph
    {
        /// <summary>0 for an arbitrary (named) result.</summary>
        public LinearResultType ResultType { get; internal set; }
        public IList<UV> Points { get; internal set; } = new List<UV>();
    }
}
