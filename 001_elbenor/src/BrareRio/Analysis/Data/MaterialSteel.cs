namespace BrareRio.Analysis.Data
{
    /// <summary>
    /// Adds no values; the type alone marks steel.
    /// </summary>
    public class MaterialSteel : Material
    {
    }
}
