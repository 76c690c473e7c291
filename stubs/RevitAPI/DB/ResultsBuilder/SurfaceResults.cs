// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.SurfaceResults): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>The point results of a surface with the transform of their coordinates.</summary>
    public class SurfaceResults
    {
        public SurfaceResults(IList<SurfacePointResults> points, Transform transform)
        {
            Points = new List<SurfacePointResults>(points);
            Transform = transform;
        }

        public SurfaceResults(IList<SurfacePointResults> points) : this(points, Transform.Identity) { }

        public IList<SurfacePointResults> Points { get; }

        public Transform Transform { get; }
    }
}
