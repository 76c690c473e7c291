// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.BoundaryConditions): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A support (boundary condition) element of the analytical model: its host and, for a point support, its point.</summary>
    public class BoundaryConditions : Element
    {
        public ElementId HostElementId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The analytical model the support belongs to, or null.</summary>
        public AnalyticalModel HostElement => Document?.GetElement(HostElementId) as AnalyticalModel;

        /// <summary>The position of a point support.</summary>
        public XYZ Point { get; set; }

        public BoundaryConditionsType BoundaryConditionsType { get; set; } = BoundaryConditionsType.Point;

        public BoundaryConditionsType GetBoundaryConditionsType() => BoundaryConditionsType;

        /// <summary>The curve of a line support.</summary>
        public Curve Curve { get; set; }

        /// <summary>The boundary loops of an area support.</summary>
        public IList<CurveLoop> Loops { get; } = new List<CurveLoop>();

        public IList<CurveLoop> GetLoops() => Loops;

        public Curve GetCurve() => Curve ?? throw new Autodesk.Revit.Exceptions.InvalidOperationException("The support is not a line support.");
    }
}
