using System;

namespace BrareRio.WPF.Sketch
{
    /// <summary>
    /// How a glyph symbol is mirrored about its placed anchor: AtX flips it across the horizontal
    /// line, AtY across the vertical line, both together give a point reflection.
    /// </summary>
    [Flags]
    public enum GlyphSymbolMirror
    {
        No = 0,
        AtX = 1,
        AtY = 2
    }
}
