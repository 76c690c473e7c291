// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.BarResultsInNodes): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>The support reactions of a bar at its nodes.</summary>
    public class BarResultsInNodes
    {
        public BarResultsInNodes(IList<BarNodeResults> nodes) { Nodes = new List<BarNodeResults>(nodes); }
        public IList<BarNodeResults> Nodes { get; }
    }
}
