// Stand-in for the Revit API (Autodesk.Revit.DB.Group): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A group of elements.</summary>
    public class Group : Element
    {
        /// <summary>The stand-in's way to fill the group.</summary>
        public List<ElementId> MemberIds { get; } = new List<ElementId>();

        public IList<ElementId> GetMemberIds() => new List<ElementId>(MemberIds);
    }
}
