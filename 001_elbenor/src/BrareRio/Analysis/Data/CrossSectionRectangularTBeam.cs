namespace BrareRio.Analysis.Data
{
    /// <summary>A beam with a plate on top (or below, for an upstand beam).</summary>
    public class CrossSectionRectangularTBeam : CrossSectionRectangularBeam
    {
        public double PlateWidth { get; set; }

        public double PlateThickness { get; set; }

        public bool UpstandBeam { get; set; }
    }
}
