// Stand-in for the Revit API (Autodesk.Revit.DB.MaterialFunctionAssignment): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum MaterialFunctionAssignment
    {
        None,
        Structure,
        Substrate,
        Insulation,
        Finish1,
        Finish2,
        Membrane,
        StructuralDeck
    }
}
