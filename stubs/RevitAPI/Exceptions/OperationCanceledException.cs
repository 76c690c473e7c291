// Stand-in for the Revit API (Autodesk.Revit.Exceptions.OperationCanceledException): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.Exceptions
{
  public class OperationCanceledException : InvalidOperationException
  {
    public OperationCanceledException() { }
    public OperationCanceledException(string message) : base(message) { }
  }
}
