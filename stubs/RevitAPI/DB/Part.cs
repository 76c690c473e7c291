// Stand-in for the Revit API (Autodesk.Revit.DB.Part): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A part made from other elements (or parts).</summary>
    public class Part : Element
    {
        /// <summary>The stand-in's way to say what the part was made from.</summary>
        public List<LinkElementId> SourceElementIds { get; } = new List<LinkElementId>();

        public ICollection<LinkElementId> GetSourceElementIds() => new List<LinkElementId>(SourceElementIds);
    }
}
