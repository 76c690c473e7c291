// Stand-in for the Revit API (Autodesk.Revit.DB.ReferenceWithContext): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ReferenceWithContext
  {
    public ReferenceWithContext(Reference reference, double proximity) { m_reference = reference; Proximity = proximity; }
    private readonly Reference m_reference;
    public double Proximity { get; }
    public Reference GetReference() => m_reference;
  }
}
