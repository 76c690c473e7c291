using System.Collections.Generic;

namespace BrareRio.Analysis.UI
{
    /// <summary>The bar sizes reinforcement may be made of.</summary>
    public interface IReinforcementPolicies
    {
        /// <summary>Unit: m.</summary>
        double MinimalBarDiameter { get; }

        IEnumerable<RebarSpecification> GetRebarSpecifications();

        /// <summary>The bar of that diameter (m), or null.</summary>
        RebarSpecification GetRebarSpecification(double diameter);

        /// <summary>The bar of that label, or null.</summary>
        RebarSpecification GetRebarSpecification(string label);
    }
}
