// The half of AnalysisDesignWorkflow that is missing from the repo (the other halves:
// AnalysisDesignWorkflow.Combinations.cs, .Slab.cs, .Beam.cs, .Column.cs): written from its callers
// (the design commands, the design browser's action table, AssemblyInitializer's document events,
// ProjectSettings).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The steps of the analysis and design workflow: keeping the design catalogue
    /// (AnalysisDesignManager) in step with the document and the elements that carry a design.
    /// A design is stored in its own storage element (IStorableData); an element names its design
    /// in its structural properties (ESProperties.Design) and is a follower of that design.
    /// </summary>
    public static partial class AnalysisDesignWorkflow
    {
        /// <summary>Elements added to the document that may be copies of elements with a design.</summary>
        private static readonly List<ElementId> s_scheduledElements = new List<ElementId>();

        #region document storage

        /// <summary>Writes every design of the catalogue to its storage element and deletes the storage of discarded designs.</summary>
        public static void StoreAnalysisDesignManagerData(Document doc)
        {
            if (doc == null)
                return;
            var manager = AnalysisDesignManager.Instance;
            Store(doc, manager.GetTypedDesignItems<ColumnDesignItem>(), manager.GetTypedGarbageDesignItems<ColumnDesignItem>());
            Store(doc, manager.GetTypedDesignItems<BeamDesignItem>(), manager.GetTypedGarbageDesignItems<BeamDesignItem>());
            Store(doc, manager.GetTypedDesignItems<SlabDesignItem>(), manager.GetTypedGarbageDesignItems<SlabDesignItem>());
            manager.EmptyDesignGarbageCan();
        }

        private static void Store<T>(Document doc, List<T> items, List<T> garbage) where T : DesignItemBase, IStorableData, new()
        {
            foreach (T item in garbage)
                item.MarkForDelete();
            List<T> all = items.Concat(garbage.Where(g => ((IStorableData)g).ElementId < 0)).ToList();
            if (all.Count > 0)
                StorableDataHelper<T>.Write(doc, all);
        }

        /// <summary>Fills the catalogue of the current document with the designs stored in it.</summary>
        public static void RestoreAnalysisDesignManagerData(Document doc)
        {
            if (doc == null)
                return;
            var items = new List<DesignItemBase>();
            items.AddRange(StorableDataHelper<ColumnDesignItem>.Read(doc) ?? new List<ColumnDesignItem>());
            items.AddRange(StorableDataHelper<BeamDesignItem>.Read(doc) ?? new List<BeamDesignItem>());
            items.AddRange(StorableDataHelper<SlabDesignItem>.Read(doc) ?? new List<SlabDesignItem>());
            AnalysisDesignManager.Instance.Initialize(items);
        }

        /// <summary>Drops the followers whose elements are no longer in the document; a design left without followers is discarded.</summary>
        public static void PurgeAnalysisDesignReferences(Document doc)
        {
            if (doc == null)
                return;
            var dangling = AnalysisDesignManager.Instance.GetDesignItems()
                .SelectMany(d => d.Followers)
                .Where(f => doc.GetElement(f.UniqueId) == null)
                .ToList();
            if (dangling.Count > 0)
                AnalysisDesignManager.Instance.Remove(dangling);
        }

        /// <summary>
        /// A design whose listing (&lt;category&gt;_&lt;name&gt;.plb) is not in the design directory of
        /// the current working directory counts as not calculated.
        /// </summary>
        public static void UpdateAllDesignStatesByCheckingFiles(Document doc)
        {
            foreach (DesignItemBase design in AnalysisDesignManager.Instance.GetDesignItems())
            {
                string dir = AnalysisDesignUtil.DesignSubdirectoryPath(doc, design.Category);
                bool hasResults;
                try
                {
                    hasResults = !string.IsNullOrEmpty(dir) &&
                        File.Exists(Path.Combine(dir, AnalysisDesignUtil.CreateDesignFileName(design.Category, design.Name) + ".plb"));
                }
                catch (ArgumentException)
                {
                    hasResults = false;
                }

                if (!hasResults && design.CalculationState != DesignCalculationState.NotCalculated)
                    design.CalculationState = DesignCalculationState.NotCalculated;
            }
        }

        #endregion

        #region document changes

        /// <summary>A calculated design one of whose elements changed is out of date.</summary>
        public static void DoModificationPostprocessing(Document doc, ICollection<ElementId> modified)
        {
            if (modified == null || modified.Count == 0)
                return;
            var ids = new HashSet<int>(modified.Select(id => id.IntegerValue));
            foreach (DesignItemBase design in AnalysisDesignManager.Instance.GetDesignItems())
            {
                if (design.CalculationState == DesignCalculationState.Calculated && design.Followers.Any(f => ids.Contains(f.ElementId)))
                    design.CalculationState = DesignCalculationState.CalculationOutOfDate;
            }
        }

        /// <summary>Notes an added element for ReworkScheduledElementsAfterCopy.</summary>
        public static void ScheduleElement(ElementId id)
        {
            if (id != null && !s_scheduledElements.Contains(id))
                s_scheduledElements.Add(id);
        }

        /// <summary>
        /// A copied element carries the design name of its original in its properties but is no
        /// follower yet: it joins that design. The scheduled elements are done afterwards.
        /// </summary>
        public static void ReworkScheduledElementsAfterCopy(Document doc)
        {
            var scheduled = s_scheduledElements.ToList();
            s_scheduledElements.Clear();
            if (doc == null)
                return;

            var pmgr = new Properties.PropertyManager(doc);
            foreach (ElementId id in scheduled)
            {
                Element element = doc.GetElement(id);
                string name = element == null ? null : pmgr.getProperties(element)?.Design;
                if (string.IsNullOrEmpty(name) || AnalysisDesignManager.Instance.FindFollower(id.IntegerValue) != null)
                    continue;
                DesignItemBase design = AnalysisDesignManager.Instance.GetDesignItems().FirstOrDefault(d => d.Name == name);
                if (design == null)
                    continue;
                var followers = new List<DesignFollower> { CreateDesignFollower(element) };
                switch (design.Category)
                {
                    case DesignCategory.Column: AnalysisDesignManager.Instance.Add<ColumnDesignItem>(name, followers); break;
                    case DesignCategory.Beam: AnalysisDesignManager.Instance.Add<BeamDesignItem>(name, followers); break;
                    case DesignCategory.Slab: AnalysisDesignManager.Instance.Add<SlabDesignItem>(name, followers); break;
                }
            }
        }

        #endregion

        #region assignment

        /// <summary>
        /// The design the elements share: empty when none has a design, null when they carry
        /// different ones (or only some of them carry one). An element with an analytical model is
        /// read through it, where the design is assigned.
        /// </summary>
        public static string GetDesignName(Document doc, IEnumerable<ElementId> ids)
        {
            var pmgr = new Properties.PropertyManager(doc);
            var names = ids.Select(id => doc.GetElement(id)).Select(e => pmgr.getProperties(e?.GetAnalyticalModel() ?? e)?.Design ?? string.Empty).Distinct().ToList();
            if (names.Count == 0)
                return string.Empty;
            return names.Count == 1 ? names[0] : null;
        }

        /// <summary>
        /// Makes the elements followers of the design of type T named designName (taking them from
        /// any other design) and writes the name into their properties, in one transaction.
        /// </summary>
        public static bool AssignDesignToElements<T>(Document doc, string designName, List<ElementId> ids) where T : DesignItemBase, new()
        {
            if (doc == null || string.IsNullOrWhiteSpace(designName) || ids == null || ids.Count == 0)
                return false;
            List<Element> elements = ids.Select(id => doc.GetElement(id)).Where(e => e != null).ToList();
            if (elements.Count == 0)
                return false;

            using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(doc, "Assign Design"))
            {
                if (t.Start() != TransactionStatus.Started)
                    return false;
                var pmgr = new Properties.PropertyManager(doc);
                foreach (Element element in elements)
                {
                    Properties.ESProperties properties = pmgr.getProperties(element);
                    if (properties == null)
                        continue;
                    properties.Design = designName;
                    pmgr.StoreProperties(element, properties);
                }
                if (!AnalysisDesignManager.Instance.Add<T>(designName, elements.Select(CreateDesignFollower).ToList()))
                {
                    t.RollBack();
                    return false;
                }
                return t.Commit() == TransactionStatus.Committed;
            }
        }

        /// <summary>
        /// The name a design shows for its element: the element's name and id. With
        /// physicalElement set, an analytical model is named after the element it belongs to.
        /// </summary>
        public static string CreateDesignFollowerName(Element element, bool physicalElement)
        {
            if (element == null)
                return string.Empty;
            Element named = element;
            if (physicalElement && element is Autodesk.Revit.DB.Structure.AnalyticalModel analytical)
                named = element.Document.GetElement(analytical.GetElementId()) ?? element;
            return string.Format("{0} [{1}]", named.Name, named.Id.IntegerValue);
        }

        /// <summary>The elements of the category whose analytical models carry a design name that matches.</summary>
        private static IEnumerable<Element> ElementsByDesign(Document doc, BuiltInCategory category, Func<string, bool> match)
        {
            var pm = new Properties.PropertyManager(doc);
            return new FilteredElementCollector(doc).OfCategory(category).WhereElementIsNotElementType()
                .Where(e => match(pm.getProperties(e.GetAnalyticalModel())?.Design));
        }

        private static DesignFollower CreateDesignFollower(Element element)
        {
            return new DesignFollower(element.UniqueId, element.Id.IntegerValue, CreateDesignFollowerName(element, true));
        }

        /// <summary>Selects the follower's element (the design browser's edit action for a follower).</summary>
        public static void SelectDesignFollower(UIApplication app, object data)
        {
            if (!(data is DesignFollower follower))
                return;
            UIDocument uiDoc = app.ActiveUIDocument;
            Element element = uiDoc.Document.GetElement(follower.UniqueId);
            if (element != null)
                uiDoc.Selection.SetElementIds(new List<ElementId> { element.Id });
        }

        #endregion
    }
}
