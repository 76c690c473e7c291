// Stand-in for the Revit API (Autodesk.Revit.Attributes.RegenerationAttribute): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
            Option = option;
        }

        public RegenerationOption Option { get; }
    }
}
