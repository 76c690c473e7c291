/*
 * Creates empty metric project documents and adds elements that have only a category set, for the
 * core tests to build on.
 */
using Autodesk.Revit.DB;

namespace BrareRio.Tests.Core
{
    /// <summary>Builds stand-in models for the core tests.</summary>
    internal static class CoreModel
    {
        public static Document NewDocument()
        {
            return new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument(UnitSystem.Metric);
        }

        public static Element AddElement(Document doc, BuiltInCategory category)
        {
            // The element gets no parameters or geometry, only its category.
            var element = new Element { Category = doc.Settings.Categories.get_Item(category) };
            doc.AddElement(element);
            return element;
        }
    }
}
