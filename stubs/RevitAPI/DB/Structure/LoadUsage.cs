// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LoadUsage): not Revit's code, written from the add-ins' calls.
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A named usage load combinations can be tagged with.</summary>
    public class LoadUsage : Element
    {
        public static LoadUsage Create(Document document, string name)
        {
            if (document.Elements.OfType<LoadUsage>().Any(u => u.Name == name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use: " + name);
            var usage = new LoadUsage { Name = name };
            document.AddElement(usage);
            return usage;
        }
    }
}
