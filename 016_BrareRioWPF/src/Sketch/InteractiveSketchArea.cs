using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BrareRio.WPF.Math.Geo;

namespace BrareRio.WPF.Sketch
{
    /// <summary>
    /// A sketch area with an interactive layer on top of the drawing (layer 2): selectable paths,
    /// a preview scene, preview geometries and shapes that handlers draw on each preview redraw,
    /// draggable thumbs, and snapping to snap points with a marker on the snapped point.
    /// </summary>
    public class InteractiveSketchArea : SketchArea
    {
        /// <summary>Snap radius in device-independent pixels.</summary>
        private const double SnapRadiusPixels = 8.0;

        private static Style _selectableShapeStyle;
        private readonly SnapPointPool _snapPoints = new SnapPointPool(new BoundingBox2D(-1e7, -1e7, 1e7, 1e7));
        private readonly SnapPointPool _auxiliarySnapPoints = new SnapPointPool(new BoundingBox2D(-1e7, -1e7, 1e7, 1e7));
        private Ellipse _snapMarker;
        private Point2D? _snapMarkerPos;

        /// <summary>Paths the user can pick, drawn on the interactive layer.</summary>
        public List<ISketchAreaDrawable> SelectableScene { get; } = new List<ISketchAreaDrawable>();

        /// <summary>Scene elements drawn on the interactive layer on every preview redraw.</summary>
        public List<SceneElement> PreviewScene { get; } = new List<SceneElement>();

        /// <summary>The thumbs shown on the interactive layer.</summary>
        public List<SceneThumb> ThumbScene { get; } = new List<SceneThumb>();

        /// <summary>Lines a point can snap onto (the caller fills the box).</summary>
        public SnapBox SnapLines { get; set; }

        /// <summary>Raised on every preview redraw, after the preview scene is drawn.</summary>
        public event EventHandler<RedrawEventArgs> OnPreviewRedrawEvent;

        /// <summary>Style of selectable paths: a wide transparent-stroked hit area with a hand cursor.</summary>
        public static Style SelectableShapeStyle
        {
            get
            {
                if (_selectableShapeStyle == null)
                {
                    var style = new Style(typeof(Shape));
                    style.Setters.Add(new Setter(Shape.StrokeProperty, Brushes.Gray));
                    style.Setters.Add(new Setter(Shape.StrokeThicknessProperty, 6.0));
                    style.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
                    _selectableShapeStyle = style;
                }
                return _selectableShapeStyle;
            }
        }

        #region Snap points
        public void ClearSnapPoints()
        {
            _snapPoints.RemoveAll();
            _auxiliarySnapPoints.RemoveAll();
        }

        public void AddAuxiliarySnapPoint(Point2D p, string designation)
        {
            _auxiliarySnapPoints.Add(p, designation);
        }

        public void ClearAuxiliarySnapPoints()
        {
            _auxiliarySnapPoints.RemoveAll();
        }

        /// <summary>
        /// The snap point nearest to p within the snap radius, marked on the layer; null (and no
        /// marker) when there is none.
        /// </summary>
        public SnapPointPool.SnapPointObject SnapObjectWithPreview(Point2D p)
        {
            var radius = System.Math.Abs(UIToModelDeltaX(SnapRadiusPixels * ResolutionAdapter.Instance.DpiFactor));
            var comparer = new Point2DComparer(radius);
            var nearest = (_snapPoints.GetPointObjects(p, comparer) ?? new SnapPointPool.SnapPointObject[0])
                .Concat(_auxiliarySnapPoints.GetPointObjects(p, comparer) ?? new SnapPointPool.SnapPointObject[0])
                .OrderBy(o => o.Point.Distance(p))
                .FirstOrDefault();
            if (nearest == null)
            {
                SnapObjectPreviewOff();
                return null;
            }
            SnapPointPreviewOn(nearest.Point);
            return nearest;
        }

        public void SnapPointPreviewOn(Point2D p)
        {
            _snapMarkerPos = p;
            PlaceSnapMarker();
        }

        public void SnapObjectPreviewOff()
        {
            _snapMarkerPos = null;
            if (_snapMarker != null)
                _layer2Area?.Children.Remove(_snapMarker);
        }

        private void PlaceSnapMarker()
        {
            if (_layer2Area == null || _snapMarkerPos == null)
                return;
            double size = 10.0 * ResolutionAdapter.Instance.DpiFactor;
            if (_snapMarker == null)
                _snapMarker = new Ellipse { Width = size, Height = size, Stroke = Brushes.Magenta, StrokeThickness = 2.0, IsHitTestVisible = false };
            if (!_layer2Area.Children.Contains(_snapMarker))
                _layer2Area.Children.Add(_snapMarker);
            Panel.SetZIndex(_snapMarker, 3000);
            Canvas.SetLeft(_snapMarker, ScaledX(_snapMarkerPos.Value.X) - 0.5 * size);
            Canvas.SetTop(_snapMarker, ScaledY(_snapMarkerPos.Value.Y) - 0.5 * size);
        }
        #endregion

