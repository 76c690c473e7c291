/*
 * Holds one reinforcement bar as a point: its layer, its position Y and Z in the section plane,
 * and its bar diameter. Fill it either through the four-value constructor or property by property
 * after the empty one.
 */
namespace BrareRio.Analysis.Data
{
    public class CrossSectionPointReinforcement
    {
        public CrossSectionPointReinforcement()
        {
        }

        public CrossSectionPointReinforcement(int layerId, double y, double z, double barDiameter)
        {
            LayerId = layerId;
            Y = y;
            Z = z;
            BarDiameter = barDiameter;
        }

        public int LayerId { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double BarDiameter { get; set; }
    }
}
