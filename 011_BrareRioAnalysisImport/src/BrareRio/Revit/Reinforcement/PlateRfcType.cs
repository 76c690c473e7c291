namespace BrareRio.Revit.Reinforcement
{
    /// <summary>
    /// The reinforcement layers of a plate; Common.ReinforcementData2d keys its areas by them.
    /// </summary>
    public enum PlateRfcType
    {
    }
}
