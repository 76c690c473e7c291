/*
 * The tendon kinds. TendonQuad, with the value zero, is the only one.
 */
namespace BrareRio.Analysis.Data.Info
{
    public enum TendonKind
    {
        TendonQuad = 0,
    }
}
