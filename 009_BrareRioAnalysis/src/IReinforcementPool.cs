/*
 * Holds bar diameter names, diameter values and bar areas as lists, plus the index lookup for a
 * diameter.
 */
using System.Collections.Generic;

namespace BrareRio.Analysis
{
    public interface IReinforcementPool
    {
        List<string> BarDiameterNames { get; }

        List<double> BarDiameterValues { get; }

        List<double> BarAreas { get; }

        int GetBarDiameterIndex(double barDiameter);

    }
}
