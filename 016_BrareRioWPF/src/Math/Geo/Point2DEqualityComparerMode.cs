namespace BrareRio.WPF.Math.Geo
{
    /// <summary>
    /// What a Point2DEqualityComparer compares; the default (XY) compares the distance.
    /// </summary>
    public enum Point2DEqualityComparerMode
    {
        XY,
        X,
        Y,
        // The cross-section sketch's (007) names: a width chain (points sorted along X) keeps one
        // point per X, a height chain (sorted along Y) one per Y.
        CompareY_X = X,
        CompareX_Y = Y
    }
}
