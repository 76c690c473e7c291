namespace BrareRio.Analysis.Data
{
    /// <summary>A solid or hollow circle.</summary>
    public class CrossSectionCircular : CrossSection
    {
        public double OuterDiameter { get; set; }

        /// <summary>Zero for a solid section.</summary>
        public double InnerDiameter { get; set; }

        /// <summary>Distance of the bars from the outer edge.</summary>
        public double BoundaryOffset { get; set; }
    }
}
