// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.Rebar): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A set of reinforcing bars in a host; the stand-in keeps the layout values it is given.</summary>
    public class Rebar : Element
    {
        private readonly HashSet<int> _solidInViews = new HashSet<int>();

        public ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetHostId() => HostId;

        public RebarLayoutRule LayoutRule { get; set; } = RebarLayoutRule.Single;

        public int NumberOfBarPositions { get; set; } = 1;

        /// <summary>The centerline curves of the first bar.</summary>
        public IList<Curve> CenterlineCurves { get; } = new List<Curve>();

        /// <summary>
        /// The centerline of the bar at the position: the first bar's curves moved along the
        /// distribution path by the position's share of its length.
        /// </summary>
        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius, MultiplanarOption multiplanarOption, int barPositionIndex)
        {
            XYZ offset = XYZ.Zero;
            if (DistributionPath != null && NumberOfBarPositions > 1)
                offset = (DistributionPath.GetEndPoint(1) - DistributionPath.GetEndPoint(0)) * ((double)barPositionIndex / (NumberOfBarPositions - 1));
            Transform move = Transform.CreateTranslation(offset);
            var curves = new List<Curve>();
            foreach (Curve c in CenterlineCurves)
                curves.Add(c.CreateTransformed(move));
            return curves;
        }

        /// <summary>Length of all bars together, in feet.</summary>
        public double TotalLength { get; set; }

        /// <summary>In feet.</summary>
        public double MaxSpacing { get; set; }

        public bool FreeForm { get; set; }

        public bool IsRebarFreeForm() => FreeForm;

        /// <summary>The line the bars are distributed along (from the first to the last bar).</summary>
        public Line DistributionPath { get; set; }

        public RebarShapeDrivenAccessor GetShapeDrivenAccessor() => FreeForm ? null : new RebarShapeDrivenAccessor(DistributionPath);

        public void SetSolidInView(View3D view, bool solid)
        {
            if (solid)
                _solidInViews.Add(view.Id.IntegerValue);
            else
                _solidInViews.Remove(view.Id.IntegerValue);
        }

    }
}
