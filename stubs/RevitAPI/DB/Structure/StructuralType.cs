// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.StructuralType): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Structure
{
  public enum StructuralType
  {
    NonStructural,
    Beam,
    Brace,
    Column,
    Footing,
    UnknownFraming
  }
}
