// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.RebarContainerParameterManager): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
  /// <summary>Parameter values a rebar container overrides for its items.</summary>
  public class RebarContainerParameterManager
  {
    private readonly Dictionary<int, object> m_overrides = new Dictionary<int, object>();
    public void AddOverride(ElementId paramId, double value) => m_overrides[paramId.IntegerValue] = value;
    public void AddOverride(ElementId paramId, int value) => m_overrides[paramId.IntegerValue] = value;
    public void AddOverride(ElementId paramId, string value) => m_overrides[paramId.IntegerValue] = value;
    public void AddOverride(ElementId paramId, ElementId value) => m_overrides[paramId.IntegerValue] = value;
  }
}
