namespace BrareRio.Analysis.Data
{
    /// <summary>Resultant forces of a wall at the relative position Xi along it.</summary>
    public class WallResultants : MemberResults
    {
    }
}
