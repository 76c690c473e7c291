using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using BrareRio.WPF.Math.Geo;
using Res = BrareRio.WPF.Properties.Resources;

namespace BrareRio.WPF.Sketch
{
    /// <summary>
    /// Places a point. Plainly the point is thumb A, dragged where it belongs. In construction
    /// line mode (the toggle in the action panel) the whole construction line A-B is shown and
    /// the point lies on it at the fraction Distance of its length from A. Every change of the
    /// point raises OnPointMove; OK/Cancel close as for the construction line, and PlacingPoint
    /// then holds the point.
    /// </summary>
    public class SketchConstructionPoint : SketchConstructionLine
    {
        /// <summary>Length of a new construction line, in device-independent pixels.</summary>
        private const double InitialLinePixels = 80.0;

        private readonly ToggleButton _modeButton;
        private Point2D _placingPoint;
        private Point2D _startPoint;
        private bool _isConstructionLineMode;

        public SketchConstructionPoint(InteractiveSketchArea sketchArea, Point2D point, IEnumerable<Line2D> outlines, IEnumerable<Line2D> helplines)
            : base(sketchArea, new Line2D(point, Vector2D.BasisX, sketchArea.UIToModelDeltaX(InitialLinePixels)), outlines, helplines)
        {
            _placingPoint = _startPoint = point;
            _modeButton = AddModeButton();
            SetConstructionLineMode(false);
        }

        public SketchConstructionPoint(InteractiveSketchArea sketchArea, PropertySnapShot snapshot, IEnumerable<Line2D> outlines, IEnumerable<Line2D> helplines)
            : base(sketchArea, snapshot.LineAB, outlines, helplines)
        {
            Ratio = snapshot.Ratio;
            Distance = snapshot.Distance;
            _placingPoint = _startPoint = snapshot.Point;
            _modeButton = AddModeButton();
            SetConstructionLineMode(snapshot.IsConstructionLineMode);
        }

        /// <summary>The point as placed now.</summary>
        public Point2D PlacingPoint => _placingPoint;

        public bool IsConstructionLineMode => _isConstructionLineMode;

        /// <summary>The step the point keeps on the construction line (e.g. 0.5 for the middle).</summary>
        public double Ratio { get; set; } = 0.5;

        /// <summary>Where the point lies on the construction line, as a fraction of its length from A.</summary>
        public double Distance { get; set; } = 0.5;

        public event EventHandler<PointMoveEventArgs> OnPointMove;

        /// <summary>Remembers point, line, mode and position so the next placement can start from them.</summary>
        public PropertySnapShot CreateSnapshot() =>
            PropertySnapShot.Create(_placingPoint, new Line2D(_thumbA.CurrentPos, _thumbB.CurrentPos), _isConstructionLineMode, Ratio, Distance);

        /// <summary>Puts a panel of further construction options beside the mode toggle.</summary>
        public void AddConstructionMode(Panel panel)
        {
            if (panel == null || _actionPanelUpperRow == null)
                return;
            var holder = _modeButton.Parent as StackPanel;
            holder?.Children.Add(panel);
        }

        public override void Draw()
        {
            base.Draw();
            var line = new Line2D(_thumbA.CurrentPos, _thumbB.CurrentPos);
            var point = _isConstructionLineMode ? line.GetPoint(Distance * line.Length) : _thumbA.CurrentPos;
            if (point != _placingPoint)
            {
                var old = _placingPoint;
                _placingPoint = point;
                OnPointMove?.Invoke(this, new PointMoveEventArgs { StartLocation = _startPoint, OldLocation = old, NewLocation = point });
            }
            double r = _sketchArea.UIToModelDeltaX(0.3 * ActionButtonSize);
            _sketchArea.CurrentDrawingStroke = Brushes.Magenta;
            _sketchArea.DrawPreviewGeometry(new EllipseGeometry(new Point(point.X, point.Y), r, r), 2000);
        }

        private ToggleButton AddModeButton()
        {
            var button = new ToggleButton
            {
                Width = ActionButtonSize,
                Height = ActionButtonSize,
                ToolTip = Res.BTN_CONSTRUCTION_LINE_MODE_TT,
                Content = new System.Windows.Shapes.Line { X1 = 2, Y1 = ActionButtonSize - 6, X2 = ActionButtonSize - 6, Y2 = 2, Stroke = Brushes.Black, StrokeThickness = 1.5 }
            };
            button.Checked += (s, e) => SetConstructionLineMode(true);
            button.Unchecked += (s, e) => SetConstructionLineMode(false);
            var holder = new StackPanel { Orientation = Orientation.Horizontal };
            holder.Children.Add(button);
            Grid.SetRow(holder, 1);
            Grid.SetColumn(holder, 0);
            _actionPanelUpperRow?.Children.Add(holder);
            return button;
        }

        private void SetConstructionLineMode(bool on)
        {
            _isConstructionLineMode = on;
            if (_modeButton != null && _modeButton.IsChecked != on)
                _modeButton.IsChecked = on;
            var v = on ? Visibility.Visible : Visibility.Collapsed;
            _thumbB.Visibility = v;
            _thumbLateralAB.Visibility = v;
            _thumbStretchAB.Visibility = v;
            _thumbStretchBA.Visibility = v;
            _sketchArea.DrawPreview();
        }

        /// <summary>A move of the placed point: where the placement started, where it was and where it is now.</summary>
        public class PointMoveEventArgs : EventArgs
        {
            public Point2D StartLocation { get; set; }
            public Point2D OldLocation { get; set; }
            public Point2D NewLocation { get; set; }
        }

        /// <summary>The state of a placement to start the next one from.</summary>
        public class PropertySnapShot
        {
            public Point2D Point { get; private set; }
            public Line2D LineAB { get; private set; }
            public bool IsConstructionLineMode { get; private set; }
            public double Ratio { get; private set; }
            public double Distance { get; private set; }

            public static PropertySnapShot Create(Point2D point, Line2D lineAB, bool isConstructionLineMode, double ratio, double distance) =>
                new PropertySnapShot { Point = point, LineAB = lineAB, IsConstructionLineMode = isConstructionLineMode, Ratio = ratio, Distance = distance };
        }
    }
}
