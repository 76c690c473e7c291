// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AnalyticalModelStick): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>The analytical model of a line element (beam, column, brace).</summary>
    public class AnalyticalModelStick : AnalyticalModel
    {
        public AnalyticalModelStick(ElementId elementId) : base(elementId)
        {
        }

        /// <summary>
        /// The set system, else the one of the single curve at its start: x along the curve, y
        /// horizontal (global X on a vertical member), z = x × y.
        /// </summary>
        public override Transform GetLocalCoordinateSystem()
        {
            if (LocalCoordinateSystem != null || !IsSingleCurve())
                return LocalCoordinateSystem;
            Transform lcs = GetCurve().ComputeDerivatives(0, true);
            XYZ x = lcs.BasisX.Normalize(), y = XYZ.BasisZ.CrossProduct(x);
            lcs.BasisX = x;
            lcs.BasisY = y.IsZeroLength() ? XYZ.BasisX : y.Normalize();
            lcs.BasisZ = x.CrossProduct(lcs.BasisY);
            return lcs;
        }
    }
}
