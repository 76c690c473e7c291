/*
 * Holds one reinforcement placement: a name, a count defaulting to one, and the total steel area
 * in cm², with its m² equivalent.
 */
namespace BrareRio.Analysis.UI
{
    public class RebarPlacementInfo
    {
        /// <summary>
        /// As total. Unit: cm2 (as displayed!)
        /// </summary>
        public double As { get; set; }

        public double AsM2
        {
            get
            {
                // 1 cm² is 1e-4 m², so As = 12.5 gives 0.00125.
                return As * 1e-4;
            }
        }

        public int Count { get; set; } = 1;

        public string Name { get; set; } = string.Empty;

    }
}
