using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Analysis.UI
{
    /// <summary>The common bar diameters from 6 to 40 mm.</summary>
    public class ReinforcementDefaultPolicy : IReinforcementPolicies
    {
        private static ReinforcementDefaultPolicy _instance;
        public static ReinforcementDefaultPolicy Instance => _instance ?? (_instance = new ReinforcementDefaultPolicy());

        private readonly List<RebarSpecification> _bars;
        private readonly BarDiameterEqualityComparer _comparer = new BarDiameterEqualityComparer();

        /// <summary>
        /// Example: 12 mm gives the label "Ø12", a diameter of 0.012 m and an area of pi * 0.25 *
        /// 1.2 * 1.2 = 1.131 cm2.
        /// </summary>
        private ReinforcementDefaultPolicy()
        {
            // Sectional area in cm2 of a bar of d mm: pi * (d / 10)^2 / 4.
            _bars = new[] { 6, 8, 10, 12, 14, 16, 20, 25, 28, 32, 40 }
                .Select(mm => new RebarSpecification("Ø" + mm, mm * 0.001, System.Math.PI * 0.25 * (mm * 0.1) * (mm * 0.1)))
                .ToList();
        }

        /// <summary>
        /// The first bar is the smallest only because the list is ascending, so keep it sorted.
        /// </summary>
        public double MinimalBarDiameter => _bars[0].Diameter;

        public IEnumerable<RebarSpecification> GetRebarSpecifications() => _bars;

        public RebarSpecification GetRebarSpecification(double diameter) => _bars.FirstOrDefault(b => _comparer.Equals(b.Diameter, diameter));

        /// <summary>
        /// Exact, case-sensitive label match.
        /// </summary>
        public RebarSpecification GetRebarSpecification(string label) => _bars.FirstOrDefault(b => b.Label == label);
    }
}
