namespace BrareRio.Analysis.Data
{
    /// <summary>
    /// Which positions along a member are read. StartEnd (also named Both) keeps the ends,
    /// StartMiddleEnd adds the middle; the callers ask for every stored position under the other
    /// names.
    /// </summary>
    public enum Locations
    {
        ALL = 0,
        Global = ALL,
        AllExtremesOnly = ALL,
        AVERAGED = ALL,
        Resultants = ALL,
        StartEnd = 1,
        Both = StartEnd,
        StartMiddleEnd = 2,
    }
}
