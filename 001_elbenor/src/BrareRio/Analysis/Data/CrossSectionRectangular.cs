namespace BrareRio.Analysis.Data
{
    /// <summary>A rectangle of a width and a height.</summary>
    public class CrossSectionRectangular : CrossSection
    {
        public double Width { get; set; }

        public double Height { get; set; }
    }
}
