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

        /// <summary>Reverses the order of the curves and each curve's direction.</summary>
        public void Flip()
        {
            List<Curve> flipped = new List<Curve>();
            for (int i = _curves.Count - 1; i >= 0; i--)
                flipped.Add(_curves[i].CreateReversed());
            _curves = flipped;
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
