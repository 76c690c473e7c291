// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.ElementStructuralTypeFilter): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
  /// <summary>Passes the family instances of the given structural type.</summary>
  public class ElementStructuralTypeFilter : ElementQuickFilter
  {
    private readonly StructuralType m_structuralType;
    public ElementStructuralTypeFilter(StructuralType structuralType) : this(structuralType, false) { }
    public ElementStructuralTypeFilter(StructuralType structuralType, bool inverted) : base(inverted) { m_structuralType = structuralType; }
    internal override bool Passes(Element element) => element is FamilyInstance fi && fi.StructuralType == m_structuralType;
  }
}
