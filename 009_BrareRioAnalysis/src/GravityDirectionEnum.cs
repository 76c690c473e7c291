namespace BrareRio.DB
{
    /// <summary>The axis gravity acts along, as the system record keeps it.</summary>
    public enum GravityDirectionEnum
    {
        AxisY = 0,
        AxisZ = 1
    }
}
