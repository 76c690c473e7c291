namespace BrareRio.Analysis.Data
{
    /// <summary>
    /// Which support force rows GetSupportForces returns. The callers ask for the whole set under
    /// several names (ALL, N, Global, Reaction, INTERNAL, DisplacementOnly); the others pick one
    /// kind of evaluation.
    /// </summary>
    [System.Flags]
    public enum ForceType
    {
        SupportPointForcesNodal = 0x01,
        SupportPointForcesResultants = 0x02,
        SupportLineForcesDistributed = 0x04,
        SupportForcesAveraged = 0x08,
        ALL = SupportPointForcesNodal | SupportPointForcesResultants | SupportLineForcesDistributed | SupportForcesAveraged,
        N = ALL,
        Global = ALL,
        Reaction = ALL,
        INTERNAL = ALL,
        DisplacementOnly = ALL,
    }
}
