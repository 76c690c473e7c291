namespace BrareRio.Analysis.UI
{
    /// <summary>A bar size a reinforcement policy offers.</summary>
    public class RebarSpecification
    {
        public RebarSpecification(string label, double diameter, double sectionalArea)
        {
            Label = label;
            Diameter = diameter;
            SectionalArea = sectionalArea;
        }

        public string Label { get; }

        /// <summary>Unit: m.</summary>
        public double Diameter { get; }

        /// <summary>Unit: cm2.</summary>
        public double SectionalArea { get; }
    }
}
