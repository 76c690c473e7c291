// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AreaLoad): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>An area load element: its loops, the forces at up to three reference points.</summary>
    public class AreaLoad : LoadBase
    {
        public IList<CurveLoop> Loops { get; } = new List<CurveLoop>();

        public IList<CurveLoop> GetLoops() => new List<CurveLoop>(Loops);

        /// <summary>The reference points of a varying load (none for a uniform one).</summary>
        public IList<XYZ> RefPoints { get; } = new List<XYZ>();

        public int NumRefPoints => RefPoints.Count;

        public XYZ GetRefPoint(int index) => RefPoints[index];

        public XYZ ForceVector1 { get; set; } = XYZ.Zero;

        public XYZ ForceVector2 { get; set; } = XYZ.Zero;

        public XYZ ForceVector3 { get; set; } = XYZ.Zero;

        public bool IsProjected { get; set; }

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
