namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// Reinforcement values of a quad at one point (areas and covers, named as in CdbQuadRFC).
    /// </summary>
    public class QuadRFC
    {
        public double Aso { get; set; }
        public double Asoq { get; set; }
        public double Asu { get; set; }
        public double Asuq { get; set; }
        public double Asoi { get; set; }
        public double Asui { get; set; }
        public double Ass { get; set; }
        public double Rio { get; set; }
        public double Rioq { get; set; }
        public double Riu { get; set; }
        public double Riuq { get; set; }
        public double Rioi { get; set; }
        public double Riui { get; set; }
    }
}
