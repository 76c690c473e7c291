namespace BrareRio.Analysis.Data
{
    /// <summary>A material of the database: moduli E and G [MPa], Poisson's ratio mue, unit weight gam [kN/m3].</summary>
    public class Material
    {
        public int Id;
        public string Designation;
        public double E;
        public double G;
        public double mue;
        public double gam;
    }
}
