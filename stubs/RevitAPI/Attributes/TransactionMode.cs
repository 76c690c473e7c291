// Stand-in for the Revit API (Autodesk.Revit.Attributes.TransactionMode, RegenerationOption): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual = 1,
        ReadOnly = 2
    }

    public enum RegenerationOption
    {
        Manual = 1
    }
}
