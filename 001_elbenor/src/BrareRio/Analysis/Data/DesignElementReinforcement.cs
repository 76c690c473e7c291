namespace BrareRio.Analysis.Data
{
    /// <summary>Required reinforcement of a design element at the relative position Xi.</summary>
    public class DesignElementReinforcement : Reinforcement
    {
        public double Xi;
        public double LongitudinalAs1;
        public double LongitudinalAs2;
        public double TransverseStirrupAsw;
        public double TransverseStirrupFlange;
        public double Influence;
    }
}
