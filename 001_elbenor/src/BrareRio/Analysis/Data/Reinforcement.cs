namespace BrareRio.Analysis.Data
{
    /// <summary>Required reinforcement of one design case at the element given by its Guid.</summary>
    public abstract class Reinforcement
    {
        public int DesignCase;
        public string Guid;
        public int Id;
    }
}
