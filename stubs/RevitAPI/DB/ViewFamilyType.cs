// Stand-in for the Revit API (Autodesk.Revit.DB.ViewFamilyType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A type of views of one view family.</summary>
    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; set; } = ViewFamily.Invalid;

        /// <summary>The direction plan views of this type look (plan families only).</summary>
        public PlanViewDirection PlanViewDirection { get; set; } = PlanViewDirection.Down;

        /// <summary>The template new views of this type get; invalid for none.</summary>
        public ElementId DefaultTemplateId { get; set; } = ElementId.InvalidElementId;
    }
}
