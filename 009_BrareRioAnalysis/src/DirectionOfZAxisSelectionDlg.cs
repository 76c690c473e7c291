namespace BrareRio.Analysis
{
    /// <summary>
    /// The choice of the Z axis direction that the project resources dialog stores as an int
    /// (ProjectResourcesDlgData.DirectionOfZAxis): 0 upward, 1 downward, as CDBaseSystemAgent reads
    /// it back from the system's gravity direction. The window itself is not in the sources; its
    /// callers use only this choice.
    /// </summary>
    public class DirectionOfZAxisSelectionDlg
    {
        public enum DirectionOfZAxis
        {
            Upward = 0,
            Downward = 1
        }
    }
}
