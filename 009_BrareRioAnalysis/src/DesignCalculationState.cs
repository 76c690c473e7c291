/*
 * Calculation states of a design; AssemblyInitializer resets designs to NotCalculated on Save As.
 */
namespace BrareRio.Analysis
{
    public enum DesignCalculationState
    {
        NotCalculated = 0,
        Calculated = 1,
        CalculationErrors = 2,
        CalculationOutOfDate = 3,
    }
}
