// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AnalyticalModel): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>The analytical model of a physical element, whose id it keeps.</summary>
    public class AnalyticalModel : Element
    {
        private readonly ElementId _elementId;

        public AnalyticalModel(ElementId elementId)
        {
            _elementId = elementId;
        }

        public ElementId GetElementId() => _elementId;

        /// <summary>The curves of the model (a beam or column axis); empty for a point model.</summary>
        public IList<Curve> Curves { get; } = new List<Curve>();

        /// <summary>The point of a point model (isolated foundation), else null.</summary>
        public XYZ Point { get; set; }

        public Transform LocalCoordinateSystem { get; set; }

        public IList<Curve> GetCurves(AnalyticalCurveType curveType) => new List<Curve>(Curves);

        public bool IsSingleCurve() => Curves.Count == 1;

        public Curve GetCurve() => IsSingleCurve() ? Curves[0] : throw new Autodesk.Revit.Exceptions.InvalidOperationException("The model is not a single curve.");

        public bool IsSinglePoint() => Point != null;

        public XYZ GetPoint() => Point ?? throw new Autodesk.Revit.Exceptions.InvalidOperationException("The model is not a single point.");

        public virtual Transform GetLocalCoordinateSystem() => LocalCoordinateSystem;

        /// <summary>A reference to the selected curve of the model, or to its start or end point (GlobalPoint).</summary>
        public Reference GetReference(AnalyticalModelSelector selector)
        {
            Curve curve = selector?.Curve;
            if (curve == null)
                return null;
            var reference = new Reference(this) { GeometryObject = curve };
            if (selector.CurveSelector == AnalyticalCurveSelector.StartPoint)
                reference.GlobalPoint = curve.GetEndPoint(0);
            else if (selector.CurveSelector == AnalyticalCurveSelector.EndPoint)
                reference.GlobalPoint = curve.GetEndPoint(1);
            return reference;
        }

        /// <summary>The local system at the normalized parameter of the single curve, moved to that point.</summary>
        public Transform GetLocalCoordinateSystem(double parameter)
        {
            Transform lcs = GetLocalCoordinateSystem() == null ? Transform.Identity : new Transform(GetLocalCoordinateSystem());
            if (IsSingleCurve())
                lcs.Origin = GetCurve().Evaluate(parameter, true);
            return lcs;
        }
    }
}
