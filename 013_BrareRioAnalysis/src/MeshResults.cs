/*
 * Stores per-element mesh results, adding nothing to ResultsBase beyond its constructor.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    public class MeshResults : ResultsBase
    {
        public MeshResults(SourceResults srcResults) : base(srcResults)
        {

        }
    }
}
