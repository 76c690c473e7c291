namespace BrareRio.Analysis.Data
{
    /// <summary>Internal forces of a design element (StructuralId: its number) at the relative position Xi.</summary>
    public class DesignElementResults : MemberResults
    {
    }
}
