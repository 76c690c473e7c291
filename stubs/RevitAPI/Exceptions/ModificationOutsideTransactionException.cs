// Stand-in for the Revit API (Autodesk.Revit.Exceptions.ModificationOutsideTransactionException): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.Exceptions
{
  public class ModificationOutsideTransactionException : InvalidOperationException
  {
    public ModificationOutsideTransactionException() { }
    public ModificationOutsideTransactionException(string message) : base(message) { }
  }
}
