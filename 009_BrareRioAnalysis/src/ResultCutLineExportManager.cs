/*
 * Turns model curves used as result cut lines into post-type geometric axes numbered C001, C002
 * and so on. One lazily created instance holds the current document, a property manager and a
 * sorted set of numbers already handed out. Init has to run first for each document, since it sets
 * these and restarts the numbering. Each createExportables call takes the number after the largest
 * used one and builds a straight, circular or arc axis. It then applies the group and designation
 * from the curve's cut line properties.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using Debug = BrareRio.Debug;
using Properties = BrareRio.Analysis.Properties;
using System.Linq;
using System;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
   /// <summary>
   /// Exports result cut lines (model curves) as numbered post axes.
   /// </summary>
   internal class ResultCutLineExportManager
   {
      // --------------------------------------------------------------------------------------------------------
      private static ResultCutLineExportManager _instance;
      /// <summary>
      /// Created on first access and reused afterwards, so state set by Init persists across calls.
      /// </summary>
      public static ResultCutLineExportManager Instance
      {
         get {
            return _instance ?? (_instance = new ResultCutLineExportManager());
         }
      }

      /// <summary>
      /// Set to private to enforce Singleton-Pattern (access via Instance-Property)
      /// </summary>
      private ResultCutLineExportManager() { }

      public void Init(Document doc, Properties.PropertyManager propertyManager)
      {
         // A null document throws, while a null property manager is replaced by a new one for the
         // document. Clearing the set restarts numbering at 1.
         _currentDoc = doc ?? throw new System.ArgumentNullException(nameof(doc));
         _propertyManager = propertyManager ?? new Properties.PropertyManager(doc);
         _knownCutLineNumbers.Clear();
      }

      private Document _currentDoc;
      private Properties.PropertyManager _propertyManager;
      // we try to register the numbers as fast as possible here, as on a "reset" (i. e. "Check Model Quality Checker")
      // this method can be called thousands of times in a second
      // as such need to have a quick HashSet to prevent stacking too much data

      private SortedSet<int> _knownCutLineNumbers = new SortedSet<int>();

      /// <summary>
      /// Accepts every curve; the argument is not inspected.
      /// </summary>
      public bool Acknowledge(ModelCurve resultCutCurve)
      {
          return true;
      }

      public IList<IExportable> createExportables(ModelCurve result_cut_modelcurve)
      {
         List<IExportable> export_objects = new List<IExportable>();

         Curve curve = result_cut_modelcurve?.GeometryCurve;
         // Until Init has provided a document and property manager, every call returns an empty
         // list.
         if (curve == null || _currentDoc == null || _propertyManager == null) {
            return export_objects;
         }

         // Documents are compared by title only; a curve from a document with another title is
         // rejected and logged as critical.
         if (result_cut_modelcurve.Document.Title != _currentDoc.Title) {
             Debug.rvt_assert(false, "ResultCutLineExportManager is used before correctly initialized!");
             Application.Instance.logCritical("ResultCutLineExportManager is used before correctly initialized!");
             return export_objects;
         }

         try {
            // Missing or differently typed properties fall back to a default-constructed property
            // object.
            Properties.ESResultCutLineProperties useProperties = _propertyManager.getProperties(result_cut_modelcurve) as Properties.ESResultCutLineProperties 
                                                                 ?? new Properties.ESResultCutLineProperties(); // To make sure that defaults are there.

               // LastOrDefault on the sorted set gives the largest number, or 0 when empty, so
               // numbering continues above the maximum; e.g. {1, 2, 5} gives 6.
               int nextCutLineNumber = _knownCutLineNumbers.LastOrDefault() + 1;
               Debug.rvt_assert(nextCutLineNumber < 999, "Create Exportables: Result Cut Line id number excceeds bound!");

               // Add returns false only for a number already present; that case is logged, but the
               // number is still used.
               if (!_knownCutLineNumbers.Add(nextCutLineNumber)) {
                  Application.Instance.logError("ResultCutLineExportManager: Identifier for result cut line is already used.");
               }

               // Below 999 the id is three zero-padded digits, e.g. 7 gives C007. From 999 on a T
               // prefix with at least three uppercase hex digits is used, e.g. 999 gives T3E7.
               string identifier = nextCutLineNumber < 999 
                  ? string.Format("C{0:000}", nextCutLineNumber) 
                  : string.Format("T{0:X3}", nextCutLineNumber); 

               GeometricAxis axis = null;
               
               if (curve is Line) {
                  Line crv = curve as Line;
                  axis = GeometricAxis.FromStraight(result_cut_modelcurve, identifier, crv.GetEndPoint(0), crv.GetEndPoint(1));
               } else if (curve is Arc) {
                  Arc crv = curve as Arc;
                  // Full circles keep the arc's own normal, while the grid export always uses the
                  // Z axis.
                  if (CurveGeometryHelper.isCircle(crv)) {
                     axis = GeometricAxis.FromCircle(result_cut_modelcurve, identifier, crv.Center, crv.Normal, crv.Radius);
                  } else {
                     axis = GeometricAxis.FromArc(result_cut_modelcurve, identifier, crv.GetEndPoint(0), crv.GetEndPoint(1), crv.Center);
                  }
               }

               // Curves that are neither lines nor arcs produce no axis, yet their number stays
               // consumed.
               if (axis != null) {
                  axis.AxisType = GeometricAxis.AxisTypeValue.POST;
                  // The group id is only set when positive; otherwise Id2 keeps its default.
                  if (useProperties.PrimaryGroup > 0) 
                  {
                     axis.Id2 = useProperties.PrimaryGroup;
                  }
                  axis.Title = useProperties.Designation;

                  export_objects.Add(axis);
               }
         } catch (Exception) {
            // Any failure discards partial output and returns an empty list without logging.
            export_objects.Clear();
         }
         return export_objects;
      }
      // --------------------------------------------------------------------------------------------------------
   }
}
