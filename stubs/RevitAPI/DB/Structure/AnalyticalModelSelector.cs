// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AnalyticalModelSelector): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>Picks a curve of an analytical model, or one of its ends.</summary>
    public class AnalyticalModelSelector
    {
        public AnalyticalModelSelector(Curve curve) : this(curve, AnalyticalCurveSelector.WholeCurve) { }

        public AnalyticalModelSelector(Curve curve, AnalyticalCurveSelector selector)
        {
            Curve = curve;
            CurveSelector = selector;
        }

        internal Curve Curve { get; }

        public AnalyticalCurveSelector CurveSelector { get; set; }
    }
}
