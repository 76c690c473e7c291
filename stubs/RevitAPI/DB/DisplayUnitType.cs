// Stand-in for the Revit API (Autodesk.Revit.DB.DisplayUnitType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum DisplayUnitType
    {
        DUT_METERS,
        DUT_SQUARE_METERS,
        DUT_SQUARE_CENTIMETERS,
        DUT_SQUARE_CENTIMETERS_PER_METER,
        DUT_DEGREES_AND_MINUTES
    }
}
