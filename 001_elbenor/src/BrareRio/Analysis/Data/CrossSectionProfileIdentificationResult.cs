namespace BrareRio.Analysis.Data
{
    /// <summary>
    /// What ProfileIdentify recognised in an outline: Identifier "RECT" or "CIRC" (empty when
    /// nothing was recognised), the extent in y and z, the offset of its centre, and Val1..Val3
    /// (the extents and, for a circle, the diameter).
    /// </summary>
    public class CrossSectionProfileIdentificationResult
    {
        public enum ResultType
        {
            NotIdentified = 0,
            Correct = 1,
        }

        public string Identifier = string.Empty;
        public ResultType Result = ResultType.NotIdentified;
        public double ExtendY;
        public double ExtendZ;
        public double OffsetY;
        public double OffsetZ;
        public double Val1;
        public double Val2;
        public double Val3;
    }
}
