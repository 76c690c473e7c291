/*
 * Column member forces; every field comes from MemberResults.
 */
namespace BrareRio.Analysis.Data
{
    public class ColumnResults : MemberResults
    {
    }
}
