// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.RebarBarType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarBarType : ElementType
    {
        /// <summary>Bar diameter in feet.</summary>
        public double BarDiameter { get; set; }
    }
}
