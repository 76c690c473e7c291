// Stand-in for the Revit API (Autodesk.Revit.DB.UndoOperation): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum UndoOperation
    {
        TransactionCommitted,
        TransactionUndone,
        TransactionRedone,
        TransactionGroupRolledBack,
    }
}
