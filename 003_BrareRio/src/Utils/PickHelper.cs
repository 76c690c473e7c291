/*
 * Lets the user pick an edge in the active Revit document and turns it into a geometric Edge or a
 * unit direction vector. The private pickEdge runs the picking loop and hands back the owning
 * element, while the public overloads only add default prompts. pickDirectionByEdge calls it until
 * a straight edge with a non-zero direction is picked. When the parent's geometry yields no edges
 * through the collector, it maps that direction from symbol to instance coordinates. Cancelling
 * the pick returns null from every entry point.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using DBUtils = BrareRio.DBUtils;

namespace BrareRio.Utils
{
  public static class PickHelper
  {
    /// <summary>
    /// Keeps prompting until the picked reference resolves to an Edge, and any pick that resolves
    /// to none restarts the loop. parent is set only on success, so it stays null when the user
    /// cancels.
    /// </summary>
    private static Autodesk.Revit.DB.Edge pickEdge(UIDocument uiDoc, string prompt, out Element parent)
    {
      parent = null;
      Selection sel = uiDoc.Selection;

      try
      {
        while (true)
        {
          // select edge
          Reference r = sel.PickObject(ObjectType.Edge, prompt);
          Element e = uiDoc.Document.GetElement(r);
          Debug.rvt_assert(e != null);

          if (e != null)
          {
            Autodesk.Revit.DB.Edge result =
              e.GetGeometryObjectFromReference(r) as Autodesk.Revit.DB.Edge;

            if (result == null)
            {
              // API: GetGeometryObjectFromReference only works on instances and not for types
              // therefore do it manually
              // convert to an edge...
              String stableRefEdge = r.ConvertToStableRepresentation(uiDoc.Document);

              // References must be computed here, otherwise go.Reference would be null for every
              // collected object and the loop below could never find a match.
              Options op = new Options();
              op.View = uiDoc.Document.ActiveView;
              op.ComputeReferences = true;

              DBUtils.EdgeCollector ptCol = new DBUtils.EdgeCollector();
              ptCol.setConvertFromSymbolToInstanceCoordinates(false);
              IList<GeometryObject> gObs =
                ptCol.collectGeometryObjects(e.get_Geometry(op));

              foreach (var go in gObs)
              {
                if (go == null || go.Reference == null)
                  continue;

                String stableRefGo = go.Reference.ConvertToStableRepresentation(uiDoc.Document);

                // Stable representations are compared as substrings in both directions, so a match
                // counts when either string contains the other, and the first match found wins.
                if (stableRefEdge.Contains(stableRefGo) || stableRefGo.Contains(stableRefEdge))
                {
                  result = go as Autodesk.Revit.DB.Edge;
                  break;
                }
              }
            }

            Debug.rvt_assert(result != null);

            if (result != null)
            {
              parent = e;
              return result;
            }
          }
        }
      }
      catch (Autodesk.Revit.Exceptions.OperationCanceledException) { }

      // Reached only when the user cancels, which leaves the endless loop through
      // OperationCanceledException.
      return null;
    }

    public static Autodesk.Revit.DB.Edge pickEdge(UIDocument uiDoc, string prompt)
    {
      Element parent;
      return pickEdge(uiDoc, prompt, out parent);
    }
    public static Autodesk.Revit.DB.Edge pickEdge(UIDocument uiDoc)
    {
      return pickEdge(uiDoc, "Pick an edge");
    }

    public static XYZ pickDirectionByEdge(UIDocument uiDoc, string prompt)
    {
      XYZ retDir = new XYZ();

      // Selection of a direction by picking its edge.
      Element parent;
      while (true)
      {
        Autodesk.Revit.DB.Edge elm = pickEdge(uiDoc, prompt, out parent);
        // A null edge or parent means the pick was cancelled, so the whole direction pick is
        // abandoned.
        if (parent == null || elm == null)
          return null;

        Autodesk.Revit.DB.Line editLine = elm.AsCurve() as Autodesk.Revit.DB.Line;
        if (editLine != null && !editLine.Direction.IsZeroLength())
        {
          // get the correct direction (if the line has been stretched,
          // the line could have direction (0,0,0).
          retDir = editLine.Direction.Normalize();
          break;
        }
        else
        {
          // Inform the user that (s)he did something wrong
          ResourceProvider rp = PureMgdUtilsResourceMgr.instance().getProvider();
          TaskDialog.Show(rp.GetString("INVALID_LINE"), rp.GetString("CURVE_MUST_BE_STRAIGHT"));
        }
      }

      // Only the parent element is inspected here; its geometry is collected without standalone
      // symbol geometry.
      DBUtils.EdgeCollector eCol = new DBUtils.EdgeCollector();
      eCol.setCollectSymbolGeometryIfStandalone(false);

      Options options = new Options();
      options.ComputeReferences = false;
      options.DetailLevel = ViewDetailLevel.Fine;

      GeometryElement geomForSymbolToInstTransform = parent.get_Geometry(options);
      IList<GeometryObject> gObsSymbol = eCol.collectGeometryObjects(geomForSymbolToInstTransform);
      // An empty collection is taken to mean the direction is still in symbol coordinates. For
      // example, zero objects sets symbolFound to true and the direction is transformed. OfVector
      // ignores the translation, and the result is renormalized so any scaling cannot change its
      // length.
      bool symbolFound = gObsSymbol.Count == 0;
      if (symbolFound)
      {
        Transform transSymbolToInstance =
          DBUtils.ElementGeometry.getSymbolToInstanceTransformation(geomForSymbolToInstTransform); // because symbol
        retDir = transSymbolToInstance.OfVector(retDir).Normalize();
      }

      return retDir;
    }

    public static XYZ pickDirectionByEdge(UIDocument uiDoc)
    {
      return pickDirectionByEdge(uiDoc, "Pick a line edge");
    }
  }
}
