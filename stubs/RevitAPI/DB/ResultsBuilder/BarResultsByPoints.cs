// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.BarResultsByPoints): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>The forces of a bar at its stations.</summary>
    public class BarResultsByPoints
    {
        public BarResultsByPoints(IList<BarPointResults> points) { Points = new List<BarPointResults>(points); }
        public IList<BarPointResults> Points { get; }
    }
}
