// Stand-in for the Revit API (Autodesk.Revit.UI.DockablePaneId): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.UI
{
    /// <summary>The id of a dockable pane: a Guid the add-in chooses.</summary>
    public class DockablePaneId
    {
        public DockablePaneId(Guid value) { Guid = value; }

        public Guid Guid { get; }

        public override bool Equals(object obj) => obj is DockablePaneId other && other.Guid == Guid;

        public override int GetHashCode() => Guid.GetHashCode();
    }
}
