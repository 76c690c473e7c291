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
        RightBottom,
        // The names the cross-section sketch (007) uses for these anchors.
        H_CENTER_TOP = TopCenter,
        H_CENTER_BOTTOM = BottomCenter,
        H_CENTER_BASELINE = BaseCenter,
        V_CENTER_LEFT = LeftCenter,
        V_CENTER_RIGHT = RightCenter,
        H_CENTER_RIGHT = RightCenter,
        BASELINE_RIGHT = RightBase,
        GLYPH_LOWER_LEFT = LeftBottom
    }
}
