namespace BrareRio.Analysis.Data
{
    /// <summary>A section whose kind is not known.</summary>
    public class CrossSectionUnspecified : CrossSection
    {
    }
}
