namespace BrareRio.Analysis.Data
{
    /// <summary>Bars laid along a boundary loop at a cover from it.</summary>
    public class CrossSectionPeriphericReinforcement : CrossSectionReinforcementLayout
    {
        public double Cover { get; set; }
    }
}
