namespace BrareRio.Analysis.Data
{
    /// <summary>
    /// Section values: area A and shear areas Ay, Az [m2], torsion and bending moments of inertia
    /// It, Iy, Iz, Iyz [m4], centroid ys, zs and shear centre ysc, zsc [m], and the material's E,
    /// G [MPa] and unit weight gam [kN/m3].
    /// </summary>
    public class CrossSectionPhysics
    {
        public double A;
        public double Ay;
        public double Az;
        public double It;
        public double Iy;
        public double Iz;
        public double Iyz;
        public double ys;
        public double zs;
        public double ysc;
        public double zsc;
        public double E;
        public double G;
        public double gam;
    }
}
