// Stand-in for the Revit API (Autodesk.Revit.DB.PlanViewRange): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>The view range of a plan view: per plane a level and an offset [ft] from it.</summary>
    public class PlanViewRange
    {
        private readonly Dictionary<PlanViewPlane, ElementId> _levels = new Dictionary<PlanViewPlane, ElementId>();
        private readonly Dictionary<PlanViewPlane, double> _offsets = new Dictionary<PlanViewPlane, double>();

        public ElementId GetLevelId(PlanViewPlane plane) => _levels.TryGetValue(plane, out ElementId id) ? id : ElementId.InvalidElementId;

        public void SetLevelId(PlanViewPlane plane, ElementId levelId) => _levels[plane] = levelId;

        public double GetOffset(PlanViewPlane plane) => _offsets.TryGetValue(plane, out double offset) ? offset : 0.0;

        public void SetOffset(PlanViewPlane plane, double offset) => _offsets[plane] = offset;

        internal PlanViewRange Copy()
        {
            var copy = new PlanViewRange();
            foreach (var kv in _levels) copy._levels[kv.Key] = kv.Value;
            foreach (var kv in _offsets) copy._offsets[kv.Key] = kv.Value;
            return copy;
        }
    }
}
