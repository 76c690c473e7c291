// Stand-in for the Revit API (Autodesk.Revit.DB.ViewPlan): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ViewPlan : View
  {
    public Level GenLevel { get; set; }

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
