/*
 * Lets the user pick model curves, computes where they cross, and replaces each curve with model
 * lines drawn between consecutive intersection points on it. The curves go into a list for the
 * geometry helper and into a map back to their source elements. The helper's result, keyed by
 * curve, drives both the new lines and the deletion of the originals. All drawing and deletion run
 * inside one transaction that is committed at the end.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using BrareRio.Analysis;
using BrareRio.DBUtils;

using System;
using System.Collections.Generic;
using System.Linq;




namespace BrareRio.Analysis.LoadDivision
{
    [Transaction(TransactionMode.Manual)]
    public sealed class CurveIntersectionTest : AnalysisCommand
    {
        protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Document doc = revit.Application.ActiveUIDocument.Document;


                //
                // Select model curves
                //
                BrareRio.DBUtils.SelectionFilterByClass<ModelCurve> filter = new BrareRio.DBUtils.SelectionFilterByClass<ModelCurve>();

                IList<Reference> refs = null;
                try
                {
                    refs = revit.Application.ActiveUIDocument.Selection.PickObjects(ObjectType.Element, filter, "Pick model curves");
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException e)
                {
                    message = e.Message;
                    return Result.Cancelled;
                }
                Debug.rvt_assert(refs != null);
                if (null == refs) 
                    return Result.Failed;

                // A single curve has nothing to intersect, so the command stops with success and
                // no change.
                if (refs.Count <= 1)
                {
                    return Result.Succeeded;
                }

                //
                // Determine intersections
                //
                Dictionary<Curve, ModelCurve> m_srcCurves = new Dictionary<Curve, ModelCurve>();
                List<Curve> curves = new List<Curve>();
                foreach (Reference r in refs)
                {
                    ModelCurve modelCurve = doc.GetElement(r) as ModelCurve;
                    Curve curve = modelCurve.GeometryCurve;

                    curves.Add(curve);
                    // Maps each geometry curve back to its element, so the original can be deleted
                    // after its replacement lines are drawn.
                    m_srcCurves[curve] = modelCurve;
                }



                // The result maps each curve to a list of parameter values on that curve, which
                // are passed to Evaluate below.
                Dictionary<Curve, List<double>> intsecParams = CurveGeometryHelper.calculateAllIntersections(curves);








                // visual
                Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(doc);
                transaction.Start("Visualization");
                Creator crtr = new BrareRio.DBUtils.Creator(revit.Application, transaction);

                foreach (KeyValuePair<Curve, List<double>> kvp in intsecParams)
                {
                    Curve c = kvp.Key;
                    var parameters = kvp.Value;

                    // A curve with fewer than two parameters yields no segment, but its source
                    // element is still deleted at the end of this iteration.
                    if (parameters.Count >= 2)
                    {
                        List<XYZ> intsecs = new List<XYZ>();
                        foreach (var tr in parameters)
                        {
                            // Passing false means tr is a raw curve parameter, not one normalized
                            // to the range 0 to 1.
                            intsecs.Add(c.Evaluate(tr, false));
                        }



                        // Segments join neighbours in list order: parameters giving points A, B
                        // and C produce lines A–B and B–C, so n points give n−1 lines.
                        for (int i = 0; i < intsecs.Count - 1; i++)
                        {
                            XYZ pt1 = intsecs[i];
                            XYZ pt2 = intsecs[i + 1];


                            crtr.newModelLine(pt1, pt2);

                        }
                    }

                    


                    // The indexer needs each key from the helper to match a curve added to
                    // m_srcCurves; otherwise a KeyNotFoundException reaches the outer catch and
                    // the command returns Failed.
                    doc.Delete(m_srcCurves[c].Id);
                }

                transaction.Commit();

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                message += ex.StackTrace;
                return Result.Failed;
            }
        }
    }
}
