// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.RebarInSystem): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>The bars of an area or path reinforcement system.</summary>
    public class RebarInSystem : Element
    {
        private readonly HashSet<int> _solidInViews = new HashSet<int>();

        public void SetSolidInView(View3D view, bool solid)
        {
            if (solid)
                _solidInViews.Add(view.Id.IntegerValue);
            else
                _solidInViews.Remove(view.Id.IntegerValue);
        }

    }
}
