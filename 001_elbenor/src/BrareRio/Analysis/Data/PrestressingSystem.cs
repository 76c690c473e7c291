/*
 * Maps a stored prestressing system record into one object with a tendon part and a duct part.
 * FromRecord copies the record's id, title and steel material number, then the tendon's area, wire
 * count, nominal force and unintended angle, and then the duct's values.
 */
namespace BrareRio.Analysis.Data
{
    /// <summary>
    /// A prestressing system: its steel material, tendon and duct. The callers name its title
    /// Designation and Name, and its steel material SteelMaterialNumber and MaterialId.
    /// </summary>
    public class PrestressingSystem
    {
        public int Id;
        public string Designation;
        public int SteelMaterialNumber;
        public PrestressingSystemTendon Tendon;
        public PrestressingSystemDuct Duct;

        /// <summary>
        /// Read-only alias with no storage of its own, so changing Designation changes Name as
        /// well.
        /// </summary>
        public string Name => Designation;

        /// <summary>
        /// Read-only alias that always returns SteelMaterialNumber.
        /// </summary>
        public int MaterialId => SteelMaterialNumber;

        /// <summary>
        /// Each call creates new tendon and duct objects, so two results never share them.
        /// </summary>
        internal static PrestressingSystem FromRecord(elbenor.fea.PrestressingSystemRecord r)
        {
            return new PrestressingSystem
            {
                Id = r.id,
                Designation = r.Designation,
                SteelMaterialNumber = r.material,
                Tendon = new PrestressingSystemTendon { Area = r.area, Wires = r.wires, NominalForce = r.nominal_force, UnintendedAngle = r.unintended_angle },
                Duct = new PrestressingSystemDuct
                {
                    AnchorSlip = r.anchor_slip,
                    DistanceToAxis = r.distance_to_axis,
                    DistanceToEdge = r.distance_to_edge,
                    FrictionCoeffRelease = r.friction_release,
                    FrictionCoeffStressing = r.friction_stressing,
                    InnerDiameterDuct = r.inner_diameter,
                    MinRadiusCurvature = r.min_radius,
                    OuterDiameterDuct = r.outer_diameter
                }
            };
        }
    }
}
