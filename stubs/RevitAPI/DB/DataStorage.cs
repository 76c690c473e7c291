// Stand-in for the Revit API (Autodesk.Revit.DB.DataStorage): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>An element with no geometry that only carries extensible storage.</summary>
  public class DataStorage : Element
  {
    public static DataStorage Create(Document document)
    {
      document.CheckModifiable();
      var storage = new DataStorage();
      document.AddElement(storage);
      return storage;
    }
  }
}
