// Stand-in for the Revit API (Autodesk.Revit.Attributes.TransactionAttribute): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }
}
