// Stand-in for the Revit API (Autodesk.Revit.Exceptions.InvalidOperationException): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.Exceptions
{
  public class InvalidOperationException : System.InvalidOperationException
  {
    public InvalidOperationException() { }
    public InvalidOperationException(string message) : base(message) { }
  }
}
