/*
 * Asks the user to pick an existing area load and then several model curves, chains those curves
 * into one CurveLoop, and creates a new area load on that loop using the picked load's type. The
 * picked load is read only for its type, not for its geometry or values. Picking fewer than two
 * curves ends the command as Succeeded without touching the model. Any exception is reported
 * through message, with its stack trace, as Failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

using Autodesk.Revit.UI;

using Autodesk.Revit.DB; // temporary usage
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection; // temporary useage
using Autodesk.Revit.Attributes;

namespace BrareRio.Analysis.LoadDivision
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so the creation step below
    /// starts and commits its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public sealed class AreaLoadCreationTestCmd : AnalysisCommand
    {
        protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Document doc = revit.Application.ActiveUIDocument.Document;
                //
                // Pick an area load
                //


                Reference refAreaLoad = null;
                try
                {
                    // `SelectionFilterByClass` optimizes selection performance and enables rubber-band-selection
                    BrareRio.DBUtils.SelectionFilterByClass<AreaLoad> filter = new BrareRio.DBUtils.SelectionFilterByClass<AreaLoad>();
                    // Pressing Escape during this pick raises OperationCanceledException, which
                    // maps to Cancelled without setting message.
                    refAreaLoad = revit.Application.ActiveUIDocument.Selection.PickObject(ObjectType.Element, filter, "Pick area load");
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    return Result.Cancelled;
                }
                Debug.rvt_assert(refAreaLoad != null);
                if (null == refAreaLoad)
                    return Result.Failed;



                //
                // Select model curves
                //
                BrareRio.DBUtils.SelectionFilterByClass<ModelCurve> filter2 = new BrareRio.DBUtils.SelectionFilterByClass<ModelCurve>();

                IList<Reference> refs = null;
                try
                {
                    refs = revit.Application.ActiveUIDocument.Selection.PickObjects(ObjectType.Element, filter2, "Pick model curves");
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException e)
                {
                    message = e.Message;
                    return Result.Cancelled;
                }
                Debug.rvt_assert(refs != null);
                if (null == refs)
                    return Result.Failed;

                // Zero or one curve cannot form the loop, so the command ends early and reports
                // success with no change.
                if (refs.Count <= 1)
                {
                    return Result.Succeeded;
                }

                //
                // Collect curves and make a CurveLoop
                //
                CurveLoop curves = new CurveLoop();
                foreach (Reference r in refs)
                {
                    ModelCurve modelCurve = doc.GetElement(r) as ModelCurve;
                    Curve curve = modelCurve.GeometryCurve;

                    // Append requires each curve to start where the previous one ended, so the
                    // curves must be picked in chain order; a gap throws, and the outer catch
                    // returns Failed.
                    curves.Append(curve);
                }

                //
                // Create an area laod
                //
                AreaLoad areaLoad = doc.GetElement(refAreaLoad) as AreaLoad;
                // Only the type of the picked area load is reused for the new one.
                AreaLoadType alt = doc.GetElement(areaLoad.GetTypeId()) as AreaLoadType;
                Debug.rvt_assert(null != alt);
                // fx and fy are one-element arrays left at zero, and p holds a single vector (0,
                // 0, 1); each has exactly one entry for the single loop passed below.
                int[] fx = new int[1]; int[] fy = new int[1];
                List<XYZ> p = new List<XYZ>();
                p.Add(new XYZ(0, 0, 1));
                Transaction transaction = new Transaction(doc);
                transaction.Start("Creating load");
                // The call runs inside the transaction started just above; Revit refuses model
                // changes outside an open transaction.
                AreaLoad myAreaLoad = AreaLoad.Create(doc, new List<CurveLoop> { curves }, p, fx, fy, alt);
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
