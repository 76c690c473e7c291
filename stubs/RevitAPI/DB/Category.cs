// Stand-in for the Revit API (Autodesk.Revit.DB.Category): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class Category
  {
    internal Category(ElementId id, string name, CategoryType categoryType = CategoryType.Model)
    {
      Id = id;
      Name = name;
      CategoryType = categoryType;
    }

    public ElementId Id { get; }
    public string Name { get; set; }
    public CategoryType CategoryType { get; }
    public Category Parent { get; internal set; }
    internal Document Document { get; set; }
    public bool IsValidObject => true;
    public Color LineColor { get; set; } = new Color(0, 0, 0);
    /// <summary>The material elements of the category show when they have none, or null.</summary>
    public Material Material { get; set; }

    public BuiltInCategory BuiltInCategory => Enum.IsDefined(typeof(BuiltInCategory), Id.IntegerValue) ? (BuiltInCategory)Id.IntegerValue : BuiltInCategory.INVALID;

    public CategoryNameMap SubCategories { get; } = new CategoryNameMap();

    private readonly Dictionary<GraphicsStyleType, int> m_lineWeights = new Dictionary<GraphicsStyleType, int>();
    private readonly Dictionary<GraphicsStyleType, ElementId> m_linePatternIds = new Dictionary<GraphicsStyleType, ElementId>();
    private readonly HashSet<int> m_hiddenInViews = new HashSet<int>();

    public int? GetLineWeight(GraphicsStyleType graphicsStyleType) => m_lineWeights.TryGetValue(graphicsStyleType, out int w) ? w : (int?)null;
    public void SetLineWeight(int lineWeight, GraphicsStyleType graphicsStyleType) => m_lineWeights[graphicsStyleType] = lineWeight;
    public void SetLinePatternId(ElementId linePatternId, GraphicsStyleType graphicsStyleType) => m_linePatternIds[graphicsStyleType] = linePatternId;

    /// <summary>Whether the category is shown in the view.</summary>
    public bool get_Visible(View view) => !m_hiddenInViews.Contains(view.Id.IntegerValue);
    /// <summary>Whether the category's visibility can be switched in the view.</summary>
    public bool get_AllowsVisibilityControl(View view) => true;
    public bool IsReadOnly => false;
    public void set_Visible(View view, bool visible) { if (visible) m_hiddenInViews.Remove(view.Id.IntegerValue); else m_hiddenInViews.Add(view.Id.IntegerValue); }

    private readonly Dictionary<GraphicsStyleType, GraphicsStyle> m_graphicsStyles = new Dictionary<GraphicsStyleType, GraphicsStyle>();
    /// <summary>The category's graphics style of the kind (one per kind, made on first use), an element of the document.</summary>
    public GraphicsStyle GetGraphicsStyle(GraphicsStyleType graphicsStyleType)
    {
      if (!m_graphicsStyles.TryGetValue(graphicsStyleType, out GraphicsStyle style))
        Document.AddElement(m_graphicsStyles[graphicsStyleType] = style = new GraphicsStyle { Name = Name, GraphicsStyleCategory = this });
      return style;
    }

    public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.Settings.Categories.get_Item(categoryId);
    /// <summary>False for INVALID and for values outside the enumeration.</summary>
    public static bool IsBuiltInCategoryValid(BuiltInCategory categoryId) => categoryId != BuiltInCategory.INVALID && System.Enum.IsDefined(typeof(BuiltInCategory), categoryId);
    public static Category GetCategory(Document document, ElementId categoryId) => document.Settings.Categories.get_Item(categoryId);
  }
}
