namespace BrareRio.Analysis.Data
{
    /// <summary>Which area results are read: all, or the shell elements only.</summary>
    public enum AreaResultType
    {
        All = 0,
        Shell = 1,
    }
}
