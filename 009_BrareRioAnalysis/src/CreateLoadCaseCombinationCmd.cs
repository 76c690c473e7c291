/*
 * Gathers the load cases of the selected loads and opens the load case combination dialog with
 * them. Each load's case is turned into a label such as G(1), using the nature-to-action
 * dictionary stored in the document. The sorted set removes duplicate labels and keeps them in
 * order. A load case marker lives for as long as the dialog is open, and any exception ends in a
 * debug assertion and a failed result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis.UI;
using BrareRio.DBUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrareRio.Threading;
using BrareRio.WPF;

namespace BrareRio.Analysis
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class CreateLoadCaseCombinationCmd : AnalysisCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            UIDocument uiDoc = cmdData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;

            try
            {
                SortedSet<string> loadCases = new SortedSet<string>();

                // With nothing selected, the command ends as Cancelled before any dialog appears.
                List<ElementId> elIds = SelectionHelper.GetSelectedLoads(uiDoc);

                if (elIds.Count == 0)
                {
                    return Result.Cancelled;
                }

                // Only the first stored dictionary is used; when none is stored, actionKey is null
                // for every load and the dialog opens with no cases.
                MappedBrarerioLoadNatureDictionary loadNatureDict = StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Read(doc).FirstOrDefault();

                // Cast throws for a selected element that is not a LoadBase, and the catch below
                // turns that into Failed.
                List<LoadBase> prototypeLoads = elIds.Select(e => doc.GetElement(e)).Cast<LoadBase>().ToList();
                foreach (LoadBase prototypeLoad in prototypeLoads)
                {
                    if (doc.GetElement(prototypeLoad.LoadCaseId) is LoadCase loadCaseElement)
                    {
                        if (doc.GetElement(loadCaseElement.NatureId) is LoadNature loadNature)
                        {
                            string actionKey = loadNatureDict?.GetMappedBrarerioAction(loadNature);
                            if (!String.IsNullOrWhiteSpace(actionKey))
                            {
                                // Action key G with load case number 1 gives G(1); two loads in
                                // the same case add it only once.
                                loadCases.Add(actionKey + "(" + loadCaseElement.Number + ")");
                            }
                        }
                    }
                }
                // The marker is disposed only after ShowDialog returns, so it stays available for
                // the whole dialog session.
                using (LoadCaseMarker loadCaseService = LoadCaseMarker.Create(uiDoc))
                {
                    LoadCaseCombinationEditDlg combEdit = new LoadCaseCombinationEditDlg(string.Empty, loadCases, loadCaseService);
                    Threading.RevitProcess.instance().setMainWindowAsOwner(combEdit);
                    WindowPlacingManager.Instance.Manage(combEdit);
                    combEdit.ShowDialog();
                }
            }
            catch (Exception)
            {
                BrareRio.Debug.rvt_assert(false, "Experimaental CreateLoadCaseCombinationCmd throws an exception");
                return Result.Failed;
            }

            // After the dialog closes, the command reports Cancelled whatever the dialog result
            // was.
            return Result.Cancelled;
        }
    }
}
