// Stand-in for the Revit API (Autodesk.Revit.DB.StructuralAsset): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>Physical (structural) values of a material, in internal units.</summary>
    public class StructuralAsset
    {
        public StructuralAsset(string name, StructuralAssetClass assetClass)
        {
            Name = name;
            StructuralAssetClass = assetClass;
        }

        public string Name { get; set; }

        public StructuralAssetClass StructuralAssetClass { get; }

        /// <summary>A finer class, such as the kind of metal.</summary>
        public string SubClass { get; set; } = "";

        public double ConcreteCompression { get; set; }

        public double MinimumYieldStress { get; set; }

        public double MinimumTensileStrength { get; set; }

        public double Density { get; set; }

        public double WoodBendingStrength { get; set; }
    }
}
