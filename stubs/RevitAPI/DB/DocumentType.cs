// Stand-in for the Revit API (Autodesk.Revit.DB.DocumentType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum DocumentType
    {
        Project,
        Family,
        Template,
        FamilyTemplate,
        BuildingComponent,
        IFC,
        Other,
    }
}
