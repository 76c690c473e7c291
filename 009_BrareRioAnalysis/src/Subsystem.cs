/*
 * Two Revit commands build subsystem 3D views from the active view. The first takes the current
 * selection and proposes a view name, lets the user edit it and a load-transfer option in a
 * dialog, then creates one view. The second groups the floors visible in the active view by level,
 * lets the user pick levels and load transfer, then creates one view per picked level. Both first
 * require a ready SubsystemViewBuilder, call OptimizeViewDisable on a visualised view in temporary
 * view properties mode, and run a usability check on the view or its template. Both end by
 * refreshing the subsystem panel list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.WPF;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Revit opens no transaction for a Manual command, so any model change has to run in a
    /// transaction started by the code called from here.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class SubsystemSpecifyCmd : AnalysisCommand
    {
        /// <summary>
        /// Returns Cancelled when the builder is not ready, nothing is selected or the dialog is
        /// dismissed. Returns Failed on a rejected name or when no view is created.
        /// </summary>
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            UIDocument ui_doc = cmdData.Application.ActiveUIDocument;
            Document document = ui_doc.Document;

            // The builder reports its problems through MessageBox.warning; when IsReady is false
            // the command stops before showing any dialog.
            SubsystemViewBuilder ssb = new SubsystemViewBuilder(ui_doc, MessageBox.warning);
            if (!ssb.IsReady)
            {
                return Result.Cancelled;
            }

            View view = ui_doc.ActiveGraphicalView;

            ViewVisualiser v_vis2 = ResultsVisualiser.Instance.GetVisualiserForView(view);
            // Both conditions must hold: the view has a results visualiser and temporary view
            // properties mode is on.
            if ((v_vis2 != null) && view.IsTemporaryViewPropertiesModeEnabled())
            {
                v_vis2.OptimizeViewDisable();
            }
            // The view's template is checked when one is assigned. With no template, GetElement
            // yields no View and the active view itself is checked. The check's outcome only warns
            // and never stops the command.
            View base_view = (document.GetElement(view.ViewTemplateId) as View) ?? view;
            SubsystemViewBuilder.PreliminaryCheckViewUsability(base_view, document, MessageBox.warning);

            // get the selection
            List<ElementId> selected_es = SelectionHelper.GetSelectedModelElements(ui_doc);
            if (selected_es.Count == 0)
            {
                return Result.Cancelled;
            }

            // Keying on IntegerValue sorts ids ascending and drops duplicates. Selecting an
            // analytical element together with its physical element maps both to one id, which is
            // kept once.
            var sorted_selected_es = new SortedSet<ElementId>(Comparer<ElementId>.Create((a, b) => a.IntegerValue.CompareTo(b.IntegerValue)));
            foreach (ElementId e_id in selected_es)
            {
                // An AnalyticalModel is replaced by the element id it returns from GetElementId;
                // any other element keeps its own id.
                ElementId subsys_eid = (document.GetElement(e_id) as AnalyticalModel)?.GetElementId() ?? e_id;
                sorted_selected_es.Add(subsys_eid);
            }
            selected_es = sorted_selected_es.ToList();

            // scan for preexisting 3D views
            List<string> preexisting_names = (from v3 in (from View3D v3 in new FilteredElementCollector(document).OfClass(typeof(View3D))
                                                           where v3.IsTemplate == false
                                                           select v3)
                                              select v3.Name)
                                                             .ToList();

            // Taken from the lowest-id selected element. It stays empty when that element has no
            // level or its level is not a Level.
            string preexisting_level_name = "";
            {
                Element sel_e = document.GetElement(selected_es[0]);
                if (sel_e.LevelId != ElementId.InvalidElementId)
                {
                    preexisting_level_name = (document.GetElement(sel_e.LevelId) as Level)?.Name ?? "";
                }
            }

            // propose a suitable subsystem 3dview name
            string view3d_name_proposal =
                SubsystemViewBuilder.CreateSubsystemViewnameProposal(preexisting_level_name, preexisting_names);

            // construct a specification object
            SubsystemSpecification spec = new SubsystemSpecification();
            // Drops the first five characters, the length of the "3D / " prefix that is put back
            // after the dialog. A proposal shorter than five characters throws
            // ArgumentOutOfRangeException.
            spec.ViewName = view3d_name_proposal.Substring(5);
            // Existing names are stored without the prefix, so the dialog compares them in the
            // same form as the name the user edits.
            spec.ReservedViewNames = preexisting_names
                .Select(n => n.StartsWith("3D / ") ? n.Substring(5) : n)
                .ToArray();

            //// spawn a spec dlg instance, do user action
            SubsystemSpecifyDlg dlg = new SubsystemSpecifyDlg(spec);
            BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(dlg);
            BrareRio.WPF.WindowPlacingManager.Instance.Manage(dlg, cmdData.Application.MainWindowExtents.Left, cmdData.Application.MainWindowExtents.Top);
            var sel_outcome = dlg.ShowDialog();
            // ShowDialog returns a nullable bool; both false and null count as cancelling.
            if (sel_outcome != true)
            {
                return Result.Cancelled;
            }

            // prefix delimiter back
            spec.ViewName = "3D / " + spec.ViewName;

            // A name ending in a period is refused with a warning and Failed, and no view is
            // created.
            if (string.IsNullOrWhiteSpace(spec.ViewName) || spec.ViewName.EndsWith("."))
            {
                MessageBox.warning("SUBSYS_STR_NAME_MISSING_ABORT");
                return Result.Failed;
            }

            // make a subsystem view
            View3D view3d = ssb.CreateSubsystemView(selected_es, spec.ViewName, view, spec.LoadTransfer);
            if (view3d == null)
            {
                return Result.Failed;
            }
            ui_doc.ActiveView = view3d;

            // update the list eventually
            SubsystemIntegration.UpdateSubsystemPanelItems(document);
            return Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class SubsystemLevelAutomationCmd : AnalysisCommand
    {
        /// <summary>
        /// Creates one subsystem view for each level the user picks among levels that have floors
        /// in the active view.
        /// </summary>
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            UIDocument ui_doc = cmdData.Application.ActiveUIDocument;
            Document doc = ui_doc.Document;

            SubsystemViewBuilder ssb = new SubsystemViewBuilder(ui_doc, MessageBox.warning);
            if (!ssb.IsReady)
            {
                return Result.Cancelled;
            }

            View view = ui_doc.ActiveGraphicalView;

            ViewVisualiser v_vis = ResultsVisualiser.Instance.GetVisualiserForView(view);
            if ((v_vis != null) && view.IsTemporaryViewPropertiesModeEnabled())
            {
                v_vis.OptimizeViewDisable();
            }

            View base_view = (doc.GetElement(view.ViewTemplateId) as View) ?? view;
            SubsystemViewBuilder.PreliminaryCheckViewUsability(base_view, doc, MessageBox.warning);

            // scan for preexisting 3D views
            List<string> preexisting_names = (from v3 in (from View3D v3 in new FilteredElementCollector(doc).OfClass(typeof(View3D))
                                                           where v3.IsTemplate == false
                                                           select v3)
                                              select v3.Name)
                                                             .ToList();

            // scan for levels
            List<Level> levels = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().ToList();
            List<string> level_names = new List<string>(levels.Count);
            levels.ForEach(l => level_names.Add(l.Name));

            // scan for elevation references (floors for now)
            List<Floor> floors = new List<Floor>();
            // Analytical visibility is read only when model categories are hidden; otherwise it is
            // taken as false.
            bool model_cat_hidden = base_view.AreModelCategoriesHidden;
            bool ana_cat_hidden = (model_cat_hidden) ? base_view.AreAnalyticalModelCategoriesHidden : false;
            // Analytical floor surfaces are collected only when model categories are hidden but
            // analytical ones are shown. Each surface is then mapped back to its Floor. In every
            // other case, physical Floor elements visible in the view are collected.
            if (model_cat_hidden && (ana_cat_hidden == false))
            {
                // scan for floors taking into account analytical model categories
                List<AnalyticalModelSurface> ana_surfaces =
                    new FilteredElementCollector(doc, view.Id)
                        .OfCategory(BuiltInCategory.OST_FloorAnalytical)
                        .Cast<AnalyticalModelSurface>()
                        .ToList();
                // Surfaces with an invalid element id are skipped. Cast<Floor> throws if an
                // associated element is not a Floor.
                floors.AddRange(ana_surfaces
                .Where(f => f.GetElementId() != ElementId.InvalidElementId)
                .Select(f => doc.GetElement(f.GetElementId()))
                .Cast<Floor>());
            }
            else
            {
                // scan for floors, ignore analytical model categories
                floors.AddRange(new FilteredElementCollector(doc, view.Id).OfClass(typeof(Floor)).Cast<Floor>());
            }

            if (floors.Count == 0)
            {
                MessageBox.abort("FEAX_ALERT_NO_FLOORS_PRESENT_CANT_CONTINUE");
                return Result.Failed;
            }

            // The dictionary is keyed by level name and sorted with the default string comparer,
            // so the dialog lists levels in that order. Levels without floors get no entry; for
            // example, L1 with two floors and L2 with none yields only L1. Add throws if two
            // levels with floors share a name.
            var reference_floors = new SortedDictionary<string, List<ElementId>>();
            foreach (Level level in levels)
            {
                List<ElementId> level_floors = (from f in floors.FindAll(f => (f.LevelId == level.Id)) select f.Id)
                                                             .ToList();
                if (level_floors.Count > 0)
                {
                    reference_floors.Add(level.Name, level_floors);
                }
            }

            if (reference_floors.Count == 0)
            {
                MessageBox.abort("FEAX_ALERT_NO_FLOORS_WITH_LEVELS");
                return Result.Failed;
            }

            //// spawn a selectionlistdlg, do user action
            SelectionListDlg dlg = new SelectionListDlg(LocalResources.Instance.GetString("SUBSYS_LEVEL_SELECT_DLG_TITLE"), reference_floors.Keys.ToList());
            // The checkbox is checked by default. It must stay the first child of OptionPanel,
            // because it is read back later at index 0.
            dlg.OptionPanel.Children.Add(new CheckBox { Content = LocalResources.Instance.GetString("STR_OPTION_LOAD_TRANSFER"), IsChecked = true, HorizontalAlignment = System.Windows.HorizontalAlignment.Left });
            dlg.OptionPanel.Visibility = Visibility.Visible;
            BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(dlg);
            BrareRio.WPF.WindowPlacingManager.Instance.Manage(dlg, cmdData.Application.MainWindowExtents.Left, cmdData.Application.MainWindowExtents.Top);
            var sel_outcome = dlg.ShowDialog();
            if (sel_outcome != true)
            {
                return Result.Cancelled;
            }

            List<string> level_selection = dlg.Selection;
            // If that first child is not a CheckBox, or IsChecked is null, load transfer is off.
            bool load_transfer = (dlg.OptionPanel.Children[0] as CheckBox)?.IsChecked ?? false;

            if (level_selection.Count == 0)
            {
                MessageBox.abort("SUBSYS_LEVEL_SELECT_DLG_NIL");
                return Result.Failed;
            }

            // create for each level a separate subsystem view
            View3D subsys = null;
            // A picked name with no entry in reference_floors is skipped. Each proposal is made
            // against the view names collected before this loop.
            foreach (string desired_level in level_selection)
            {
                if (reference_floors.TryGetValue(desired_level, out List<ElementId> selected_floors))
                {
                    string preview_name_3D = SubsystemViewBuilder.CreateSubsystemViewnameProposal(desired_level, preexisting_names);
                    // subsys is overwritten on each pass, so it holds only the result of the last
                    // creation call.
                    subsys = ssb.CreateSubsystemView(selected_floors, preview_name_3D, view, load_transfer);
                }
            }

            // update the list eventually
            SubsystemIntegration.UpdateSubsystemPanelItems(doc);

            // The view is activated only if the last call returned one. Succeeded is returned
            // either way.
            if (subsys != null)
            {
                ui_doc.ActiveView = subsys;
            }
            return Result.Succeeded;
        }
    }
}
