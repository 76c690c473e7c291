/*
 * A rectangle stored under the beam kind, with bar diameters and offsets. CreateSectionCdb writes
 * only its width and height.
 */
namespace BrareRio.Analysis.Data
{
    public class CrossSectionRectangularBeam : CrossSectionRectangular
    {
        public double BarDiameterLower { get; set; }

        public double BarDiameterUpper { get; set; }

        public double BoundaryOffsetLower { get; set; }

        public double BoundaryOffsetUpper { get; set; }

        public double MaxBarDistance { get; set; }
    }
}
