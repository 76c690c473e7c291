/*
 * Declares getters for a foundation's width, length, outer and interior heights, and its
 * eccentricities along X and Y.
 */
namespace BrareRio.Analysis.Exportables
{
    internal interface IStructuralFoundationDimensions
    {
        double getFoundationWidth ();
        double getFoundationLength ();
        double getFoundationOuterHigh ();
        double getFoundationInteriorHigh ();
        double getEccentricityX ();
        double getEccentricityY ();
    }
}
