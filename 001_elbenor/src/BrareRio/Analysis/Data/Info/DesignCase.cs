namespace BrareRio.Analysis.Data.Info
{
    /// <summary>A design case of the results; several with one Id may differ in Type.</summary>
    public class DesignCase
    {
        public int Id;
        public string Name;
        public DesignType Type;

        public enum DesignType
        {
            Undefined = 0,
            Linesteel_Iterate,
            Linesteel_Design,
            Column_Design,
            Shell_Basic_Reinforcement,
            Shell_Detailed_Reinforcement,
            BeamConcrete,
            BeamSteel,
            Connections,
            Deflection,
            Punching,
        }
    }
}
