// Stand-in for the Revit API (Autodesk.Revit.DB.View): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class View : Element
    {

        // Elements hidden in the view.

        private readonly HashSet<int> _hiddenElementIds = new HashSet<int>();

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

        public BoundingBoxXYZ CropBox { get; set; }

        public bool CropBoxActive { get; set; }

        public bool IsTemplate { get; set; }

        /// <summary>The template controlling the view, or InvalidElementId.</summary>
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
    }
}
