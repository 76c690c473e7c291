/*
 * Lists the reasons a design can change: it is removed, selected or renamed.
 */
namespace BrareRio.Analysis
{
    public enum AnalysisDesignChangedReason
    {
        DesignRemoved = 0,
        DesignSelected = 1,
        DesignRenamed = 2,
    }
}
