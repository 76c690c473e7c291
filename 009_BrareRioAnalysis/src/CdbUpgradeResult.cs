/*
 * Lists the three results a database check can report: up to date, upgraded or failed.
 */
namespace BrareRio.DB
{
    /// <summary>Outcome of BrarerioCdbInitializer.CheckAndUpgrade.</summary>
    public enum CdbUpgradeResult
    {
        UpToDate,
        Upgraded,
        Failed
    }
}
