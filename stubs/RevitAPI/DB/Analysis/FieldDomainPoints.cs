// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.FieldDomainPoints): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Analysis
{
  public abstract class FieldDomainPoints
  {
    public abstract int Count { get; }
  }
}
