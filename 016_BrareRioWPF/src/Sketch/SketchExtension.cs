/*
 * Converts geometry points and vectors to WPF points, sorts anchor points by the side of a box
 * they sit on, and holds the brushes and stroke settings for drawing sketch construction lines.
 * The side tests are independent, so an anchor can be both left and top, while LeftBase,
 * RightBase, LeftCenter and RightCenter count as neither top nor bottom.
 */
using BrareRio.WPF.Math.Geo;
using System.Windows;
using System.Windows.Media;


namespace BrareRio.WPF.Sketch
{
    public static class Extensions
    {
        public static Point ToPoint(this Point2D p)
        {
            return new Point( p.X, p.Y );
        }
        /// <summary>
        /// The vector's components become the point's coordinates, so the vector is read as an
        /// offset from the origin.
        /// </summary>
        public static Point ToPoint(this Vector2D v)
        {
            return new Point(v.X, v.Y);
        }

        #region AnchorPointId

        /// <summary>
        /// Only the four Left anchors match, and any other value, including TopCenter, returns
        /// false.
        /// </summary>
        public static bool IsLeft(this AnchorPointId anchorPointId)
        {
            switch (anchorPointId)
            {
                case AnchorPointId.LeftTop:
                case AnchorPointId.LeftCenter:
                case AnchorPointId.LeftBottom:
                case AnchorPointId.LeftBase:
                    return true;
            }

            return false;
        }

        public static bool IsRight(this AnchorPointId anchorPointId)
        {
            switch (anchorPointId)
            {
                case AnchorPointId.RightTop:
                case AnchorPointId.RightCenter:
                case AnchorPointId.RightBottom:
                case AnchorPointId.RightBase:
                    return true;
            }

            return false;
        }
        /// <summary>
        /// LeftBase and RightBase are not counted as bottom here.
        /// </summary>
        public static bool IsBottom(this AnchorPointId anchorPointId)
        {
            switch (anchorPointId)
            {
                case AnchorPointId.LeftBottom:
                case AnchorPointId.RightBottom:
                case AnchorPointId.BottomCenter:
                    return true;
            }

            return false;
        }


        public static bool IsTop(this AnchorPointId anchorPointId)
        {
            switch (anchorPointId)
            {
                case AnchorPointId.LeftTop:
                case AnchorPointId.RightTop:
                case AnchorPointId.TopCenter:
                    return true;
            }

            return false;
        }
        #endregion
    }

    public class SketchConstructionLineStyle
    {
        /// <summary>
        /// These fields are static, so every instance shares one looked-up brush; if the lookup
        /// yields null, the next access tries again.
        /// </summary>
        private static Brush _triangleBrush;
        private static Brush _triangleLightenBrush;

        public Brush TriangleBrush
        {
            get => _triangleBrush ?? (_triangleBrush = PublicResources.GetBrush("TriangleDrawingBrush"));
        }
        public Brush TriangleLightenBrush
        {
            get =>
                _triangleLightenBrush ?? (_triangleLightenBrush = PublicResources.GetBrush("TriangleLightenDrawingBrush"));
        }

        /// <summary>
        /// The remaining properties belong to each instance, can be set, and start from these
        /// defaults.
        /// </summary>
        public Brush LineBrush { get; set; } = Brushes.Magenta;
        public double LineStrokeThickness { get; set; } = 1;
        public DoubleCollection LineStrokeDashArray { get; set; } = SketchArea.GetStrokeDashArrayPreset(SketchArea.StrokeDashArrayPreset.ShortDashed);
        public Brush ThumbBrush { get; set; } = Brushes.Black;
    }
}
