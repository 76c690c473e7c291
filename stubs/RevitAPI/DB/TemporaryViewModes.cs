// Stand-in for the Revit API (Autodesk.Revit.DB.TemporaryViewModes): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
  /// <summary>The temporary modes active in a view and the caption and colour shown for them.</summary>
  public class TemporaryViewModes
  {
    internal HashSet<TemporaryViewMode> Active { get; } = new HashSet<TemporaryViewMode>();
    public string CustomTitle { get; set; } = string.Empty;
    public Color CustomColor { get; set; }
    public bool IsModeActive(TemporaryViewMode mode) => Active.Contains(mode);
    public void DeactivateAllModes() => Active.Clear();
    public void RemoveCustomization()
    {
      CustomTitle = string.Empty;
      CustomColor = null;
    }
  }
}
