// Stand-in for the Revit API (Autodesk.Revit.Creation.Application): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Creation
{
  /// <summary>Creates objects that belong to no document.</summary>
  public class Application
  {
    public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
    public Options NewGeometryOptions() => new Options();
    public InstanceBinding NewInstanceBinding() => new InstanceBinding();
    public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
    public TypeBinding NewTypeBinding() => new TypeBinding();
    public CategorySet NewCategorySet() => new CategorySet();
  }
}
