namespace BrareRio.Analysis.Data
{
    public class CrossSectionLineReinforcement : CrossSectionReinforcementLayout
    {
        /// <summary>Start (A) and end (E) of the bar line in section coordinates.</summary>
        public double YA { get; set; }

        public double ZA { get; set; }

        public double YE { get; set; }

        public double ZE { get; set; }
    }
}
