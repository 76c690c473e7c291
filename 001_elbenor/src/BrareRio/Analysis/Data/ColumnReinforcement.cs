namespace BrareRio.Analysis.Data
{
    /// <summary>Required reinforcement of a column at the relative position Xi.</summary>
    public class ColumnReinforcement : Reinforcement
    {
        public double Xi;
        public double LongitudinalAs;
        public double ConstructiveAs;
        public double ShearReinforcement;
        public double Influence;
    }
}
