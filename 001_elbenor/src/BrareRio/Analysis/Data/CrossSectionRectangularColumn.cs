/*
 * A rectangle stored under the column kind. CreateSectionCdb writes only its width and height.
 */
namespace BrareRio.Analysis.Data
{
    public class CrossSectionRectangularColumn : CrossSectionRectangular
    {
        public double BarDiameter { get; set; }

        public double BoundaryOffset { get; set; }

        public int CornerFactor { get; set; } = 1;

        public bool BarBundeled { get; set; }
    }
}
