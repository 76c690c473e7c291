// Stand-in for the Revit API (Autodesk.Revit.DB.View): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class View : Element
    {

        // Elements hidden in the view.

        private readonly HashSet<int> _hiddenElementIds = new HashSet<int>();

        /// <summary>
        /// Neither this nor the other setters here need an open transaction (only Duplicate and
        /// CreateViewTemplate check for one), while Revit throws when a view is changed outside a
        /// transaction.
        /// </summary>
        public void HideElements(ICollection<ElementId> elementIds)
        {
            foreach (ElementId id in elementIds)
                _hiddenElementIds.Add(id.IntegerValue);
        }

        public void UnhideElements(ICollection<ElementId> elementIds)
        {
            foreach (ElementId id in elementIds)
                _hiddenElementIds.Remove(id.IntegerValue);
        }

        /// <summary>False for the elements hidden in this view.</summary>
        public virtual bool ShowsElement(Element element) => !_hiddenElementIds.Contains(element.Id.IntegerValue);

        // Display of the view: detail level, direction, style, hidden categories, filters and overrides.

        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;

        /// <summary>Points from the model towards the viewer.</summary>
        public XYZ ViewDirection { get; set; } = XYZ.BasisZ;

        public DisplayStyle DisplayStyle { get; set; }

        private readonly HashSet<int> _hiddenCategoryIds = new HashSet<int>();

        public bool GetCategoryHidden(ElementId categoryId) => _hiddenCategoryIds.Contains(categoryId.IntegerValue);

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            if (hide)
                _hiddenCategoryIds.Add(categoryId.IntegerValue);
            else
                _hiddenCategoryIds.Remove(categoryId.IntegerValue);
        }

        private readonly ViewDisplayModel _displayModel = new ViewDisplayModel();

        public ViewDisplayModel GetViewDisplayModel() => _displayModel;

        private readonly List<ElementId> _filters = new List<ElementId>();
        private readonly Dictionary<int, OverrideGraphicSettings> _filterOverrides = new Dictionary<int, OverrideGraphicSettings>();
        private readonly Dictionary<int, OverrideGraphicSettings> _elementOverrides = new Dictionary<int, OverrideGraphicSettings>();
        private readonly Dictionary<int, OverrideGraphicSettings> _categoryOverrides = new Dictionary<int, OverrideGraphicSettings>();

        public IList<ElementId> GetOrderedFilters() => new List<ElementId>(_filters);

        public void AddFilter(ElementId filterId)
        {
            if (!_filters.Any(f => f.IntegerValue == filterId.IntegerValue))
                _filters.Add(filterId);
        }

        public ICollection<ElementId> GetFilters() => new List<ElementId>(_filters);

        public bool IsFilterApplied(ElementId filterId) => _filters.Any(f => f.IntegerValue == filterId.IntegerValue);

        public void RemoveFilter(ElementId filterId)
        {
            _filters.RemoveAll(f => f.IntegerValue == filterId.IntegerValue);
            _filterVisibility.Remove(filterId.IntegerValue);
        }

        private readonly Dictionary<int, bool> _filterVisibility = new Dictionary<int, bool>();

        public void SetFilterVisibility(ElementId filterId, bool visibility) => _filterVisibility[filterId.IntegerValue] = visibility;

        /// <summary>A view template has no graphics overrides of its own.</summary>
        public bool AreGraphicsOverridesAllowed() => !IsTemplate;

        public OverrideGraphicSettings GetFilterOverrides(ElementId filterId) =>
            _filterOverrides.TryGetValue(filterId.IntegerValue, out OverrideGraphicSettings s) ? s : new OverrideGraphicSettings();

        public void SetFilterOverrides(ElementId filterId, OverrideGraphicSettings settings) => _filterOverrides[filterId.IntegerValue] = settings;

        public OverrideGraphicSettings GetElementOverrides(ElementId elementId) =>
            _elementOverrides.TryGetValue(elementId.IntegerValue, out OverrideGraphicSettings s) ? s : new OverrideGraphicSettings();

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings settings) => _elementOverrides[elementId.IntegerValue] = settings;

        public OverrideGraphicSettings GetCategoryOverrides(ElementId categoryId) =>
            _categoryOverrides.TryGetValue(categoryId.IntegerValue, out OverrideGraphicSettings s) ? s : new OverrideGraphicSettings();

        public void SetCategoryOverrides(ElementId categoryId, OverrideGraphicSettings settings) => _categoryOverrides[categoryId.IntegerValue] = settings;

        /// <summary>The origin of the view plane.</summary>
        public XYZ Origin { get; set; } = XYZ.Zero;

        private BoundingBoxXYZ m_cropBox;

        /// <summary>A copy each way, as in Revit: a crop box read and changed is set back to take effect.</summary>
        public BoundingBoxXYZ CropBox { get => m_cropBox?.Copy(); set => m_cropBox = value?.Copy(); }

        public bool CropBoxActive { get; set; }

        public bool CropBoxVisible { get; set; } = true;

        /// <summary>The view scale, e.g. 100 for 1:100.</summary>
        public int Scale { get; set; } = 100;

        public bool AreAnnotationCategoriesHidden { get; set; }

        public bool AreImportCategoriesHidden { get; set; }

        /// <summary>
        /// Settable in this stub, while in Revit IsTemplate is read-only and fixed when the view is
        /// created.
        /// </summary>
        public bool IsTemplate { get; set; }

        /// <summary>The template controlling the view, or InvalidElementId.</summary>
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;

        // Duplicates, templates, temporary view modes and analysis display.

        public ViewDiscipline Discipline { get; set; } = ViewDiscipline.Coordination;

        /// <summary>The view's work plane, or null.</summary>
        public SketchPlane SketchPlane { get; set; }

        public bool AreModelCategoriesHidden { get; set; }

        public bool AreAnalyticalModelCategoriesHidden { get; set; }

        private ViewDisplayBackground _background;

        public void SetBackground(ViewDisplayBackground background) => _background = background;

        /// <summary>
        /// True for any valid id in this stub, while Revit returns false for categories the view
        /// cannot hide.
        /// </summary>
        public bool CanCategoryBeHidden(ElementId categoryId) => categoryId != null && categoryId != ElementId.InvalidElementId;

        /// <summary>Templates show no analysis results.</summary>
        public bool AllowsAnalysisDisplay() => !IsTemplate;

        /// <summary>
        /// The option is ignored in this stub. In Revit, whether a view can be duplicated depends
        /// on the option; some kinds of view cannot be duplicated as dependent.
        /// </summary>
        public bool CanViewBeDuplicated(ViewDuplicateOption duplicateOption) => !IsTemplate && Document != null;

        /// <summary>A copy of the view (same kind, display settings and parameter values) added to the document.</summary>
        public ElementId Duplicate(ViewDuplicateOption duplicateOption)
        {
            if (!CanViewBeDuplicated(duplicateOption))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The view cannot be duplicated.");
            // This stub always names the copy Name + " Copy 1", so a second duplicate repeats the
            // name, and WithDetailing copies no detail elements. Revit picks the next free number
            // and copies detailing for that option.
            return copy(false, Name + " Copy 1").Id;
        }

        /// <summary>A template made from the view's settings, added to the document.</summary>
        public View CreateViewTemplate()
        {
            Document.CheckModifiable();
            return copy(true, Name);
        }

        /// <summary>
        /// Filters, their visibility and overrides, element and category overrides, Scale and
        /// CropBoxVisible are not carried over here, while a view duplicated in Revit keeps its
        /// scale and visibility/graphics settings.
        /// </summary>
        private View copy(bool asTemplate, string name)
        {
            Document.CheckModifiable();
            var view = (View)System.Activator.CreateInstance(GetType(), true);
            view.Name = name;
            view.Category = Category;
            view.TypeId = TypeId;
            view.LevelId = LevelId;
            view.DetailLevel = DetailLevel;
            view.ViewDirection = ViewDirection;
            view.DisplayStyle = DisplayStyle;
            view.Origin = Origin;
            view.CropBox = CropBox;
            view.CropBoxActive = CropBoxActive;
            view.IsTemplate = asTemplate;
            view.ViewTemplateId = asTemplate ? ElementId.InvalidElementId : ViewTemplateId;
            view.Discipline = Discipline;
            view.AreModelCategoriesHidden = AreModelCategoriesHidden;
            view.AreAnalyticalModelCategoriesHidden = AreAnalyticalModelCategoriesHidden;
            view._background = _background;
            foreach (int id in _hiddenCategoryIds)
                view._hiddenCategoryIds.Add(id);
            Document.AddElement(view);
            foreach (Parameter parameter in GetOrderedParameters())
            {
                if (!parameter.HasValue)
                    continue;
                var p = view.LookupParameter(parameter.Definition.Name) ?? view.AddParameter(parameter.Definition);
                switch (parameter.StorageType)
                {
                    case StorageType.String: p.Set(parameter.AsString()); break;
                    case StorageType.Integer: p.Set(parameter.AsInteger()); break;
                    case StorageType.Double: p.Set(parameter.AsDouble()); break;
                    case StorageType.ElementId: p.Set(parameter.AsElementId()); break;
                }
            }
            return view;
        }

        /// <summary>Takes over the display settings of a template once (the view does not stay bound to it).</summary>
        public void ApplyViewTemplateParameters(View template)
        {
            // Only these settings are taken in this stub, while Revit applies every parameter the
            // template controls, such as scale, filters and visibility/graphics overrides.
            DetailLevel = template.DetailLevel;
            DisplayStyle = template.DisplayStyle;
            Discipline = template.Discipline;
            AreModelCategoriesHidden = template.AreModelCategoriesHidden;
            AreAnalyticalModelCategoriesHidden = template.AreAnalyticalModelCategoriesHidden;
            _background = template._background;
            _hiddenCategoryIds.Clear();
            foreach (int id in template._hiddenCategoryIds)
                _hiddenCategoryIds.Add(id);
        }

        private ICollection<ElementId> _nonControlledTemplateParameterIds = new List<ElementId>();

        /// <summary>The parameters a template can control: those of the view.</summary>
        public ICollection<ElementId> GetTemplateParameterIds() => GetOrderedParameters().Select(p => p.Id).Where(id => id != ElementId.InvalidElementId).ToList();

        public void SetNonControlledTemplateParameterIds(ICollection<ElementId> parameterIds) => _nonControlledTemplateParameterIds = parameterIds.ToList();

        public TemporaryViewModes TemporaryViewModes { get; } = new TemporaryViewModes();

        /// <summary>The template of the temporary view properties mode, or InvalidElementId.</summary>
        public ElementId TemporaryViewPropertiesId { get; private set; } = ElementId.InvalidElementId;

        public bool CanEnableTemporaryViewPropertiesMode() => !IsTemplate;

        public bool IsTemporaryViewPropertiesModeEnabled() => TemporaryViewModes.IsModeActive(TemporaryViewMode.TemporaryViewProperties);

        public bool EnableTemporaryViewPropertiesMode(ElementId templateId)
        {
            if (!CanEnableTemporaryViewPropertiesMode())
                return false;
            TemporaryViewPropertiesId = templateId;
            TemporaryViewModes.Active.Add(TemporaryViewMode.TemporaryViewProperties);
            return true;
        }

        private readonly HashSet<int> _temporarilyHiddenIds = new HashSet<int>();

        public bool IsTemporaryHideIsolateActive() => TemporaryViewModes.IsModeActive(TemporaryViewMode.TemporaryHideIsolate);

        public void HideElementsTemporary(ICollection<ElementId> elementIds)
        {
            foreach (ElementId id in elementIds)
                _temporarilyHiddenIds.Add(id.IntegerValue);
            if (!IsTemporaryHideIsolateActive())
                TemporaryViewModes.Active.Add(TemporaryViewMode.TemporaryHideIsolate);
        }

        /// <summary>Temporarily hides every other element of the document, replacing an earlier temporary hiding.</summary>
        public void IsolateElementsTemporary(ICollection<ElementId> elementIds)
        {
            var kept = new HashSet<int>();
            foreach (ElementId id in elementIds)
                kept.Add(id.IntegerValue);
            _temporarilyHiddenIds.Clear();
            if (Document != null)
                foreach (Element element in Document.Elements)
                    if (!kept.Contains(element.Id.IntegerValue) && element.Id != Id)
                        _temporarilyHiddenIds.Add(element.Id.IntegerValue);
            if (!IsTemporaryHideIsolateActive())
                TemporaryViewModes.Active.Add(TemporaryViewMode.TemporaryHideIsolate);
        }

        /// <summary>False for the elements the temporary hiding or isolation hides.</summary>
        public bool IsElementVisibleInTemporaryViewMode(TemporaryViewMode mode, ElementId elementId) =>
            mode != TemporaryViewMode.TemporaryHideIsolate || !_temporarilyHiddenIds.Contains(elementId.IntegerValue);

        /// <summary>Makes the temporary hiding permanent: those elements become hidden in the view.</summary>
        public void ConvertTemporaryHideIsolateToPermanent()
        {
            foreach (int id in _temporarilyHiddenIds)
                _hiddenElementIds.Add(id);
            _temporarilyHiddenIds.Clear();
            TemporaryViewModes.Active.Remove(TemporaryViewMode.TemporaryHideIsolate);
        }

        private ViewType? _viewType;

        /// <summary>The kind of view; unless set, taken from its class.</summary>
        public ViewType ViewType
        {
            // Unless set, every ViewPlan reports FloorPlan and every ViewSection reports Section.
            // Revit reports each view's own kind (CeilingPlan, Elevation, Detail and so on) and
            // has no setter for ViewType.
            get => _viewType ?? (this is View3D ? ViewType.ThreeD : this is ViewPlan ? ViewType.FloorPlan : this is ViewSection ? ViewType.Section : this is ViewSheet ? ViewType.DrawingSheet : ViewType.Undefined);
            set => _viewType = value;
        }

        public void DisableTemporaryViewMode(TemporaryViewMode mode)
        {
            TemporaryViewModes.Active.Remove(mode);
            if (mode == TemporaryViewMode.TemporaryViewProperties)
                TemporaryViewPropertiesId = ElementId.InvalidElementId;
        }
    }
}
