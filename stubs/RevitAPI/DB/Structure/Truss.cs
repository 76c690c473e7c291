// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.Truss): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    public class Truss : Element
    {
        public List<ElementId> MemberIds { get; } = new List<ElementId>();

        public ICollection<ElementId> Members => new List<ElementId>(MemberIds);
    }
}
