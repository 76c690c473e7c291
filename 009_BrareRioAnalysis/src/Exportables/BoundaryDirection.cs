/*
 * Names three boundary axes with fixed values zero, one and two.
 */
namespace BrareRio.Analysis.Exportables
{
    internal enum BoundaryDirection 
    {
        X = 0,
        Y = 1,
        Z = 2
    };
}
