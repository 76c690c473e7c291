/*
 * Builds a new Revit 3D view that isolates a structural subsystem: the selected members, their
 * analytical models, supporting and adjacent members, hosted loads, boundary conditions and
 * analytical links, plus tendon ducts, result cut lines and analytical nodes when only floors are
 * selected. The constructor must run first: it takes the building graph from the BuildingManager
 * and, when the active view is 3D, binds the load and element collectors to that view; otherwise
 * it only picks a 3D view family type. CreateSubsystemView gathers element ids, then reuses one
 * Transaction, started several times, to create the view, isolate and name it, write subsystem
 * parameters and unhide required categories. Static helpers check a view's analytical visibility,
 * propose unique view names and clean subsystem names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis.UI;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    /// <summary>
    /// CreateSubsystemView does nothing and returns null unless IsReady was set true by the
    /// constructor.
    /// </summary>
    public class SubsystemViewBuilder
    {
        private UIDocument _uidoc;
        private Document _doc;
        private BuildingGraph _building_graph;
        private View3D _source_view3D;
        /// <summary>
        /// Used by View3D.CreateIsometric when there is no 3D source view; it stays invalid when
        /// the builder is not ready.
        /// </summary>
        private ElementId _view3DFamTypeId = ElementId.InvalidElementId;
        private RvtUIBulletin _echo;
        private LoadsAtElementCollector _loadCollector;
        private UniversalElementCollector _universalCollector;
        /// <summary>
        /// True only when the building graph exists and holds at least one node.
        /// </summary>
        private bool _isReady;
        public bool IsReady => _isReady;

        public SubsystemViewBuilder(UIDocument uidoc, RvtUIBulletin echo = null)
        {
            _uidoc = uidoc;
            _doc = uidoc.Document;
            _echo = echo;

            var manager = BuildingManager.GetInitializedInstance(_doc);
            _building_graph = manager?.BuildingGraph;
            // A null manager or graph counts as zero nodes, so the builder is then not ready.
            _isReady = (_building_graph?.CountNodes ?? 0) > 0;

            if (!_isReady)
            {
                echo?.Invoke(LocalResources.Instance.GetString("FEAX_STR_BUILDING_MANAGER_FAILS_ALERT"));
            }

            if (_isReady)
            {
                var activeView = uidoc.ActiveGraphicalView;
                // Only a 3D active view becomes the source; the collectors are bound to it, and
                // its type id is kept as the view family type.
                _source_view3D = (activeView.ViewType == ViewType.ThreeD) ? activeView as View3D : null;
                if (_source_view3D != null)
                {
                    _loadCollector = new LoadsAtElementCollector(_uidoc, _source_view3D);
                    _universalCollector = new UniversalElementCollector(uidoc, _source_view3D);
                    _view3DFamTypeId = _source_view3D.GetTypeId();
                }
                else
                {
                    var viewFamTypeFilter = new ElementClassFilter(typeof(ViewFamilyType));
                    var coll = new FilteredElementCollector(_doc).WherePasses(viewFamTypeFilter);
                    // Takes the first ViewFamilyType of the ThreeDimensional family in the
                    // document.
                    var fam = coll.FirstOrDefault(e => (e as ViewFamilyType).ViewFamily == ViewFamily.ThreeDimensional);
                    _view3DFamTypeId = fam.Id;
                }
            }
        }

        /// <summary>
        /// Returns the new view, or null when not ready or when no graph node matches the
        /// selection. activeView drives the tendon duct search and the analytical node visibility
        /// check; use_for_load_take_down is stored on the view as 1 or 0.
        /// </summary>
        public View3D CreateSubsystemView(List<ElementId> selected_elements, string viewname, View activeView, bool use_for_load_take_down)
        {
            if (!_isReady) return null;

            List<ElementId> visible_elements = new List<ElementId>();
            List<ElementId> visible_loads = new List<ElementId>();
            List<ElementId> detail_components = new List<ElementId>();
            List<ElementId> tendonDuctsAndStations = new List<ElementId>();
            List<ElementId> resultCutLines = new List<ElementId>();

            // True when no selected id resolves, after mapping an analytical surface to its
            // physical element, to something other than a Floor; an empty selection also gives
            // true.
            var only_floors_are_given = null == selected_elements.FirstOrDefault(i =>
            {
                Element e = _doc.GetElement(i);
                if (e is AnalyticalModelSurface)
                {
                    e = _doc.GetElement((e as AnalyticalModelSurface).GetElementId());
                }
                return e as Floor == null;
            });

            var nodes = _building_graph.FindNodes(selected_elements);
            if (nodes.Count < 1)
            {
                _echo?.Invoke(LocalResources.Instance.GetString("FEAX_STR_BUILDING_MANAGER_FAILS_ALERT"));
                return null;
            }

            // Each node adds both its physical member id and its analytical model id, so later
            // host comparisons can match either.
            foreach (var nd in nodes)
            {
                visible_elements.Add(nd.Member);
                visible_elements.Add(_doc.GetElement(nd.Member).GetAnalyticalModelId());
                visible_loads.AddRange(_loadCollector.GetAdjacentLoads(nd.Member));
                detail_components.AddRange(_universalCollector.SetGeoFilter(nd.Member).GetAdjacentElements(BuiltInCategory.OST_LinksAnalytical));
            }

            // Directly selected boundary conditions are kept by exact type; those hosted on any
            // visible element are then added, which may repeat ids.
            var boundary_conditions = selected_elements.Where(bc => _doc.GetElement(bc).GetType() == typeof(BoundaryConditions)).ToList();
            var all_boundary_conditions = new FilteredElementCollector(_doc).OfClass(typeof(BoundaryConditions)).Cast<BoundaryConditions>().ToList();
            visible_elements.ForEach(i => boundary_conditions.AddRange(all_boundary_conditions.Where(c => c.HostElementId == i).Select(c => c.Id)));

            // Support relation targets are mapped to their analytical model ids; the
            // null-conditional operators put a null id in the list when a target has no element or
            // no analytical model.
            IEnumerable<ElementId> supporting_or_supported_columns = _building_graph.SupportRelations(nodes.Select(nd => nd.Member).ToList()).Select(r => _doc.GetElement(r.Target.Member)?.GetAnalyticalModel()?.Id);
            visible_elements.AddRange(supporting_or_supported_columns);

            // Keeps only targets that are beam family instances reached by a relation other than
            // ToSupportingElement. The query is deferred, so the AddRange below and the following
            // foreach each run it again.
            IEnumerable<ElementId> adjacent_columns = _building_graph.AdjacentRelations(nodes.Select(nd => nd.Member).ToList()).Where(r =>
            {
                var columnTarget = (_doc.GetElement(r.Target.Member) as FamilyInstance);
                return columnTarget != null &&
                       columnTarget.StructuralType == StructuralType.Beam &&
                       r.Type != BuildingGraph.Relation.TypeEnum.ToSupportingElement;
            })
            .Select(r => _doc.GetElement(r.Target.Member).GetAnalyticalModel().Id);

            visible_elements.AddRange(adjacent_columns);

            var loadCollector = new LoadCollector(_doc, true);
            // A deferred query over all hosted LoadBase elements; each Where below enumerates the
            // collector again.
            var loads = loadCollector?.collectElements().Select(l => _doc.GetElement(l.ElementUniqueId) as LoadBase).Where(l => l.IsHosted);
            // The ids in adjacent_columns are already analytical model ids, so
            // they are used directly as host ids.
            foreach (var member_element in adjacent_columns)
            {
                ElementId analyticalId = member_element;
                visible_loads.AddRange(loads
                    .Where(l => l.HostElementId == analyticalId)
                    .Select(l => l.Id));
            }

            // supported columns
            if (only_floors_are_given)
            {
                // Collects physical beam members behind analytical models already visible; for
                // example an analytical id A whose member is beam B adds B.
                List<ElementId> supported_columns = new List<ElementId>();
                foreach (ElementId visible_id in visible_elements)
                {
                    var analytical = _doc.GetElement(visible_id) as AnalyticalModel;
                    if (analytical != null)
                    {
                        ElementId memberId = analytical.GetElementId();
                        if (memberId != ElementId.InvalidElementId)
                        {
                            var fc = (_doc.GetElement(memberId) as FamilyInstance);
                            if (fc != null &&
                                fc.StructuralType == StructuralType.Beam)
                            {
                                supported_columns.Add(memberId);
                            }
                        }
                    }
                }
                if (supported_columns.Count > 0)
                {
                    foreach (var id in supported_columns)
                    {
                        // Ids are compared by IntegerValue so a member already visible is not
                        // added twice; a new member also brings the loads hosted on its analytical
                        // model.
                        if (visible_elements.FindIndex(e => e.IntegerValue == id.IntegerValue) < 0)
                        {
                            visible_elements.Add(id);
                            ElementId analyticalId = _doc.GetElement(id).GetAnalyticalModelId();
                            visible_loads.AddRange(loads
                                .Where(l => l.HostElementId == analyticalId)
                                .Select(l => l.Id));
                        }
                    }
                    // Members supported by these beams are added as analytical model ids, with
                    // null for targets that lack one.
                    var oalso_supporteds = _building_graph.SupportRelations(supported_columns).Select(r => _doc.GetElement(r.Target.Member)?.GetAnalyticalModel()?.Id);
                    visible_elements.AddRange(oalso_supporteds);

                    // Boundary conditions hosted on the physical beam members, not their
                    // analytical models, are added here.
                    supported_columns.ForEach(i => boundary_conditions.AddRange(all_boundary_conditions.Where(c => c.HostElementId == i).Select(c => c.Id)));
                }

                // TendonDucts and ResultCutLines
                // Determine Outline|Bounding-Box of floors
                var floors = new Dictionary<ElementId, Floor>();
                // Floors are deduplicated by id, and analytical surfaces are replaced by their
                // physical floor.
                foreach (var element in selected_elements.Select(id => _doc.GetElement(id)))
                {
                    Floor floor = (element is AnalyticalModelSurface ? _doc.GetElement((element as AnalyticalModelSurface).GetElementId()) : element) as Floor;
                    if (floor != null && !floors.ContainsKey(floor.Id))
                        floors.Add(floor.Id, floor);
                }
                // The outline is the union of all floor bounding boxes. Example: boxes
                // (0,0,0)-(10,5,1) and (8,2,0)-(20,6,3) give (0,0,0)-(20,6,3).
                Outline floors_outlines = null;
                // Medium detail geometry without references is enough for bounding boxes.
                var options = new Options() { DetailLevel = ViewDetailLevel.Medium, ComputeReferences = false };
                foreach (var floor in floors.Values)
                {
                    var bb = floor.get_Geometry(options)?.GetBoundingBox();
                    if (bb != null)
                    {
                        if (floors_outlines == null)
                            floors_outlines = new Outline(bb.Min, bb.Max);
                        else
                        {
                            floors_outlines.AddPoint(bb.Min);
                            floors_outlines.AddPoint(bb.Max);
                        }
                    }
                }
                // The search runs only when at least one floor produced geometry and an active
                // view is given.
                if (floors_outlines != null &&
                    activeView != null)
                {
                    try
                    {
                        var bb_filter = new BoundingBoxIntersectsFilter(floors_outlines);

                        // Collecting with the active view's id limits curves to those visible in
                        // that view; only ModelCurves recognised as tendon ducts, duct stations or
                        // result cut lines are kept.
                        var modelCurvesCollector = new FilteredElementCollector(_doc, activeView?.Id)
                            .OfClass(typeof(CurveElement))
                            .WherePasses(bb_filter)
                            .ToElements();
                        // the 'ModelCurve' is the class behind the category BuiltInCategory.OST_ModelCurves
                        resultCutLines.AddRange(
                            modelCurvesCollector
                                .Where(c => c is ModelCurve &&
                                            (TendonDuctBusiness.ModelCurveIsTendonDuct(c as ModelCurve) ||
                                             TendonDuctBusiness.ModelCurveIsTendonDuctStation(c as ModelCurve) ||
                                             ResultCutLine.ModelCurveIsResultCutLine(c as ModelCurve)))
                                .Select(e => e.Id));
                        // Analytical nodes are searched in the whole document, limited only by the
                        // floors' outline.
                        tendonDuctsAndStations.AddRange(
                            new FilteredElementCollector(_doc)
                                .OfCategory(BuiltInCategory.OST_AnalyticalNodes)
                                .WherePasses(bb_filter)
                                .ToElementIds());
                    }
                    catch (Exception e)
                    {
                        // Failures are logged with message, source and stack trace, and view
                        // creation continues without the ids not yet collected.
                        string m = string.Format("Exception: {0}\nSource: {1}\nTrace: {2}",
                                                 e.Message, e.Source, e.StackTrace);
                        Application.Instance.logError(m);
                    }

                }
            }
            // The extra ids are appended last so that one isolation call shows everything gathered
            // above.
            visible_elements.AddRange(detail_components);
            visible_elements.AddRange(boundary_conditions);
            visible_elements.AddRange(visible_loads);
            visible_elements.AddRange(resultCutLines);
            visible_elements.AddRange(tendonDuctsAndStations);

            View3D subsysView3D = null;
            // A Revit Transaction can be started again after a commit or rollback, so each step
            // commits separately and a failing step does not undo earlier ones.
            using (var trans = new Autodesk.Revit.DB.Transaction(_doc, "Create Subsytem View"))
            {
                if (trans.Start() == TransactionStatus.Started)
                {
                    if (_source_view3D != null)
                    {
                        // A duplicate of the source view keeps its settings, and the orientation
                        // is copied explicitly; without a source an isometric view of the stored
                        // family type is created.
                        subsysView3D = _doc.GetElement(_source_view3D.Duplicate(ViewDuplicateOption.Duplicate)) as View3D;
                        subsysView3D.SetOrientation(_source_view3D.GetOrientation());
                    }
                    else
                        subsysView3D = View3D.CreateIsometric(_doc, _view3DFamTypeId);
                    trans.Commit();
                }

                if (subsysView3D != null && trans.Start() == TransactionStatus.Started)
                {
                    try { // if the Element is a locked Design, we have an Exception
                        // Temporary isolation is converted to permanent hiding; the renaming and
                        // template removal share the try, so any exception rolls back all four
                        // changes.
                        subsysView3D.IsolateElementsTemporary(visible_elements);
                        subsysView3D.ConvertTemporaryHideIsolateToPermanent();
                        subsysView3D.Name = viewname;
                        subsysView3D.ViewTemplateId = ElementId.InvalidElementId;
                        trans.Commit();
                    }
                    catch (Exception) { trans.RollBack(); }
                }
                // The subsystem name is the trimmed text after the last '/': "3D / Subsystem Level
                // 1" gives "Subsystem Level 1". A '/' at index 0 or as the last character leaves
                // the whole name.
                int idx = viewname.LastIndexOf('/');
                string subsystemName = idx > 0 && idx + 1 < viewname.Length ? viewname.Substring(idx + 1).Trim() : viewname;

                if (subsysView3D != null && trans.Start() == TransactionStatus.Started)
                {
                    // The project parameter is created before any subsystem parameter is set on
                    // the view.
                    ProjectParameterFactory.CreateSubsystemPropertiesParameter(_doc);
                    DBUtils.Parameters.setParameter(subsysView3D, SharedParameter.Parameter.BrareRio_SubsystemName, subsystemName);
                    // The comment parameter is cleared only if the document has it.
                    if (DBUtils.Parameters.hasParameter(_doc, SharedParameter.Parameter.SubsystemComment))
                    {
                        DBUtils.Parameters.setParameter(subsysView3D, SharedParameter.Parameter.SubsystemComment, string.Empty);
                    }
                    int? view_for_load_take_down = (use_for_load_take_down ? 1 : 0);
                    DBUtils.Parameters.setParameter(subsysView3D, SharedParameter.Parameter.BrareRio_UseForLoadTakeDown, view_for_load_take_down);
                    // Clears results display configuration data from the new view.
                    ResultsDisplayConfigContentDlgData.RemoveFromElement(subsysView3D);
                    trans.Commit();
                }
                if (subsysView3D != null && trans.Start() == TransactionStatus.Started)
                {
                    try
                    {
                        // Model and analytical categories are unhidden first; each required model
                        // category is then unhidden and given 100 surface transparency.
                        if (subsysView3D.AreModelCategoriesHidden)
                        {
                            subsysView3D.AreModelCategoriesHidden = false;
                        }
                        if (subsysView3D.AreAnalyticalModelCategoriesHidden)
                        {
                            subsysView3D.AreAnalyticalModelCategoriesHidden = false;
                        }
                        foreach (var bic in SystemGenerateCmd.RequiredModelCategories)
                        {
                            ElementId categoryId = Category.GetCategory(_doc, bic).Id;
                            if (subsysView3D.GetCategoryHidden(categoryId))
                            {
                                subsysView3D.SetCategoryHidden(categoryId, false);
                            }
                            var overrides = subsysView3D.GetCategoryOverrides(categoryId);
                            overrides.SetSurfaceTransparency(100);
                            subsysView3D.SetCategoryOverrides(categoryId, overrides);
                        }
                        IEnumerable<BuiltInCategory> required_analytical_models_categories = SystemGenerateCmd.RequiredAnalyticalModelCategories;
                        if (activeView != null)
                        {
                            ElementId categorId = Category.GetCategory(_doc, BuiltInCategory.OST_AnalyticalNodes).Id;
                            // The active view's template decides when it has one, else the view
                            // itself; if analytical nodes are visible there, they are unhidden in
                            // the new view too.
                            var viewByTemplate = (activeView.Document.GetElement(activeView.ViewTemplateId) as View) ?? activeView;
                            if (!viewByTemplate.GetCategoryHidden(categorId)) // fallback
                            {
                                required_analytical_models_categories = required_analytical_models_categories.Concat(new BuiltInCategory[] { BuiltInCategory.OST_AnalyticalNodes });
                            }
                        }
                        foreach (var bic in required_analytical_models_categories)
                        {
                            ElementId categoryId = Category.GetCategory(_doc, bic).Id;
                            if (subsysView3D.GetCategoryHidden(categoryId))
                            {
                                subsysView3D.SetCategoryHidden(categoryId, false);
                            }
                        }
                        trans.Commit();
                    }
                    catch (Exception) { trans.RollBack(); }
                }
            }
            return subsysView3D;

        }

        /// <summary>
        /// preliminary check for warnings, no elements in collections
        /// be careful to conclude all else from 'TRUE'
        /// </summary>
        /// <param name="view"></param>
        /// <returns>do the Analytical Models can be displayed?</returns>
        public static bool PreliminaryCheckViewUsability(View view, Document doc, RvtUIBulletin echo)
        {
            // True only when analytical categories are not hidden as a whole and no required
            // analytical category is missing; each failed check is reported through echo when
            // given.
            bool usable_1 = !view.AreAnalyticalModelCategoriesHidden;
            if (!usable_1 && echo != null)
            {
                echo(LocalResources.Instance.GetString("ANALYTICAL_MODEL_CATEGORIES_HIDDEN_INVIEW"));
            }
            string missing_1 = SystemGenerateCmd.GetMissingVisiblitiesInView(doc, view, SystemGenerateCmd.RequiredAnalyticalModelCategories);
            bool usable_2 = string.IsNullOrEmpty(missing_1);
            if (!usable_2 && echo != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(missing_1);
                sb.AppendLine(LocalResources.Instance.GetString("HINT_ONLY_VISIBLE_ELEMENTS_RESPECTED"));
                echo(sb.ToString());
            }
            return usable_1 && usable_2;
        }

        /// <summary>
        /// Example: levelName "Level 1" gives "3D / Subsystem Level 1", then made unique against
        /// view3D_names; an empty cleaned name leaves "3D / Subsystem".
        /// </summary>
        public static string CreateSubsystemViewnameProposal(string levelName, List<string> view3D_names)
        {
            StringBuilder sb = new StringBuilder("3D / Subsystem");
            var proposal_extension = SmoothSubsystemName(levelName);
            if (!string.IsNullOrEmpty(proposal_extension))
            {
                sb.Append(" ").Append(proposal_extension);
            }
            return Glossary.BuildUniqueName(sb.ToString(), view3D_names);
        }

        /// <summary>
        /// Replaces '%' and every invalid design name character with a space, trims, and strips
        /// trailing dots and spaces. Example: "Level 2%." becomes "Level 2 .", then "Level 2". Null
        /// or whitespace input returns an empty string.
        /// </summary>
        public static string SmoothSubsystemName(string subsystem_name)
        {
            if (string.IsNullOrWhiteSpace(subsystem_name))
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder(subsystem_name);
            
            // Removed '%' due Internal names in output/view/design-properties-Html may not contain '%'
            sb.Replace('%', ' ');
            UI.CommonConstants.InvalidDesignNameChars.ForEach(c => { sb.Replace(c, ' '); });

            var result = sb.ToString().Trim();
            if (result.EndsWith("."))
            {
                // normally for having a non conclusive attachment to the origin filename
                result = result.TrimEnd(new char[] { '.', ' ' });
            }
            return result;
        }

        /// <summary>
        /// Returns '%' followed by the invalid design name characters, the same set
        /// SmoothSubsystemName replaces.
        /// </summary>
        public static char[] SubsystemNameForbiddenChars()
        {
            // Removed '%' due Internal names in output/view/design-properties-Html may not contain '%'
            return (new char[] {'%'}).Concat(UI.CommonConstants.InvalidDesignNameChars).ToArray();
        }

        public static char[] SubsystemNameForbiddenCharsPrintable()
        {
            // Drops control characters, leaving only the forbidden characters that can be printed.
            return SubsystemNameForbiddenChars().Where(c => !char.IsControl(c)).ToArray();
        }
    }
}