        #region Preview layer
        /// <summary>
        /// Redraws the interactive layer: selectable paths, the preview scene and the given scene,
        /// then the handlers of OnPreviewRedrawEvent, then the thumbs and the snap marker.
        /// </summary>
        public void DrawPreview(IEnumerable<SceneElement> scene = null)
        {
            if (_layer2Area == null)
                return;
            _layer2Area.Children.Clear();
            var layer2 = CurrentDrawingLayer2;
            CurrentDrawingLayer2 = true;
            try
            {
                foreach (var s in SelectableScene)
                    s.Draw(this);
                DrawScene(PreviewScene);
                if (scene != null)
                    DrawScene(scene);
                OnPreviewRedrawEvent?.Invoke(this, new RedrawEventArgs(ScaledDX(1.0), System.Math.Abs(ScaledDY(1.0))));
            }
            finally
            {
                CurrentDrawingLayer2 = layer2;
            }
            foreach (var t in ThumbScene)
            {
                if (t.Parent is Panel old && old != _layer2Area)
                    old.Children.Remove(t);
                if (t.Parent == null)
                    _layer2Area.Children.Add(t);
                t.Place();
            }
            PlaceSnapMarker();
        }

        /// <summary>Removes the preview scene and everything drawn on the interactive layer; the thumbs stay listed.</summary>
        public void CleanPreview()
        {
            PreviewScene.Clear();
            _layer2Area?.Children.Clear();
        }

        /// <summary>A geometry in model coordinates, drawn on the interactive layer with the current stroke.</summary>
        public void DrawPreviewGeometry(Geometry geometry, int zIndex = 0)
        {
            if (geometry == null)
                return;
            var layer2 = CurrentDrawingLayer2;
            CurrentDrawingLayer2 = true;
            DrawGeometry(geometry, true, zIndex);
            CurrentDrawingLayer2 = layer2;
        }

        /// <summary>A shape in canvas coordinates, put on the interactive layer as it is.</summary>
        public void DrawPreviewShape(Shape shape)
        {
            if (shape == null || _layer2Area == null)
                return;
            if (shape.Parent is Panel old && old != _layer2Area)
                old.Children.Remove(shape);
            if (shape.Parent == null)
                _layer2Area.Children.Add(shape);
        }

        public void AddSceneThumb(SceneThumb thumb)
        {
            if (thumb == null)
                return;
            thumb.Area = this;
            if (!ThumbScene.Contains(thumb))
                ThumbScene.Add(thumb);
            if (_layer2Area != null && thumb.Parent == null)
                _layer2Area.Children.Add(thumb);
            thumb.Place();
        }

        /// <summary>Every redraw of the sketch also redraws the interactive layer.</summary>
        protected override void RaiseOnRedrawEvent(RedrawEventArgs e)
        {
            base.RaiseOnRedrawEvent(e);
            DrawPreview();
        }
        #endregion

        #region Nested types
        /// <summary>Content of a thumb that lightens while the mouse is over it.</summary>
        public interface ISceneThumbContent
        {
            FrameworkElement Content { get; }

            void Lighten(bool OnOff);
        }

        /// <summary>A thumb's move, in model coordinates: the raw new position, the step since the last event and the snapped position.</summary>
        public class SceneThumbMoveEventArgs : EventArgs
        {
            public SceneThumbMoveEventArgs(double newX, double newY, double deltaX, double deltaY, double snappedObjectX, double snappedObjectY)
            {
                NewX = newX; NewY = newY;
                DeltaX = deltaX; DeltaY = deltaY;
                SnappedObjectX = snappedObjectX; SnappedObjectY = snappedObjectY;
            }

            public double NewX { get; }
            public double NewY { get; }
            public double DeltaX { get; }
            public double DeltaY { get; }
            public double SnappedObjectX { get; }
            public double SnappedObjectY { get; }
        }

        /// <summary>A selectable path in model coordinates, drawn on the interactive layer.</summary>
        public class InteractiveScenePath : ISketchAreaDrawable
        {
            public InteractiveScenePath(Path path)
            {
                Path = path;
            }

            public Path Path { get; }

            public void Draw(SketchArea sketch)
            {
                if (!(sketch is InteractiveSketchArea area) || area._layer2Area == null || Path?.Data == null)
                    return;
                var tfgroup = new TransformGroup();
                area.AddViewportTransformations(tfgroup);
                Path.Data.Transform = tfgroup;
                if (Path.Parent is Panel old)
                    old.Children.Remove(Path);
                area._layer2Area.Children.Add(Path);
            }
        }

        /// <summary>
        /// A draggable element at a model position: centred on it, or with its left and/or top
        /// edge there. A press and release without moving is a click. While dragged it follows the
        /// mouse; unless it ignores snap points, it lands on the snap point in reach.
        /// </summary>
        public class SceneThumb : ContentControl
        {
            private readonly ISceneThumbContent _thumbContent;
            private readonly bool _anchorLeft, _anchorTop;
            private readonly RotateTransform _rotation = new RotateTransform();
            private Point2D _pos;
            private Angle _rotationAngle;
            private Point _dragStartMouse;
            private Point2D _dragStartPos;
            private bool _moved;

