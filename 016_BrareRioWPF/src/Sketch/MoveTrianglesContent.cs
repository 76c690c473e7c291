/*
 * Builds a square canvas, three triangle sizes wide, with one triangle-brushed square centred on
 * each edge and rotated so the four face different ways, and exposes it as scene thumb content.
 * Lighten swaps the fill of all four between a normal and a lightened brush. Both brushes are
 * fetched from PublicResources on first use and cached in static fields shared by every instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BrareRio.WPF.Sketch
{
    public class MoveTrianglesContent: InteractiveSketchArea.ISceneThumbContent
    {
        #region Fileds
        /// <summary>
        /// Static cache shared across instances; if the lookup returns null, the next read of the
        /// property tries again.
        /// </summary>
        private static Brush _triangleBrush;
        private static Brush _triangleLightenBrush;
        private readonly Canvas _thumbContent;
        private readonly Rectangle _upTriangle;
        private readonly Rectangle _downTriangle;
        private readonly Rectangle _leftTriangle;
        private readonly Rectangle _rightTriangle;
        #endregion

        #region Properties
        public Brush TriangleBrush
        {
            get
            {
                return _triangleBrush ?? (_triangleBrush = PublicResources.GetBrush("TriangleDrawingBrush"));
            }
        }

        public Brush TriangleLightenBrush
        {
            get
            {
                return _triangleLightenBrush ?? (_triangleLightenBrush = PublicResources.GetBrush("TriangleLightenDrawingBrush"));
            }
        }
        #endregion

        public MoveTrianglesContent(double triangleSize)
        {
            var totalSize = 3 * triangleSize;
            // Offset that centres a triangle along its edge: with triangleSize 10, totalSize is 30
            // and position is 10, so each triangle fills the middle third.
            var position = 0.5 * (totalSize - triangleSize);

            _upTriangle = getTriangle(triangleSize);
            Canvas.SetLeft(_upTriangle, position);
            Canvas.SetTop(_upTriangle, 0);

            _downTriangle = getTriangle(triangleSize);
            // The rotation turns about the square's centre, set in getTriangle, and a render
            // transform leaves layout alone, so the square keeps the slot set below.
            _downTriangle.RenderTransform = new RotateTransform(180);
            Canvas.SetLeft(_downTriangle, position);
            // Bottom and right anchoring rely on the fixed Width and Height given to the canvas
            // below.
            Canvas.SetBottom(_downTriangle, 0);

            _leftTriangle = getTriangle(triangleSize);
            _leftTriangle.RenderTransform = new RotateTransform(-90);
            Canvas.SetLeft(_leftTriangle, 0);
            Canvas.SetTop(_leftTriangle, position);

            _rightTriangle = getTriangle(triangleSize);
            _rightTriangle.RenderTransform = new RotateTransform(90);
            Canvas.SetRight(_rightTriangle, 0);
            Canvas.SetTop(_rightTriangle, position);

            _thumbContent = new Canvas
            {
                Width = totalSize,
                Height = totalSize
            };
            _thumbContent.Children.Add(_upTriangle);
            _thumbContent.Children.Add(_downTriangle);
            _thumbContent.Children.Add(_leftTriangle);
            _thumbContent.Children.Add(_rightTriangle);
        }

        public FrameworkElement Content => _thumbContent;

        #region Methods
        /// <summary>
        /// True fills every triangle with the lightened brush, false restores the normal one.
        /// </summary>
        public void Lighten(bool OnOff)
        {
            if (_upTriangle != null)
                _upTriangle.Fill = OnOff ? TriangleLightenBrush : TriangleBrush;
            if (_downTriangle != null)
                _downTriangle.Fill = OnOff ? TriangleLightenBrush : TriangleBrush;
            if (_leftTriangle != null)
                _leftTriangle.Fill = OnOff ? TriangleLightenBrush : TriangleBrush;
            if (_rightTriangle != null)
                _rightTriangle.Fill = OnOff ? TriangleLightenBrush : TriangleBrush;
        }

        /// <summary>
        /// Centre origin lets the caller's rotations spin each square in place.
        /// </summary>
        private Rectangle getTriangle(double triangleSize)
        {
            return new Rectangle
            {
                Fill = TriangleBrush,
                Width = triangleSize,
                Height = triangleSize,
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }
        #endregion
    }
}
