// Stand-in for the Revit API (Autodesk.Revit.DB.DimensionType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A type of dimensions.</summary>
    public class DimensionType : ElementType
    {
        public DimensionStyleType StyleType { get; set; } = DimensionStyleType.Linear;
    }
}
