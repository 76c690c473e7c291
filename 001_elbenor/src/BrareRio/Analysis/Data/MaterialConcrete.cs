namespace BrareRio.Analysis.Data
{
    /// <summary>Concrete: characteristic compressive strength fck and mean tensile strength ftm [MPa].</summary>
    public class MaterialConcrete : Material
    {
        public double fck;
        public double ftm;
    }
}
