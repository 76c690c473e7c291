// Stand-in for the Revit API (Autodesk.Revit.DB.ModelLine): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A model curve whose curve is a line.</summary>
    public class ModelLine : ModelCurve
    {
        public ModelLine(Line line, SketchPlane sketchPlane) : base(line, sketchPlane) { }
    }
}
