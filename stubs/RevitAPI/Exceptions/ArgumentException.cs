// Stand-in for the Revit API (Autodesk.Revit.Exceptions.ArgumentException): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.Exceptions
{
  public class ArgumentException : System.ArgumentException
  {
    public ArgumentException() { }
    public ArgumentException(string message) : base(message) { }
  }
}
