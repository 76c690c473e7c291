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

        public double Value2 { get; set; }

        public double Value3 { get; set; }

        /// <summary>The catalogue name of the profile, e.g. HEB or RHS.</summary>
        public string ProfileType { get; set; } = string.Empty;

        public double RotationAngle { get; set; }

        /// <summary>Half of the profile, cut along its axis.</summary>
        public bool Bisected { get; set; }
    }
}
