/*
 * Declares getters for sleeve outer and interior heights, upper and lower joints, and hole sizes
 * along X and Y.
 */
namespace BrareRio.Analysis.Exportables
{
    internal interface ISleeveFoundationDimensions
    {
        double getSleeveOuterHigh ();
        double getSleeveInteriorHigh ();
        double getUpperJoint ();
        double getLowerJoint ();
        double getHoleX ();
        double getHoleY ();
    }

}
