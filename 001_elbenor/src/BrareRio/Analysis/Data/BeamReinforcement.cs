namespace BrareRio.Analysis.Data
{
    /// <summary>Required reinforcement of a beam at the relative position Xi.</summary>
    public class BeamReinforcement : Reinforcement
    {
        public double Xi;
        public double LongitudinalLowerAs;
        public double LongitudinalUpperAs;
        public double LongitudinalLateralAs;
        public double TransverseStirrupAsw;
        public double TransverseStirrupFlange;
        public double Influence;
    }
}
