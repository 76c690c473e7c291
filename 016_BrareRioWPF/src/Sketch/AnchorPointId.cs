namespace BrareRio.WPF.Sketch
{
    /// <summary>
    /// The point of a symbol that is placed at the given position. None and Default take the
    /// symbol's own default anchor.
    /// </summary>
    public enum AnchorPointId
    {
        None,
        Default = None,
        LeftTop,
        LeftCenter,
        LeftBase,
        LeftBottom,
        TopCenter,
        Center,
        BaseCenter,
        BottomCenter,
        RightTop,
        RightCenter,
        RightBase,
        RightBottom
    }
}
