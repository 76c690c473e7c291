namespace BrareRio.Analysis
{
    /// <summary>
    /// The support force of one element in one load case of the upper subsystem, summed over its
    /// support rows (kN, global axes); written from LoadTransferExportablesFactory, its caller.
    /// </summary>
    public class LoadTransferForceResultant
    {
        public double PX { get; set; }
        public double PY { get; set; }
        public double PZ { get; set; }

        /// <summary>The kind of support the force comes from: 'P' point, 'L' line.</summary>
        public char SourceElement { get; set; }
    }
}
