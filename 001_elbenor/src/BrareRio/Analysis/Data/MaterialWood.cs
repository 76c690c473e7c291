namespace BrareRio.Analysis.Data
{
    /// <summary>
    /// Adds no values; the type alone marks wood.
    /// </summary>
    public class MaterialWood : Material
    {
    }
}
