namespace BrareRio.Analysis.Data
{
    /// <summary>Required reinforcement of an area (slab, wall) at a node, in its local directions.</summary>
    public class AreaReinforcement : Reinforcement
    {
        public int NodeId;
        public Point Position;
        public Vector LocalX;
        public Vector LocalZ;
        public double LongitudinalUpperASO;
        public double TransverseUpperASQ;
        public double LongitudinalLowerASU;
        public double TransverseLowerASQ;
        public double TransverseStirrupASS;
        public double AreaDeterminant;
    }
}
