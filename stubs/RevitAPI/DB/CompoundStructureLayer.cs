// Stand-in for the Revit API (Autodesk.Revit.DB.CompoundStructureLayer): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>One layer of a compound structure: its width and function.</summary>
    public class CompoundStructureLayer
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width;
            Function = function;
            MaterialId = materialId;
        }

        public double Width { get; set; }

        public MaterialFunctionAssignment Function { get; set; }

        public ElementId MaterialId { get; set; }
    }
}
