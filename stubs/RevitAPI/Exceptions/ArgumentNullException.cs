// Stand-in for the Revit API (Autodesk.Revit.Exceptions.ArgumentNullException): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.Exceptions
{
  public class ArgumentNullException : ArgumentException
  {
    public ArgumentNullException() { }
    public ArgumentNullException(string message) : base(message) { }
  }
}
