// Stand-in for the Revit API (Autodesk.Revit.UI.PushButton): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    /// <summary>A ribbon button bound to a command class in a command assembly.</summary>
    public class PushButton : RibbonButton
    {
        public PushButton(string name, string assemblyName, string className)
            : base(name)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }

        public string ClassName { get; }

        public string AvailabilityClassName { get; set; }
    }
}
