/*
 * Routes design-change notifications to Revit-side handlers and maps design item types to workflow
 * actions. HandleDesignChangedEvent chooses a handler by the Reason in AnalysisDesignChangedArgs
 * and passes the handler and the args to Application.Instance.executeInRevitContext. That call
 * later supplies a UIApplication and the args as an object. The handlers read element unique ids
 * from Elements, the design from Design and extra data from arg. They then change element
 * properties, analytical parameters, stored design records and the selection within Revit
 * transactions. DesignActionDictionary is a single lazily created instance that looks up
 * calculate, edit and select-pending actions by exact design type.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;
using System;
using System.Linq;
using System.Windows;
using System.Runtime.ExceptionServices;
using Autodesk.Revit.Exceptions;
using System.Collections.Generic;
using Autodesk.Revit.DB.Events;
using BrareRio.Analysis.Properties;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Payload for one design change. Reason is fixed at construction, and the other fields are
    /// filled in afterward. Elements holds strings passed to Document.GetElement, which treats them
    /// as unique ids. For a removal, arg may carry a List&lt;DesignItemBase&gt;. For a rename, arg
    /// must be a Tuple of old name and new name.
    /// </summary>
    public class AnalysisDesignChangedArgs
    {
        public AnalysisDesignChangedReason Reason { get; private set; }
        public List<string> Elements = new List<string>();
        public DesignItemBase Design;
        public Object arg;

        public AnalysisDesignChangedArgs(AnalysisDesignChangedReason reason)
        {
            Reason = reason;
        }
    }

    public static class AnalysisDataController
    {
        /// <summary>
        /// Reasons other than the three listed are ignored. Handlers are not called directly but
        /// are handed to executeInRevitContext together with args.
        /// </summary>
        public static void HandleDesignChangedEvent(object sender, AnalysisDesignChangedArgs args)
        {
            switch (args.Reason)
            {
                case AnalysisDesignChangedReason.DesignRemoved:
                    Application.Instance.executeInRevitContext(RemoveDesignFromElements, args);
                    break;
                case AnalysisDesignChangedReason.DesignSelected:
                    Application.Instance.executeInRevitContext(SelectElements, args);
                    break;
                case AnalysisDesignChangedReason.DesignRenamed:
                    Application.Instance.executeInRevitContext(RenameDesignAtElements, args);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clears the design from each listed element and deletes the design's storage element or
        /// elements, all inside one "Remove Design" transaction. If the transaction does not start,
        /// nothing is changed.
        /// </summary>
        private static void RemoveDesignFromElements(UIApplication app, object data)
        {
            Document doc = app.ActiveUIDocument.Document;

            AnalysisDesignChangedArgs args = data as AnalysisDesignChangedArgs;
            if (null == args)
            {
                return;
            }

            // The selection is emptied before any element is deleted.
            app.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>());

            using (Transaction t = new Transaction(doc))
            {
                if (t.Start("Remove Design") == TransactionStatus.Started)
                {
                    Properties.PropertyManager pmgr = new Properties.PropertyManager(doc);

                    foreach (string eid in args.Elements)
                    {
                        Element elem = doc.GetElement(eid);
                        Properties.ESProperties properties = pmgr.getProperties(elem);
                        if (null != properties)
                        {
                            // An empty Design string detaches the element from its design. The
                            // change takes effect only when StoreProperties writes it back.
                            properties.Design = string.Empty;
                            pmgr.StoreProperties(elem, properties);
                        }
                        // Only an element that is an AnalyticalModel resolves here, to its
                        // associated element. Any other element yields InvalidElementId,
                        // GetElement returns null, and the parameter reset is skipped.
                        Element an_elem = doc.GetElement(((elem as AnalyticalModel)?.GetElementId() ?? ElementId.InvalidElementId));
                        if (null != an_elem)
                        {
                            // A newly constructed DesignResultData is written over the design
                            // parameters of the associated element.
                            ColumnDesignDlgModel.DesignResultData results = new ColumnDesignDlgModel.DesignResultData();
                            results.WriteToDesignParameters(an_elem);
                        }
                    }

                    // args.Design takes priority. The list in arg is used only when Design is
                    // null. Each item's IStorableData.ElementId names the storage element to
                    // delete.
                    if (args.Design != null)
                    {
                        ElementId id = new ElementId((args.Design as IStorableData).ElementId);
                        if (id != ElementId.InvalidElementId)
                        {
                            doc.Delete(id);
                        }
                    }
                    else if (args.arg is List<DesignItemBase>)
                    {
                        foreach (DesignItemBase d in (args.arg as List<DesignItemBase>))
                        {
                            ElementId id = new ElementId((d as IStorableData).ElementId);
                            if (id != ElementId.InvalidElementId)
                            {
                                doc.Delete(id);
                            }
                        }
                    }


                    bool success = t.Commit() == TransactionStatus.Committed;
                }
            }
        }
        /// <summary>
        /// Selects the listed elements together with their analytical or physical counterparts. An
        /// empty list clears the selection, and ids that do not resolve are skipped.
        /// </summary>
        private static void SelectElements(UIApplication app, object data)
        {
            Document doc = app.ActiveUIDocument.Document;

            AnalysisDesignChangedArgs args = data as AnalysisDesignChangedArgs;
            if (null == args)
            {
                return;
            }

            if (args.Elements.Count == 0)
            {
                app.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>());
                return;
            }

            // The capacity equals the number of listed ids, but each resolved element can add two
            // ids.
            List<ElementId> selection = new List<ElementId>(args.Elements.Count);

            foreach (string str in args.Elements)
            {
                Element elem = doc.GetElement(str);
                if (null != elem)
                {
                    selection.Add(elem.Id);

                    // An analytical model adds its associated element, and any other element adds
                    // its analytical model. For example, one beam id yields the beam and its
                    // analytical model.
                    if (elem is AnalyticalModel)
                    {
                        ElementId id = (elem as AnalyticalModel).GetElementId();
                        if (id != ElementId.InvalidElementId)
                        {
                            selection.Add(id);
                        }
                    }
                    else
                    {
                        AnalyticalModel an_elem = elem.GetAnalyticalModel();
                        if (null != an_elem)
                        {
                            selection.Add(an_elem.Id);
                        }
                    }
                }
            }

            app.ActiveUIDocument.Selection.SetElementIds(selection);
        }
        /// <summary>
        /// Renames a design in four steps. It rewrites element properties and the DesignGroup
        /// parameter, renames the design files, and writes the design record, all under one "Rename
        /// Design" transaction group.
        /// </summary>
        private static void RenameDesignAtElements(UIApplication app, object data)
        {
            AnalysisDesignChangedArgs args = data as AnalysisDesignChangedArgs;
            // A missing or mistyped arg returns silently, whereas a null Design or an empty name
            // throws.
            if (null == args || null == args.arg as Tuple<string, string>)
            {
                return;
            }

            DesignItemBase d = args.Design;
            if (null == d)
            {
                throw new System.ArgumentException("Argument is not a design item!");
            }

            string name = (args.arg as Tuple<string, string>).Item1;
            string new_name = (args.arg as Tuple<string, string>).Item2;

            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(new_name))
            {
                throw new System.ArgumentNullException("Names may not be null or empty!");
            }

            Document doc = app.ActiveUIDocument.Document;
            app.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>());

            // On success, Assimilate merges the group into a single undo step. If any later step
            // fails, RollBack undoes the committed property transaction.
            using (TransactionGroup tg = new TransactionGroup(doc))
            {
                bool success = tg.Start("Rename Design") == TransactionStatus.Started;
                if (success)
                {
                    using (Transaction t = new Transaction(doc))
                    {
                        success = t.Start("Modify element properties") == TransactionStatus.Started;

                        if (success)
                        {
                            Properties.PropertyManager pmgr = new Properties.PropertyManager(doc);

                            foreach (string eid in args.Elements)
                            {
                                Element elem = doc.GetElement(eid);
                                Properties.ESProperties properties = pmgr.getProperties(elem);
                                if (null != properties)
                                {
                                    properties.Design = new_name;
                                    pmgr.StoreProperties(elem, properties);
                                }
                                // Uses the same analytical-only rule as removal. The associated
                                // element gets the new name in its DesignGroup shared parameter.
                                Element an_elem = doc.GetElement((elem as AnalyticalModel)?.GetElementId() ?? ElementId.InvalidElementId);
                                if (null != an_elem)
                                {
                                    Parameters.setParameter(an_elem, BrareRio.SharedParameter.Parameter.BrareRio_DesignGroup, new_name);
                                }
                            }

                            success = t.Commit() == TransactionStatus.Committed;
                        }
                    }
                }
                // The file rename and the assignment to ProjectFile run only after the inner
                // transaction has committed. Both lie outside the Revit document, so a group
                // rollback does not reverse them.
                if (success)
                {
                    string filename = AnalysisDesignUtil.CreateDesignFileName(d.Category, name);
                    string new_filename = AnalysisDesignUtil.CreateDesignFileName(d.Category, new_name);
                    string path = AnalysisDesignUtil.DesignSubdirectoryPath(doc, d.Category);
                    // If the file rename fails, ProjectFile is cleared and the rename still goes
                    // on. In that case success depends only on the Write below.
                    if (AnalysisDesignUtil.RenameDesignFiles(path, filename, new_filename))
                    {
                        d.ProjectFile = new_filename;
                    }
                    else
                    {
                        d.ProjectFile = string.Empty;
                    }

                    // The Write call is chosen by runtime type and counts as successful when it
                    // returns a valid ElementId. Any other DesignItemBase subtype sets success to
                    // false, which rolls the group back.
                    switch (args.Design)
                    {
                        case ColumnDesignItem cd:
                            success = DBUtils.StorableDataHelper<ColumnDesignItem>.Write(doc, cd) != ElementId.InvalidElementId;
                            break;
                        case BeamDesignItem bd:
                            success = DBUtils.StorableDataHelper<BeamDesignItem>.Write(doc, bd) != ElementId.InvalidElementId;
                            break;
                        case SlabDesignItem sd:
                            success = DBUtils.StorableDataHelper<SlabDesignItem>.Write(doc, sd) != ElementId.InvalidElementId;
                            break;
                        default:
                            success = false;
                            break;
                    }
                }
                if (success)
                {
                    tg.Assimilate();
                }
                else
                {
                    tg.RollBack();
                }
            }
        }
    }

    public class DesignActionDictionary
    {
        /// <summary>
        /// Created on the first access to Instance and reused for every later access.
        /// </summary>
        private static DesignActionDictionary _instance;
        private DesignActionDictionary() {
            _calculationFn = new Dictionary<Type, Action<UIApplication, object>>
            {
                { typeof(ColumnDesignItem), AnalysisDesignWorkflow.CalculateColumnDesign },
                { typeof(BeamDesignItem), AnalysisDesignWorkflow.CalculateBeamDesign },
                { typeof(SlabDesignItem), AnalysisDesignWorkflow.CalculateSlabDesign }
            };
            // DesignFollower is registered only for editing, so the calculation and select-pending
            // lookups return null for it.
            _editFn = new Dictionary<Type, Action<UIApplication, object>>
            {
                { typeof(ColumnDesignItem), AnalysisDesignWorkflow.EditColumnDesign },
                { typeof(BeamDesignItem), AnalysisDesignWorkflow.EditBeamDesign },
                { typeof(SlabDesignItem), AnalysisDesignWorkflow.EditSlabDesign },
                { typeof(DesignFollower), AnalysisDesignWorkflow.SelectDesignFollower }
            };
            // Only the column and beam types have a select-pending action, so SlabDesignItem gets
            // null here.
            _selectPendingFn = new Dictionary<Type, Action<UIApplication, object>>
            {
                { typeof(ColumnDesignItem), AnalysisDesignWorkflow.SelectColumnsWithoutDesign },
                { typeof(BeamDesignItem), AnalysisDesignWorkflow.SelectBeamsWithoutDesign },
            };
        }
        public static DesignActionDictionary Instance
        {
            get => _instance ?? (_instance = new DesignActionDictionary());
        }

        /// <summary>
        /// Returns null for a null type or an unregistered type, so callers must check before
        /// invoking. Dictionary lookup matches the exact type, so a subclass of a registered type
        /// is not found.
        /// </summary>
        public Action<UIApplication, object> GetCalculationFunction(Type type)
        {
            if (null == type)
            {
                return null;
            }
            if(!_calculationFn.TryGetValue(type, out Action<UIApplication, object> act))
            {
                return null;
            }
            return act;
        }
        /// <summary>
        /// Follows the same null rules as GetCalculationFunction, using the edit table.
        /// </summary>
        public Action<UIApplication, object> GetEditFunction(Type type)
        {
            if (null == type)
            {
                return null;
            }
            if (!_editFn.TryGetValue(type, out Action<UIApplication, object> act))
            {
                return null;
            }
            return act;
        }
        /// <summary>
        /// Follows the same null rules as GetCalculationFunction, using the select-pending table.
        /// </summary>
        public Action<UIApplication, object> GetSelectPendingFunction(Type type)
        {
            if (null == type)
            {
                return null;
            }
            if (!_selectPendingFn.TryGetValue(type, out Action<UIApplication, object> act))
            {
                return null;
            }
            return act;
        }
        Dictionary<Type, Action<UIApplication, object>> _calculationFn;
        Dictionary<Type, Action<UIApplication, object>> _editFn;
        Dictionary<Type, Action<UIApplication, object>> _selectPendingFn;
    }

}
