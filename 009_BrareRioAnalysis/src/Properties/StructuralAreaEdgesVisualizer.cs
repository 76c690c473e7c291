/*
 * Highlights chosen analytical edges of the selected elements through one visualization manager
 * held in a static field. initialize must run first: it builds the manager and creates its display
 * styles in a committed transaction, and until then highlightEdgesInSelection draws nothing. Each
 * highlight call clears earlier output, resolves the reference strings against each selected
 * element's analytical model, and draws every matching edge or curve.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using Autodesk.Revit.UI;

using BrareRio.DBUtils;


namespace BrareRio.Analysis.Properties
{
  public static class StructuralAreaEdgesVisualizer
  {
     private static BrareRio.Revit.VisualizationFramework.AvfAnalyticalManager m_avf;
    
     public static void initialize(Autodesk.Revit.UI.UIDocument uidoc)
     {
       if (uidoc == null)
          return;

      m_avf = new BrareRio.Revit.VisualizationFramework.AvfAnalyticalManager(uidoc.Document);
      using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(uidoc.Document, "Create display styles"))
      {
        trans.Start();
        m_avf.createDefaultDisplayStyles();
        trans.Commit();      
      }
      
    }
    
    public static void clear(Autodesk.Revit.UI.UIDocument uidoc)
    {
      if (m_avf != null)
        m_avf.clear();
      uidoc.RefreshActiveView();
    }

    public static void highlightEdgesInSelection(Autodesk.Revit.UI.UIDocument uidoc, List<string> stable_representations)
    {
      if (uidoc == null || m_avf == null)
        return;

      m_avf.clear();
      List<Autodesk.Revit.DB.Curve> curves = new List<Autodesk.Revit.DB.Curve>();

      var eids = uidoc.Selection.GetElementIds();
      foreach (Autodesk.Revit.DB.ElementId eid in eids)
      {

        Element elem = BrareRio.DBUtils.DocumentHelper.getElement(uidoc.Document, eid);
        if (elem == null) continue;

        // Falls back to the element itself when it is an analytical model; elements with neither
        // are skipped.
        AnalyticalModel am = elem.GetAnalyticalModel();
        if (am == null)
            am = elem as AnalyticalModel;
        if (am == null)
            continue;

        try
        {
            foreach (string stable_representation in stable_representations)
            {
                // Strings that fail to parse or resolve are skipped, and an exception abandons the
                // remaining strings for this element only.
                Reference refr = Reference.ParseFromStableRepresentation(uidoc.Document, stable_representation);
                if (refr == null)
                    continue;

                GeometryObject geo = am.GetGeometryObjectFromReference(refr);
                if (geo == null)
                    continue;

                if (geo is Autodesk.Revit.DB.Edge)
                {
                    Autodesk.Revit.DB.Edge e = (geo as Autodesk.Revit.DB.Edge);
                    curves.Add(e.AsCurve());
                }
                else if (geo is Autodesk.Revit.DB.Curve)
                    curves.Add(geo as Autodesk.Revit.DB.Curve);
            }
        }
        catch (Exception) { }
      }

      if (curves.Count > 0)
      {
        foreach (var curve in curves)
          m_avf.createInSpatialField(curve);

        // The transaction exists only so Regenerate can run, and it is rolled back so nothing is
        // committed.
        using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(uidoc.Document, "Empty Transaction"))
        {
          trans.Start();
          uidoc.Document.Regenerate();
          trans.RollBack();
        }
      }

    }
  }
}
