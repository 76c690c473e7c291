// Stand-in for the Revit API (Autodesk.Revit.DB.UnitType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum UnitType
    {
        UT_Length,
        UT_Area,
        UT_Angle,
        UT_Reinforcement_Area_per_Unit_Length
    }
}
