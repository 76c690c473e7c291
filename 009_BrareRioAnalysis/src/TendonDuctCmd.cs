/*
 * Starts Revit model-line input in a given graphics style for tendon ducts or tendon stations and
 * watches committed changes for newly added tendon duct curves. Both commands use one helper that
 * either reuses an existing curve of the style or creates a temporary line, then drives Revit
 * through simulated key presses. The duct command attaches a static document-changed handler and
 * the station command detaches it, so the checks run only between a duct command and the next
 * station command.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

using System;
using System.Collections.Generic;
using System.Linq;

using BrareRio.Analysis.Data;
using BrareRio.DB;

namespace BrareRio.Analysis
{
    [Transaction(TransactionMode.Manual)]
    public class TendonDuctCmd : AnalysisCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            Application.Instance.logDebug("Tendon Duct Command started.");
            Autodesk.Revit.DB.Document document = cmdData.Application.ActiveUIDocument.Document;
            GraphicsStyle tndGS = TendonDuctBusiness.GetTendonDuctCurveStyle(document);
            if (tndGS == null)
            {
                return Result.Failed;
            }

            Result result = RevitUIRobot.StartModelineInput(cmdData.Application, tndGS);

            // install document change listener
            Application.Instance.DocumentChanged -= OnDocumentChanged;
            Application.Instance.DocumentChanged += OnDocumentChanged;

            return Result.Succeeded;
        }

        public static void OnDocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Only committed transactions are inspected, so undo and redo operations are ignored.
            if (e.Operation == UndoOperation.TransactionCommitted)
            {
                Document doc = e.GetDocument();

                var newModelCurves = e
                        .GetAddedElementIds()
                        .Select(i => doc.GetElement(i))
                        .Where(c => TendonDuctBusiness.ModelCurveIsTendonDuct(c as ModelCurve))
                        .ToList();

                // Any added tendon duct curve that is neither a line nor an arc triggers a warning
                // and ends the check.
                if (newModelCurves.Any(c =>
                        !((c as ModelCurve).GeometryCurve is Line)
                        && !((c as ModelCurve).GeometryCurve is Arc)))
                {
                    BrareRio.Analysis.MessageBox.warning("Dieser Kurventyp kann nicht als Spannglied exportiert werden.");
                    return;
                }

                // More than one straight line added in a single commit triggers a separate
                // warning; arcs do not count here.
                if (newModelCurves.Count(c => (c as ModelCurve).GeometryCurve is Line) > 1)
                {
                    BrareRio.Analysis.MessageBox.warning("Dieser Kurventyp is als Spannglied nicht sinnvoll.");
                }
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class TendonStationCmd : AnalysisCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            Application.Instance.logDebug("TendonStationCmd: Command Entry.");
            Autodesk.Revit.DB.Document document = cmdData.Application.ActiveUIDocument.Document;

            var res = RevitUIRobot.StartModelineInput(cmdData.Application, TendonDuctBusiness.GetTendonDuctStationCurveStyle(document));
            // Detaching the duct listener here means tendon duct checks stop until the duct
            // command is run again.
            Application.Instance.DocumentChanged -= TendonDuctCmd.OnDocumentChanged;

            Application.Instance.logDebug("TendonStationCmd: Command Exit.");

            return res;
        }
    }

    public static class RevitUIRobot
    {
        public static Result StartModelineInput(UIApplication app, GraphicsStyle curveStyle)
        {
            Application.Instance.logDebug("Start Modeline Input.");
            UIDocument uidoc = app.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uidoc.Document;

            // All curve elements whose line style matches the requested style are gathered; any
            // match can serve as the template for the next curve.
            var curves = new FilteredElementCollector(doc)
                .OfClass(typeof(CurveElement))
                .ToElements()
                .Cast<CurveElement>()
                .Where(l => l.LineStyle.Id == curveStyle.Id)
                .ToList();

            if (curves.Count > 0)
            {
                // Selecting an existing curve of the style and sending CS, Revit's default Create
                // Similar shortcut, starts drawing with the same style and returns right away.
                uidoc.Selection.SetElementIds(new List<ElementId> { curves.First().Id });
                BrareRio.UI.Keybot.PressKeys(app, "CS");

                return Result.Succeeded;
            }

            var modelCurveIds = new List<ElementId>();
            using (Transaction t = new Transaction(doc, "Schedule Model Line Input"))
            {
                if (t.Start() == TransactionStatus.Started)
                {
                    // With no curve of the style yet, a unit line from the origin along X on a
                    // horizontal sketch plane is created and given the style, so there is
                    // something to copy the style from.
                    Plane p = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
                    SketchPlane skp = SketchPlane.Create(doc, p);
                    ModelCurve mc = doc.Create.NewModelCurve(Line.CreateBound(new XYZ(0, 0, 0), new XYZ(1, 0, 0)), skp);
                    mc.LineStyle = curveStyle;
                    if (t.Commit() == TransactionStatus.Committed)
                    {
                        modelCurveIds.Add(mc.Id);
                    }
                    else
                    {
                        t.RollBack();
                        return Result.Failed;
                    }
                }
            }
            // The temporary line is selected for CS, selected again and removed with DE, then LI
            // is sent; if the transaction did not start, the list stays empty and the keys are
            // sent with nothing selected.
            uidoc.Selection.SetElementIds(modelCurveIds);
            BrareRio.UI.Keybot.PressKeys(app, "CS");

            uidoc.Selection.SetElementIds(modelCurveIds);
            BrareRio.UI.Keybot.PressKeys(app, "DE");
            BrareRio.UI.Keybot.PressKeys(app, "LI");

            return Result.Succeeded;
        }
    }
}
