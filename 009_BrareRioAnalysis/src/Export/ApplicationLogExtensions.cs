using Autodesk.Revit.DB;

namespace BrareRio
{
    /// <summary>
    /// The log calls that name the element a message is about.
    /// </summary>
    public static class ApplicationLogExtensions
    {
        public static void logWarning(this Application app, string message, Element element)
            => app.logWarning(withElement(message, element));

        public static void logMessage(this Application app, string message, Element element)
            => app.logMessage(withElement(message, element));

        private static string withElement(string message, Element element)
            => element == null ? message : message + " (element " + element.Id + ")";
    }
}
