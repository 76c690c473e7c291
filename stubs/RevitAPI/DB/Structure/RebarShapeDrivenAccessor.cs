// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.RebarShapeDrivenAccessor): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>Layout data of a shape-driven rebar set.</summary>
    public class RebarShapeDrivenAccessor
    {
        internal RebarShapeDrivenAccessor(Line distributionPath)
        {
            DistributionPath = distributionPath;
        }

        internal Line DistributionPath { get; }

        public Line GetDistributionPath() => DistributionPath;
    }
}
