// Stand-in for the Revit API (Autodesk.Revit.DB.WorksharingUtils): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public static class WorksharingUtils
    {
        /// <summary>The stand-in has no central model: nobody owns or has changed the element.</summary>
        public static WorksharingTooltipInfo GetWorksharingTooltipInfo(Document document, ElementId elementId)
        {
            if (document?.GetElement(elementId) == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The document has no element " + elementId + ".");
            return new WorksharingTooltipInfo();
        }
    }
}
