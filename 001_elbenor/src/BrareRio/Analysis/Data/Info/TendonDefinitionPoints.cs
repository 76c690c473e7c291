namespace BrareRio.Analysis.Data.Info
{
    /// <summary>A definition point of a tendon: station S, offsets U/V, slopes DUS/DVS, DL/DR and its position.</summary>
    public class TendonDefinitionPoints
    {
        public double S;
        public double U;
        public double V;
        public double DUS;
        public double DVS;
        public double DL;
        public double DR;
        public Point Position;
        public int TendonStationType;
    }
}
