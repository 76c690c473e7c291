// Stand-in for the Revit API (Autodesk.Revit.DB.TextNote): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A text in a view, with its position and leaders.</summary>
    public class TextNote : Element
    {
        public string Text { get; set; } = "";

        public XYZ Coord { get; set; } = XYZ.Zero;

        /// <summary>The stand-in's way to give the note leaders.</summary>
        public List<Leader> Leaders { get; } = new List<Leader>();

        public IList<Leader> GetLeaders() => new List<Leader>(Leaders);
    }
}
