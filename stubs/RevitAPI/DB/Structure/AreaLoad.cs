// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AreaLoad): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>An area load element: its loops, the forces at up to three reference points.</summary>
    public class AreaLoad : LoadBase
    {
        public IList<CurveLoop> Loops { get; } = new List<CurveLoop>();

        public IList<CurveLoop> GetLoops() => new List<CurveLoop>(Loops);

        /// <summary>The load's geometry: the curves of its outline.</summary>
        public override List<GeometryObject> GeometryObjects => new List<GeometryObject>(System.Linq.Enumerable.SelectMany(Loops, loop => loop));

        /// <summary>The reference points of a varying load (none for a uniform one).</summary>
        public IList<XYZ> RefPoints { get; } = new List<XYZ>();

        public int NumRefPoints => RefPoints.Count;

        public XYZ GetRefPoint(int index) => RefPoints[index];

        public XYZ ForceVector1 { get; set; } = XYZ.Zero;

        public XYZ ForceVector2 { get; set; } = XYZ.Zero;

        public XYZ ForceVector3 { get; set; } = XYZ.Zero;

        public bool IsProjected { get; set; }

        /// <summary>
        /// A new area load over the loops: one force vector is a uniform load; with more, the
        /// vectors hold at the reference points the curve indexes and ends give (start 0, end 1).
        /// </summary>
        public static AreaLoad Create(Document document, IList<CurveLoop> loops, IList<XYZ> forceVectors, IList<int> refPointCurveIndexes, IList<int> refPointCurveEnds, AreaLoadType symbol)
        {
            if (document == null || loops == null || loops.Count == 0 || forceVectors == null || forceVectors.Count == 0)
                throw new Autodesk.Revit.Exceptions.ArgumentException("An area load needs a document, loops and a force vector.");
            var load = new AreaLoad { TypeId = symbol?.Id ?? ElementId.InvalidElementId, ForceVector1 = forceVectors[0] };
            foreach (CurveLoop loop in loops)
                load.Loops.Add(loop);
            if (forceVectors.Count > 1)
            {
                var curves = new List<Curve>(loops[0]);
                for (int i = 0; i < forceVectors.Count; i++)
                    load.RefPoints.Add(curves[refPointCurveIndexes[i]].GetEndPoint(refPointCurveEnds[i]));
                load.ForceVector2 = forceVectors[1];
                if (forceVectors.Count > 2)
                    load.ForceVector3 = forceVectors[2];
            }
            document.AddElement(load);
            return load;
        }

        /// <summary>A new uniform area load hosted by the analytical surface, over its outer loops.</summary>
        public static AreaLoad Create(Document document, AnalyticalModelSurface hostElement, XYZ forceVector1, AreaLoadType symbol)
        {
            if (document == null || hostElement == null || forceVector1 == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("A hosted area load needs a document, a host and a force vector.");
            document.CheckModifiable();
            var load = new AreaLoad { TypeId = symbol?.Id ?? ElementId.InvalidElementId, ForceVector1 = forceVector1, HostElementId = hostElement.Id };
            foreach (CurveLoop loop in hostElement.GetLoops(AnalyticalLoopType.External))
                load.Loops.Add(loop);
            document.AddElement(load);
            return load;
        }

        /// <summary>
        /// The area the loops enclose (internal units): the vector areas of the loops' polygons are
        /// summed, so a loop running the other way round (an opening) is subtracted.
        /// </summary>
        public double Area
        {
            get
            {
                XYZ sum = XYZ.Zero;
                foreach (CurveLoop loop in Loops)
                {
                    var pts = new List<XYZ>();
                    foreach (Curve c in loop)
                        pts.Add(c.GetEndPoint(0));
                    for (int i = 0; i < pts.Count; i++)
                        sum = sum + pts[i].CrossProduct(pts[(i + 1) % pts.Count]);
                }
                return sum.GetLength() / 2;
            }
        }
    }
}
