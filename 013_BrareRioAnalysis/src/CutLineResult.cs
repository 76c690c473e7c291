/*
 * Cut-line results are ordered by their xi position, so lists of them can be sorted along the
 * line. One subclass carries force and moment components and the other carries reinforcement
 * values, all defaulting to 0, and each result keeps a local Z axis that starts as the global Z
 * basis.
 */
using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    public abstract class CutLineResultBase : System.IComparable
    {
        public double xi;

        /// <summary>
        /// Returns 1 for an argument that is null or not a CutLineResultBase, and compares xi by
        /// exact equality.
        /// </summary>
        public int CompareTo(object obj)
        {
            CutLineResultBase item = obj as CutLineResultBase;
            if (item == null)
            {
                return 1;
            }
            else if (xi < item.xi)
            {
                return -1;
            }
            else if (xi == item.xi)
            {
                return 0;
            }
            return 1;
        }

        public XYZ localZ = XYZ.BasisZ;
    }
    public class CutLineResult : CutLineResultBase
    {
        public double NXI = 0;
        public double NETA = 0;
        public double NXIETA = 0;

        public double VXI = 0;
        public double VETA = 0;

        public double MXI = 0;
        public double META = 0;
        public double MXIETA = 0;
    }
    public class CutLineReinforcementResult : CutLineResultBase
    {
        public double LongitudinalUpperASO = 0;
        public double TransverseUpperASQ = 0;
        public double LongitudinalLowerASU = 0;
        public double TransverseLowerASQ = 0;
        public double TransverseStirrupASS = 0;
    }
}
