// Stand-in for the Revit API (Autodesk.Revit.Exceptions.InvalidObjectException): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.Exceptions
{
  public class InvalidObjectException : InvalidOperationException
  {
    public InvalidObjectException() { }
    public InvalidObjectException(string message) : base(message) { }
  }
}
