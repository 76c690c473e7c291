// Stand-in for the Revit API (Autodesk.Revit.UI.PushButtonData): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    /// <summary>A button that runs the command class className of the assembly at assemblyName.</summary>
    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
            : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }

        public string ClassName { get; set; }

        public string AvailabilityClassName { get; set; }

        internal override RibbonItem CreateItem()
        {
            var button = FillButton(new PushButton(Name, AssemblyName, ClassName));
            button.AvailabilityClassName = AvailabilityClassName;
            return button;
        }
    }
}
