// Stand-in for the Revit API (Autodesk.Revit.Exceptions.ArgumentOutOfRangeException): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.Exceptions
{
  public class ArgumentOutOfRangeException : ArgumentException
  {
    public ArgumentOutOfRangeException() { }
    public ArgumentOutOfRangeException(string message) : base(message) { }
  }
}
