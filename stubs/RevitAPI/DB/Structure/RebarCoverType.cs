// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.RebarCoverType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A named rebar cover distance.</summary>
    public class RebarCoverType : ElementType
    {
        public double CoverDistance { get; set; }
    }
}
