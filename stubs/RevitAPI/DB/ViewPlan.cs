// Stand-in for the Revit API (Autodesk.Revit.DB.ViewPlan): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ViewPlan : View
  {
    public Level GenLevel { get; set; }

    public ElementId UnderlayBaseLevelId { get; private set; } = ElementId.InvalidElementId;
    public ElementId UnderlayTopLevelId { get; private set; } = ElementId.InvalidElementId;
    public UnderlayOrientation UnderlayOrientation { get; private set; } = UnderlayOrientation.LookingDown;

    public void SetUnderlayRange(ElementId baseLevelId, ElementId topLevelId)
    {
      UnderlayBaseLevelId = baseLevelId;
      UnderlayTopLevelId = topLevelId;
    }

    public void SetUnderlayOrientation(UnderlayOrientation orientation) => UnderlayOrientation = orientation;

    private PlanViewRange _viewRange;

    /// <summary>A copy of the view's range; a new view's range is 0 (cut 4 ft, top 7.5 ft, bottom and depth 0) from its level.</summary>
    public PlanViewRange GetViewRange()
    {
      if (_viewRange == null)
      {
        _viewRange = new PlanViewRange();
        foreach (PlanViewPlane plane in Enum.GetValues(typeof(PlanViewPlane)))
          _viewRange.SetLevelId(plane, LevelId);
        _viewRange.SetOffset(PlanViewPlane.TopClipPlane, 7.5);
        _viewRange.SetOffset(PlanViewPlane.CutPlane, 4.0);
      }
      return _viewRange.Copy();
    }

    /// <summary>
    /// The planes that break the order of a range on one level: top above or at the cut, cut
    /// above or at the bottom, bottom above or at the view depth. Planes on different levels are
    /// not compared. Empty for a valid range.
    /// </summary>
    public IList<PlanViewPlane> CheckPlanViewRangeValidity(PlanViewRange range)
    {
      var invalid = new List<PlanViewPlane>();
      PlanViewPlane[] order = { PlanViewPlane.TopClipPlane, PlanViewPlane.CutPlane, PlanViewPlane.BottomClipPlane, PlanViewPlane.ViewDepthPlane };
      for (int i = 0; i + 1 < order.Length; i++)
      {
        if (range.GetLevelId(order[i]) == range.GetLevelId(order[i + 1]) && range.GetOffset(order[i]) < range.GetOffset(order[i + 1]))
          invalid.Add(order[i]);
      }
      return invalid;
    }

    public void SetViewRange(PlanViewRange range)
    {
      if (CheckPlanViewRangeValidity(range).Count > 0)
        throw new Autodesk.Revit.Exceptions.ArgumentException("The view range is not valid.");
      _viewRange = range.Copy();
    }

    /// <summary>A new plan view of the level, of the given view family type, added to the document.</summary>
    public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
    {
      if (!(document.GetElement(levelId) is Level level))
        throw new Autodesk.Revit.Exceptions.ArgumentException("levelId is not a level.");
      document.CheckModifiable();
      var view = new ViewPlan { TypeId = viewFamilyTypeId, Name = level.Name, GenLevel = level, LevelId = levelId, ViewDirection = XYZ.BasisZ };
      document.AddElement(view);
      return view;
    }
  }
}
