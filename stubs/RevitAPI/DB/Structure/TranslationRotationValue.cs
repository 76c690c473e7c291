// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.TranslationRotationValue): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    public enum TranslationRotationValue
    {
        Fixed,
        Release,
        Spring
    }
}
