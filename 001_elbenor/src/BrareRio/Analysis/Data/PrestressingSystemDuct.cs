/*
 * Plain values of the duct, filled by PrestressingSystem.FromRecord from the stored record's
 * anchor slip, distances, friction coefficients, diameters and minimum radius.
 */
namespace BrareRio.Analysis.Data
{
    /// <summary>The duct of a prestressing system.</summary>
    public class PrestressingSystemDuct
    {
        public double AnchorSlip;
        public double DistanceToAxis;
        public double DistanceToEdge;
        public double FrictionCoeffRelease;
        public double FrictionCoeffStressing;
        public double InnerDiameterDuct;
        public double MinRadiusCurvature;
        public double OuterDiameterDuct;
    }
}
