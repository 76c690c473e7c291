namespace BrareRio.Analysis.Data
{
    /// <summary>
    /// Forces per unit length of an area at an FE node: moments MXX, MYY, MXY, membrane forces NXX,
    /// NYY, NXY and shear forces VX, VY in the local directions localX and localZ.
    /// </summary>
    public class AreaResults : Results
    {
        public int NodeId;
        public Point Position;
        public Vector localX;
        public Vector localZ;
        public double MXX;
        public double MYY;
        public double MXY;
        public double NXX;
        public double NYY;
        public double NXY;
        public double VX;
        public double VY;
    }
}
