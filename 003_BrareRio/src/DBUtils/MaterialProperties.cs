using Autodesk.Revit.DB.Structure;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Structural values of a material as the analysis takes them: strengths in N/mm², density in
    /// kg/m³.
    /// </summary>
    public class MaterialProperties
    {
        public StructuralMaterialType Class = StructuralMaterialType.Undefined;
        public double ConcreteCompression;
        public double YieldStress;
        public double TensileStrength;
        public double Density;
        public double WoodBendingStrength;
    }
}
