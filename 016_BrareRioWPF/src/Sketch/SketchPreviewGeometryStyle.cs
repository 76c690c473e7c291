using BrareRio.WPF.Math;
using System.Windows.Media;

namespace BrareRio.WPF.Sketch
{
    /// <summary>
    /// Helper class representing styling for preview sometry
    /// </summary>
    public class SketchPreviewGeometryStyle
    {
        /// <summary>
        /// Thumb size for moving scaling transforms
        /// </summary>
        public double ThumbSize
        {
            // The value is worked out on first read and then cached, so later changes to DpiFactor
            // are not picked up.
            get
            {
                if (!_thumbSize.HasValue)
                    _thumbSize = 12 * ResolutionAdapter.Instance.DpiFactor;
                return _thumbSize.Value;
            }
        }
        private double? _thumbSize = null;

        /// <summary>
        /// default preview geometry styling for line elements: magenta line
        /// </summary>
        public System.Windows.Media.Brush LineBrush { get; set; } = System.Windows.Media.Brushes.Magenta;

        /// <summary>
        /// default preview geometry styling for line elements: 1 pixel
        /// </summary>
        public double LineStrokeThickness { get; set; } = 1.0;

        /// <summary>
        /// default preview geometry styling for line elements: "short dashed line"
        /// </summary>
        public DoubleCollection LineStrokeDashArray { get; set; } = Sketch.SketchArea.GetStrokeDashArrayPreset(Sketch.SketchArea.StrokeDashArrayPreset.ShortDashed);

        /// <summary>
        /// Brush for "adjusthandles of the preview geometry"
        /// </summary>
        public System.Windows.Media.Brush ThumbBrush { get; set; } = System.Windows.Media.Brushes.Magenta;
    }
}
