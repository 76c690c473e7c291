namespace BrareRio.Integration
{
    /// <summary>
    /// Geometry of the CDB model objects.
    /// </summary>
    public static class CdbNodeExtensions
    {
        /// <summary>
        /// Global coordinates of the node.
        /// </summary>
        public static unsafe double[] xyz(this BrareRio.Analysis.Import.CdbNode node)
        {
            var data = node.Data;
            return new double[] { data.m_xyz[0], data.m_xyz[1], data.m_xyz[2] };
        }
    }
}
