// Stand-in for the Revit API (Autodesk.Revit.DB.CurveLoop): not Revit's code, written from the add-ins' calls.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class CurveLoop : IEnumerable<Curve>
    {
        private List<Curve> _curves = new List<Curve>();

        public void Append(Curve curve) => _curves.Add(curve);

        public int NumberOfCurves() => _curves.Count;

        public CurveLoopIterator GetCurveLoopIterator() => new CurveLoopIterator(_curves);

        /// <summary>Reverses the order of the curves and each curve's direction.</summary>
        public void Flip()
        {
            List<Curve> flipped = new List<Curve>();
            for (int i = _curves.Count - 1; i >= 0; i--)
                flipped.Add(_curves[i].CreateReversed());
            _curves = flipped;
        }

        /// <summary>Open unless each curve ends where the next (the last: the first) starts.</summary>
        public bool IsOpen()
        {
            if (_curves.Count == 0) return true;
            for (int i = 0; i < _curves.Count; i++)
                if (!_curves[i].GetEndPoint(1).IsAlmostEqualTo(_curves[(i + 1) % _curves.Count].GetEndPoint(0), 1.0e-6)) return true;
            return false;
        }

        /// <summary>Counterclockwise seen from the tip of the normal: the loop's signed area along it is positive.</summary>
        public bool IsCounterclockwise(XYZ normal) => newellNormal().DotProduct(normal) > 0.0;

        /// <summary>The plane of a planar loop; throws for a loop that is not planar.</summary>
        public Plane GetPlane()
        {
            List<XYZ> points = tessellation();
            XYZ n = newellNormal();
            if (points.Count < 3 || n.GetLength() < 1.0e-12)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The curve loop is not planar.");
            n = n.Normalize();
            foreach (XYZ p in points)
                if (System.Math.Abs((p - points[0]).DotProduct(n)) > 1.0e-6)
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("The curve loop is not planar.");
            return Plane.CreateByNormalAndOrigin(n, points[0]);
        }

        private List<XYZ> tessellation()
        {
            List<XYZ> points = new List<XYZ>();
            foreach (Curve c in _curves)
            {
                IList<XYZ> t = c.Tessellate();
                for (int i = 0; i < t.Count - 1; i++) points.Add(t[i]);
            }
            return points;
        }

        /// <summary>Twice the loop's vector area (Newell's method).</summary>
        private XYZ newellNormal()
        {
            List<XYZ> pts = tessellation();
            XYZ sum = XYZ.Zero;
            for (int i = 0; i < pts.Count; i++)
                sum = sum + pts[i].CrossProduct(pts[(i + 1) % pts.Count]);
            return sum;
        }

        /// <summary>True while the loop is usable (always, in this stand-in).</summary>
        public bool IsValidObject => true;

        /// <summary>True when the loop lies in a plane.</summary>
        public bool HasPlane()
        {
            try
            {
                GetPlane();
                return true;
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// A closed loop of lines moved by offset within the plane of the normal, each line to the
        /// side of its direction crossed with the normal; the new corners are where the moved
        /// neighbours meet. Throws for other curves, an open loop or parallel neighbours.
        /// </summary>
        public static CurveLoop CreateViaOffset(CurveLoop original, double offset, XYZ normal)
        {
            var lines = new List<Line>();
            foreach (Curve c in original)
            {
                if (!(c is Line l))
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("Only loops of lines can be offset.");
                lines.Add(l);
            }
            if (lines.Count < 3 || original.IsOpen())
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The curve loop is open.");
            XYZ n = normal.Normalize();
            int count = lines.Count;
            var corners = new XYZ[count];
            for (int i = 0; i < count; i++)
            {
                Line a = lines[(i + count - 1) % count], b = lines[i];
                XYZ da = a.Direction, db = b.Direction;
                XYZ pa = a.GetEndPoint(0) + da.CrossProduct(n) * offset, pb = b.GetEndPoint(0) + db.CrossProduct(n) * offset;
                double denom = da.CrossProduct(db).DotProduct(n);
                if (System.Math.Abs(denom) < 1.0e-9)
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("Neighbouring lines are parallel.");
                double t = (pb - pa).CrossProduct(db).DotProduct(n) / denom;
                corners[i] = pa + da * t;
            }
            var loop = new CurveLoop();
            for (int i = 0; i < count; i++)
                loop.Append(Line.CreateBound(corners[i], corners[(i + 1) % count]));
            return loop;
        }

        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (Curve curve in curves)
                loop.Append(curve);
            return loop;
        }
    }
}
