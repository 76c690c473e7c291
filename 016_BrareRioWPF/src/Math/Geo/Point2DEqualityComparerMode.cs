namespace BrareRio.WPF.Math.Geo
{
    /// <summary>
    /// What a Point2DEqualityComparer compares; the default (XY) compares the distance.
    /// </summary>
    public enum Point2DEqualityComparerMode
    {
        XY,
        X,
        Y
    }
}