            public SceneThumb(FrameworkElement content, double x, double y, bool anchorLeft = false, bool anchorTop = false)
            {
                Content = content;
                _pos = new Point2D(x, y);
                _anchorLeft = anchorLeft;
                _anchorTop = anchorTop;
                Focusable = true;
                RenderTransformOrigin = new Point(0.5, 0.5);
                RenderTransform = _rotation;
                SizeChanged += (s, e) => Place();
            }

            public SceneThumb(ISceneThumbContent content, double x, double y, bool anchorLeft = false, bool anchorTop = false)
                : this(content?.Content, x, y, anchorLeft, anchorTop)
            {
                _thumbContent = content;
            }

            internal InteractiveSketchArea Area { get; set; }

            public Point2D CurrentPos
            {
                get => _pos;
                set { _pos = value; Place(); }
            }

            public bool IgnoreSnapPoints { get; set; }

            public bool IsDragging { get; private set; }

            /// <summary>Turns the content about its centre; a positive angle turns clockwise on screen.</summary>
            public Angle RotationAngle
            {
                get => _rotationAngle;
                set { _rotationAngle = value; _rotation.Angle = value.Deg; }
            }

            public event EventHandler<SceneThumbMoveEventArgs> ThumbDragStarted;
            public event EventHandler<SceneThumbMoveEventArgs> ThumbMove;
            public event EventHandler<SceneThumbMoveEventArgs> ThumbDragCompleted;
            public event RoutedEventHandler OnClick;

            public void SetCursor(Cursor cursor)
            {
                Cursor = cursor;
            }

            internal void Place()
            {
                if (Area == null)
                    return;
                double w = ActualWidth > 0 ? ActualWidth : (Content as FrameworkElement)?.Width ?? 0;
                double h = ActualHeight > 0 ? ActualHeight : (Content as FrameworkElement)?.Height ?? 0;
                if (double.IsNaN(w)) w = 0;
                if (double.IsNaN(h)) h = 0;
                Canvas.SetLeft(this, Area.ScaledX(_pos.X) - (_anchorLeft ? 0 : 0.5 * w));
                Canvas.SetTop(this, Area.ScaledY(_pos.Y) - (_anchorTop ? 0 : 0.5 * h));
            }

            private Point2D Snapped(Point2D p)
            {
                if (IgnoreSnapPoints || Area == null)
                    return p;
                return Area.SnapObjectWithPreview(p)?.Point ?? p;
            }

            protected override void OnMouseEnter(MouseEventArgs e)
            {
                _thumbContent?.Lighten(true);
                base.OnMouseEnter(e);
            }

            protected override void OnMouseLeave(MouseEventArgs e)
            {
                _thumbContent?.Lighten(false);
                base.OnMouseLeave(e);
            }

            protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
            {
                base.OnMouseLeftButtonDown(e);
                if (Area == null)
                    return;
                _dragStartMouse = e.GetPosition(Area);
                _dragStartPos = _pos;
                _moved = false;
                IsDragging = true;
                CaptureMouse();
                e.Handled = true;
                ThumbDragStarted?.Invoke(this, new SceneThumbMoveEventArgs(_pos.X, _pos.Y, 0, 0, _pos.X, _pos.Y));
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                if (!IsDragging || Area == null)
                    return;
                var p = e.GetPosition(Area);
                double px = p.X - _dragStartMouse.X, py = p.Y - _dragStartMouse.Y;
                if (px * px + py * py > 1.0)
                    _moved = true;
                if (!_moved)
                    return;
                // UIToModelDeltaY gives the opposite of the model y change in both axis modes, so it is subtracted.
                var newPos = new Point2D(_dragStartPos.X + Area.UIToModelDeltaX(px), _dragStartPos.Y - Area.UIToModelDeltaY(py));
                var snapped = Snapped(newPos);
                double dx = newPos.X - _pos.X, dy = newPos.Y - _pos.Y;
                CurrentPos = newPos;
                ThumbMove?.Invoke(this, new SceneThumbMoveEventArgs(newPos.X, newPos.Y, dx, dy, snapped.X, snapped.Y));
            }

            protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
            {
                base.OnMouseLeftButtonUp(e);
                if (!IsDragging)
                    return;
                IsDragging = false;
                ReleaseMouseCapture();
                e.Handled = true;
                if (!_moved)
                {
                    OnClick?.Invoke(this, new RoutedEventArgs());
                    return;
                }
                var raw = _pos;
                var snapped = Snapped(raw);
                Area?.SnapObjectPreviewOff();
                CurrentPos = snapped;
                ThumbDragCompleted?.Invoke(this, new SceneThumbMoveEventArgs(raw.X, raw.Y, 0, 0, snapped.X, snapped.Y));
            }
        }
        #endregion
    }
}
