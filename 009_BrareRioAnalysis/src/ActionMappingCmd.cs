/*
 * Lets the user map each load nature returned by RevitLoadCombinationAgent to an action id in the
 * work cdb, then stores that choice in the Revit document. The natures become ActionMappingItem
 * rows, prefilled from the stored MappedBrarerioLoadNatureDictionary, and the dialog edits those
 * rows in place through the shared ActionMappingDialogData. After OK, one transaction group either
 * deletes the rows' actions and the stored dictionary, or writes the updated dictionary. The group
 * is committed only when that storage call reports success. Any exception becomes a debug
 * assertion and Result.Failed.
 */
using System;
using System.Linq;
using System.Windows.Interop;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Events;

using BrareRio;
using BrareRio.Threading;
using BrareRio.WPF;
using BrareRio.DBUtils;
using BrareRio.DB;

namespace BrareRio.Analysis
{
    [Transaction(TransactionMode.Manual)]
    public class ActionMappingCmd : AnalysisCommand
    {
        #region Execute

        // This method is called when the command is executed
        protected override Autodesk.Revit.UI.Result subExecute(
            ExternalCommandData cmdData,
            ref String message,     // Ref to message for display
            ElementSet elements)    // contains list of selected Model elements
        {
            try
            { 
                var sourceRevitActions = RevitLoadCombinationAgent.InitLoadCombinationMapping(RevitDocument, null);

                if (sourceRevitActions == null)
                {
                    return Result.Failed;
                }

                // The work cdb is fetched only when CheckAndUpdateActiveSdb returns true;
                // otherwise workCdb stays null, and the throw below lands in the catch, giving
                // Result.Failed.
                var workCdb = CDBaseIntegration.CheckAndUpdateActiveSdb(RevitDocument)
                    ? BrarerioDB.Instance(RevitDocument)?.Work
                    : null;

                if (workCdb == null)
                {
                    throw new ArgumentNullException();
                }

                // Only the first stored dictionary is used; the assertion reports when none was
                // found.
                var mappingData = StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Read(RevitDocument)?.FirstOrDefault();
                Debug.rvt_assert(mappingData != null);

                var inputData = new ActionMappingDialogData
                {
                    WorkCdb = workCdb
                };

                foreach (var nature in sourceRevitActions)
                {
                    var nature_value = nature.Value;
                    var item = new ActionMappingItem
                    {
                        RevitLoadNature = nature_value,
                        RevitLoadNatureName = nature_value.Name,
                        BrarerioActionName = mappingData.GetMappedBrarerioAction(nature_value) ?? string.Empty,
                        RevitDocumentName = nature_value.Document.Title
                    };

                    inputData.Actions.Add(item);
                }

                var dlg = new ActionMappingDlg(inputData);
                RevitProcess.instance().setMainWindowAsOwner(dlg);
                WindowPlacingManager.Instance.Manage(dlg);

                // ShowDialog returns a nullable bool; only true, set by the OK button, leads to
                // writing, while false or null returns Cancelled.
                if (dlg.ShowDialog() == true)
                {
                    using (var trans = new TransactionGroup(RevitDocument))
                    {
                        if (trans.Start("Configure Mapping of Load Natures") != TransactionStatus.Started)
                        {
                            return Result.Failed;
                        }

                        var didWriteDictionary = false;
                        if (inputData.ResetMapping)
                        {
                            // Reset deletes from the work cdb the action named on every row, using
                            // the names as they stand when the dialog closed, and then removes the
                            // stored dictionary.
                            foreach (var item in inputData.Actions) 
                            {
                                var action_name = item.BrarerioActionName;
                                CdbActionHelper.deleteAction(inputData.WorkCdb, action_name);
                            }
                            didWriteDictionary = StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Delete(RevitDocument, mappingData);
                        }
                        else
                        {
                            foreach (var item in inputData.Actions)
                            {
                                // An empty name from a cleared row removes that nature's entry
                                // instead of storing an empty mapping.
                                mappingData.AddMapping(item.RevitLoadNature, item.BrarerioActionName);
                            }
                            didWriteDictionary = StorableDataHelper<MappedBrarerioLoadNatureDictionary>.WriteConditionally(RevitDocument, mappingData);
                        }

                        // apply transaction
                        if (didWriteDictionary)
                        {
                            // The group is kept only if the dictionary write or delete reported
                            // success; otherwise the rollback undoes the Revit transactions
                            // started inside it, and the command still returns Succeeded.
                            trans.Commit();
                        }
                        else
                        {
                            trans.RollBack();
                        }
                    }
                    return Result.Succeeded;
                }
                else
                {
                    return Result.Cancelled;
                }
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false, "Exception thrown in ActionMappingCmd: " + e.Message);
                return Result.Failed;
            }
        }
        #endregion
    }
}
