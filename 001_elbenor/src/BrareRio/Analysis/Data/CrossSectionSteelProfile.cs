namespace BrareRio.Analysis.Data
{
    /// <summary>A rolled steel profile.</summary>
    public class CrossSectionSteelProfile : CrossSection
    {
        public enum ShapeTypeEnum
        {
            Other,
            Round,
            Pipe
        }

        public ShapeTypeEnum ShapeType { get; set; }

        /// <summary>Profile dimensions in millimetres, by the meaning of the shape type.</summary>
        public double Value1 { get; set; }

        public double Value3 { get; set; }
    }
}
