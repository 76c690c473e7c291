namespace BrareRio.Analysis.Data
{
    /// <summary>The tendon of a prestressing system: area [mm2], wires, nominal force [kN], unintended angle [rad/m].</summary>
    public class PrestressingSystemTendon
    {
        public double Area;
        public int Wires;
        public double NominalForce;
        public double UnintendedAngle;
    }
}
