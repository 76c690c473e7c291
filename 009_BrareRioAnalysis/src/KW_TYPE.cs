namespace BrareRio.DB
{
    /// <summary>Key types (kwh) of the records in a CDB.</summary>
    public enum KW_TYPE
    {
        /// <summary>The materials: one record per material number (kwl).</summary>
        WING_MAT = 1
    }
}
