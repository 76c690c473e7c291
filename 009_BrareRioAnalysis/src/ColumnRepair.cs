/*
 * Aligns a stack of analytical column models so that each lower column's top meets the bottom of
 * the column above it. AlignAnalyticalModelColumns resolves the ids, requires at least two
 * single-curve columns and sorts them top-down by the height of their top end point. It then runs
 * two steps in separate transactions: first clearing manual adjustments or force-defined extension
 * settings, then shifting each lower column's top offset. The command applies this to the current
 * column selection.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

using UI = Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
  public static class ColumnRepair
  {
    #region Internal ElementAPI methods

    /// <summary>
    /// Runs in one transaction. An id that is not a column throws before Commit, so nothing from
    /// this pass is committed and false is returned. If Start does not report Started, nothing
    /// changes and true is returned.
    /// </summary>
    static bool ResetSubjacentColumnManualAdjustment(IEnumerable<ElementId> analyticals, Document doc)
    {
      bool ret = true;
      try
      {
        using (Transaction transact = new Transaction(doc, "Reset Analytical Model"))
        {
          if (transact.Start() == TransactionStatus.Started)
          {
            foreach (var id in analyticals)
            {
              var column = doc.GetElement(id) as AnalyticalModelColumn;

              if (column == null)
              {
                throw new Exception("Element is not a AnalyticalModelColumn");
              }

              var reset_manual_adjustment = column.IsManuallyAdjusted();
              // A manually adjusted column is only reset; the rigid-bond branch applies only to
              // columns that are not manually adjusted.
              if (reset_manual_adjustment)
              {
                reset_manual_adjustment = column.ResetManualAdjustment();
              }

              else if (column.TopExtension == StickElementExtension.DefinedByForce && column.TopExtensionMethod != AnalyticalAlignmentMethod.RigidBond)
              {
                column.TopExtensionMethod = AnalyticalAlignmentMethod.RigidBond;

                column.SetOffset(AnalyticalElementSelector.EndOrTop, XYZ.Zero);
              }
            }
            transact.Commit();
          }
        }
      }
      catch (Exception)
      {
        ret = false;
      }
      return ret;
    }

    /// <summary>
    /// Expects ids ordered top-down, so each column is compared with the one just above it, which
    /// is the previous item in the sequence.
    /// </summary>
    static bool AlignSubjacentColumn(IEnumerable<ElementId> analyticals, Document doc)
    {
      bool ret = true;
      try
      {
        using (Transaction transact = new Transaction(doc, "Reset Analytical Model"))
        {
          if (transact.Start() == TransactionStatus.Started)
          {
            // The first, highest column is never moved and serves as the anchor for the rest.
            var previous_column = doc.GetElement(analyticals.First()) as AnalyticalModelColumn;
            if (previous_column == null)
            {
              throw new Exception("Element is not a AnalyticalModelColumn");
            }

            if (!previous_column.IsSingleCurve())
            {
              throw new Exception("AnalyticalModelColumn is not a single curve");
            }

            foreach (var id in analyticals.Skip(1))
            {
              var column = doc.GetElement(id) as AnalyticalModelColumn;

              if (column == null)
              {
                throw new Exception("Element is not a AnalyticalModelColumn");
              }

              if (!column.IsSingleCurve())
              {
                throw new Exception("AnalyticalModelColumn is not a single curve");
              }

              var previous_curve = previous_column.GetCurve();
              var previous_start = previous_curve.GetEndPoint(0);
              var current_curve = column.GetCurve();
              var current_end = current_curve.GetEndPoint(1);

              if (!current_end.IsAlmostEqualTo(previous_start))
              {
                // Example: if the upper column starts at Z 3.0 and this column ends at Z 2.8, the
                // vector (0,0,0.2) is added to its current top offset, lifting its end to meet the
                // upper start.
                var vect = previous_start.Subtract(current_end);
                var cur_offset = column.GetOffset(AnalyticalElementSelector.EndOrTop);
                var new_offset = cur_offset.Add(vect);

                column.SetOffset(AnalyticalElementSelector.EndOrTop, new_offset);
              }

              previous_column = column;
            }
            transact.Commit();
          }
        }
      }
      catch (Exception)
      {
        ret = false;
      }

      return ret;
    }
    #endregion

    #region Public ElementAPI methods
    public static bool AlignAnalyticalModelColumns(List<ElementId> columnIds, Document doc)
    {
      // at least 2 elements are required for align functions to work
      if (columnIds.Count < 2)
      {
        return false;
      }

      var columns = new List<AnalyticalModelColumn>(columnIds.Count);
      foreach (var id in columnIds)
      {
        var elem = doc.GetElement(id);
        // Stopping here leaves columns shorter than columnIds, so the count check below returns
        // false.
        if (elem == null) { break; } // something went wrong

        // Element API can return two types of analytical models: AnalyticalModelColumn or
        // GenericAnalyticalModel, for Columns both are acceptable
        var column = (elem as AnalyticalModelColumn) 
            ?? elem.GetAnalyticalModel() as AnalyticalModelColumn;
        
        if (column != null && column.IsSingleCurve())
        {
          columns.Add(column);
        }
      }

      // Duplicate ids still pass this check, because each copy resolves to a column.
      if (columns.Count != columnIds.Count)
      {
        // something either failed to be cast (should not happen) or the model is invalid
        // because it is not a single curve
        return false;
      }

      // Comparing s2 with s1 sorts in descending order, highest top end point first.
      columns.Sort((s1, s2) => s2.GetCurve().GetEndPoint(1).Z.CompareTo(
                                s1.GetCurve().GetEndPoint(1).Z));

      // organize the column ids into a sorted list
      var sortedColumnIds = new List<ElementId>(columnIds.Count);
      var last_column_id = ElementId.InvalidElementId; // main aim of this is to filter equal ids
      foreach (var col in columns)
      {
        // An id is dropped only when it equals the id just before it.
        if (col.Id != last_column_id)
        {
          sortedColumnIds.Add(col.Id);
        }

        last_column_id = col.Id;
      }

      // Alignment runs only after the reset succeeds, and the reset transaction is already
      // committed if alignment then fails.
      var success = ResetSubjacentColumnManualAdjustment(sortedColumnIds, doc);

      if (success)
      {
        success = AlignSubjacentColumn(sortedColumnIds, doc);
      }

      return success;
    }
    #endregion
  }

  [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
  public class AlignAnalyticalModelColumns : AnalysisCommand
  {
    protected override Autodesk.Revit.UI.Result subExecute(Autodesk.Revit.UI.ExternalCommandData cmdData, ref string message, Autodesk.Revit.DB.ElementSet element_set)
    {
      var columns = SelectionHelper.GetSelectedColumns(cmdData.Application.ActiveUIDocument);

      // An empty selection cancels the command without touching the document.
      if (columns.Count == 0)
      {
        return Autodesk.Revit.UI.Result.Cancelled;
      }

      // The boolean from the alignment is not used, and Succeeded is returned either way.
      ColumnRepair.AlignAnalyticalModelColumns(columns, cmdData.Application.ActiveUIDocument.Document);
      return Autodesk.Revit.UI.Result.Succeeded;
    }
  }
}
