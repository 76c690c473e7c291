/*
 * Collects a requested number of points from mouse clicks on an InteractiveSketchArea while
 * drawing a live preview, and reports them through the OnClose event. StartInput subscribes to the
 * area's mouse and redraw events and to the prompt panel's cancel button, and EndInput undoes all
 * of that and restores the cursor. Every mouse move and every click run the same snap chain: a
 * snap object from the area's pool, else horizontal or vertical alignment with the last placed
 * point, else a quick snap against recently dwelt-on snap points, else projection onto the nearest
 * snap line. Placed points stay on screen as history geometry, which is replayed whenever the area
 * redraws its preview. SketchPromptPanel is the overlay strip that holds the prompt text and the
 * cancel button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using BrareRio.WPF.Math.Geo;

namespace BrareRio.WPF.Sketch
{
/// <summary>
/// EndInput does not clear _definitionPoints, and _terminated is never reset, so points and the
/// terminated flag carry over if input is started again on the same instance.
/// </summary>
public class SketchPreviewGeometry
{
    /// <summary>
    /// Null outlines or helplines become empty lists and a null style becomes a default
    /// SketchPreviewGeometryStyle; only a null sketch area throws.
    /// </summary>
    public SketchPreviewGeometry(InteractiveSketchArea sketchArea, IEnumerable<Line2D> outlines, IEnumerable<Line2D> helplines, SketchPreviewGeometryStyle style = null)
    {
        _sketchArea = sketchArea ?? throw new ArgumentNullException(nameof(sketchArea));
        _csEdges = outlines?.ToList() ?? new List<Line2D>();
        _helplines = helplines?.ToList() ?? new List<Line2D>();

        _previewGeometryStyle = style ?? new SketchPreviewGeometryStyle();

        // The thumb is half an action button wide, for example 12 for a button size of 24.
        _gadgetSize = 0.5 * SketchConstructionLine.ActionButtonSize;
        // The tolerance is kept in screen pixels, 9 scaled by the DPI factor (13.5 at a factor of
        // 1.5); AlignHV and QuickSnap convert it to a model distance with UIToModelDeltaX each
        // time they run.
        _quickSnapTolerance = 9 * ResolutionAdapter.Instance.DpiFactor;

        // The session starts with no auxiliary snap points, and EndInput clears them again.
        _sketchArea.ClearAuxiliarySnapPoints();

        _previewShape = new Ellipse()
        {
            Fill = _previewGeometryStyle.ThumbBrush,
            Width = _gadgetSize,
            Height = _gadgetSize,
            UseLayoutRounding = true,
        };

        // OnMouseMove alternates between these two transforms, so RenderTransform is given a
        // different object on each move.
        _previewTransformBuffer = new TranslateTransform[] { new TranslateTransform(), new TranslateTransform() };
    }

    /// <summary>
    /// The panel is created on demand; StartInput reuses the same panel, and EndInput disposes it
    /// and drops the reference.
    /// </summary>
    public void AddPrompt(string promptText)
    {
        if (_promptPanel == null)
        {
            _promptPanel = new SketchPromptPanel(_sketchArea);
        }

        _promptPanel.AddPrompt(promptText);
    }

    #region Mouse Handling

    /// <summary>
    /// Starts the interactive input of the requested number of points.
    /// Each click adds a (snapped) point, while a preview line follows
    /// the mouse from the last point.
    /// </summary>
    /// <param name="pointCount"></param>
    public bool StartInput(int pointCount)
    {
        // Returns whether input is running after the call: a second call while running changes
        // nothing, and a count of zero or less while idle starts nothing and returns false.
        if (!_inputStarted && pointCount > 0)
        {
            // Each accepted click in OnMouseLeftButtonUp counts this down; reaching zero ends
            // input.
            _requestedPointCount = pointCount;

            // Allow sketch area to render preview
            _sketchArea.OnPreviewRedrawEvent += OnRedrawPreview;

            // Hook up to MouseMove: renders preview.
            _sketchArea.MouseMove += OnMouseMove;
            _sketchArea.MouseLeftButtonDown += OnMouseLeftButtonDown;
            _sketchArea.MouseLeftButtonUp += OnMouseLeftButtonUp;

            if (_promptPanel == null)
            {
                _promptPanel = new SketchPromptPanel(_sketchArea);
            }

            _promptPanel.CancelButton.Click += PlacingLineCancelButton_Click;

            _sketchArea.Focus();
            _sketchArea.IsLeftMouseButtonCaptured = true;

            // Saved so that EndInput can put back the cursor that was showing before the
            // crosshair.
            _readyCursor = _sketchArea.Cursor;
            _sketchArea.Cursor = PublicResources.Instance.GetCursor("Crosshair");

            _inputStarted = true;
        }

        return _inputStarted;
    }

    /// <summary>
    /// Reverses everything StartInput hooked up and clears the snap and quick-snap state; it does
    /// nothing while idle. The collected definition points are kept so the close event raised after
    /// it can still report them.
    /// </summary>
    private void EndInput()
    {
        if (_inputStarted)
        {
            // Stop preview renderer, stop rendering preview
            _sketchArea.MouseMove -= OnMouseMove;
            _sketchArea.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            _sketchArea.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            _sketchArea.OnPreviewRedrawEvent -= OnRedrawPreview;

            if (_promptPanel != null)
            {
                _promptPanel.CancelButton.Click -= PlacingLineCancelButton_Click;
                _promptPanel.Dispose();
                _promptPanel = null;
            }

            _sketchArea.SnapObjectPreviewOff();
            _sketchArea.CleanPreview();

            _sketchArea.ClearAuxiliarySnapPoints();
            _snapPointHistory.Clear();
            _quickSnapped = false;
            // The quick-snap line shape is forgotten, so the next session creates and draws a new
            // one.
            _quikSnapLinePreview = null;

            _sketchArea.IsLeftMouseButtonCaptured = false;
            _sketchArea.Cursor = _readyCursor;
            _inputStarted = false;
        }
    }

    /// <summary>
    /// Tries to pull pnt onto a guide built from the snap point history and returns whether it did;
    /// on success pnt is replaced and _quickSnapLine holds the guide for DrawQuickSnapLine.
    /// </summary>
    private bool QuickSnap(ref Point2D pnt)
    {
        _quickSnapped = false;

        if (_snapPointHistory.Count == 0)
        {
            return false;
        }

        Vector2D v = default(Vector2D);

        // The top of the stack is the most recently dwelt-on snap point; entries within 1e-7 of it
        // are discarded for good, so v points to an earlier, distinct point.
        Point2D p0 = _snapPointHistory.Pop();
        while (_snapPointHistory.Count > 0)
        {
            v = new Vector2D(p0, _snapPointHistory.Peek());
            if (v.Length > 1e-07)
            {
                break;
            }

            _snapPointHistory.Pop();
        }

        // The pixel tolerance becomes a model distance, so every comparison below is in model
        // units.
        double delta = _sketchArea.UIToModelDeltaX(_quickSnapTolerance);

        // With only one distinct point in the history, pnt is snapped onto the horizontal or
        // vertical line through it.
        if (_snapPointHistory.Count == 0)
        {
            _quickSnapLine = new Line2D(p0, pnt);
            if (_quickSnapLine.Length < 1e-05)
            {
                return false;
            }

            // Length times sine is the vertical offset of pnt from p0. Example: p0 (0,0), pnt
            // (5,0.5) and delta 0.9 give an offset of about 0.5, so the line is turned horizontal
            // on the side of its X sign and pnt becomes its new end point.
            _quickSnapped = System.Math.Abs(_quickSnapLine.Length * _quickSnapLine.Direction.Angle.Sin) < delta;
            if (_quickSnapped)
            {
                _quickSnapLine.Direction = new Vector2D(1.0 * System.Math.Sign(_quickSnapLine.Direction.X), 0.0);
                pnt = _quickSnapLine.GetEndPoint(1);
            }
            else
            {
                // Length times cosine is the horizontal offset; it is tested only after the
                // horizontal test fails, so horizontal wins when both offsets are under delta.
                _quickSnapped = System.Math.Abs(_quickSnapLine.Length * _quickSnapLine.Direction.Angle.Cos) < delta;
                if (_quickSnapped)
                {
                    _quickSnapLine.Direction = new Vector2D(0.0, 1.0 * System.Math.Sign(_quickSnapLine.Direction.Y));
                    pnt = _quickSnapLine.GetEndPoint(1);
                }
            }
        }
        else
        {
            // With two distinct points, the guide runs from p0 toward the earlier point and is as
            // long as the distance between them.
            _quickSnapLine = new Line2D(p0, v, v.Length);

            // range is the position along the guide of pnt's perpendicular foot, in the same
            // measure that GetPoint takes.
            double range = pnt.DropPerpendicular(_quickSnapLine);
            // A foot within delta of the guide's middle is pulled to the midpoint; for example,
            // guide length 10, foot at 5.4 and delta 0.9 give range 5.
            if (System.Math.Abs(0.5 * _quickSnapLine.Length - range) < delta)
            {
                range = 0.5 * _quickSnapLine.Length;
            }
            else if (_definitionPoints.Count > 0)
            {
                // Otherwise the foot of the last placed point is tried, which lines pnt up with
                // that point across the guide.
                double line_length = _definitionPoints.Last().DropPerpendicular(_quickSnapLine);
                if (System.Math.Abs(line_length - range) < delta)
                {
                    range = line_length;
                }
            }
            Point2D intersection = _quickSnapLine.GetPoint(range);

            // The snap is accepted only when pnt itself lies within delta of the chosen point on
            // the guide, not merely its foot.
            _quickSnapped = Calculate.Distance(pnt.X, pnt.Y, intersection.X, intersection.Y) < delta;
            if (_quickSnapped)
            {
                pnt = intersection;
            }
        }

        // p0 goes back on the stack so the history survives the check; popped duplicates stay
        // removed.
        _snapPointHistory.Push(p0);

        return _quickSnapped;
    }

    /// <summary>
    /// Applies the same horizontal and vertical test as the single-point quick snap, but measured
    /// from the last placed definition point; before the first click it always returns false.
    /// </summary>
    private bool AlignHV(ref Point2D pnt)
    {
        if (_definitionPoints.Count < 1)
        {
            return false;
        }

        Line2D aligned_line = new Line2D(_definitionPoints.Last(), pnt);
        double deviation = _sketchArea.UIToModelDeltaX(_quickSnapTolerance);

        bool is_align = System.Math.Abs(aligned_line.Length * aligned_line.Direction.Angle.Sin) < deviation;
        if (is_align)
        {
            aligned_line.Direction = new Vector2D(1.0 * System.Math.Sign(aligned_line.Direction.X), 0.0);
            pnt = aligned_line.GetEndPoint(1);
        }
        else
        {
            is_align = System.Math.Abs(aligned_line.Length * aligned_line.Direction.Angle.Cos) < deviation;
            if (is_align)
            {
                aligned_line.Direction = new Vector2D(0.0, 1.0 * System.Math.Sign(aligned_line.Direction.Y));
                pnt = aligned_line.GetEndPoint(1);
            }
        }

        return is_align;
    }

    /// <summary>
    /// While _quickSnapped is set, shows the magenta dashed guide from the last QuickSnap, creating
    /// the line shape once and afterwards only moving it in canvas coordinates; otherwise the shape
    /// is collapsed, not removed.
    /// </summary>
    private void DrawQuickSnapLine()
    {
        if (_quickSnapped)
        {
            Point2D p0 = _quickSnapLine.GetEndPoint(0);
            Point2D p1 = _quickSnapLine.GetEndPoint(1);

            if (_quikSnapLinePreview == null)
            {
                _quikSnapLinePreview = new Line()
                {
                    X1 = _sketchArea.ScaledX(p0.X),
                    Y1 = _sketchArea.ScaledY(p0.Y),
                    X2 = _sketchArea.ScaledX(p1.X),
                    Y2 = _sketchArea.ScaledY(p1.Y),
                };
                _quikSnapLinePreview.StrokeThickness = 1.0 * ResolutionAdapter.Instance.DpiFactor;
                _quikSnapLinePreview.Stroke = Brushes.Magenta;
                _quikSnapLinePreview.StrokeDashArray = SketchArea.GetStrokeDashArrayPreset(SketchArea.StrokeDashArrayPreset.ShortDashed);

                _sketchArea.DrawPreviewShape(_quikSnapLinePreview);
            }
            else
            {
                _quikSnapLinePreview.X1 = _sketchArea.ScaledX(p0.X);
                _quikSnapLinePreview.Y1 = _sketchArea.ScaledY(p0.Y);
                _quikSnapLinePreview.X2 = _sketchArea.ScaledX(p1.X);
                _quikSnapLinePreview.Y2 = _sketchArea.ScaledY(p1.Y);
                _quikSnapLinePreview.Visibility = Visibility.Visible;
            }
        }
        else
        {
            if (_quikSnapLinePreview != null)
            {
                _quikSnapLinePreview.Visibility = Visibility.Collapsed;
            }
        }
    }

    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Only the first press of a sequence is recorded, so a double click keeps the time stamp
        // and position of its first press.
        if (e.ClickCount == 1)
        {
            _lBtnDownTimeStamp = e.Timestamp;
            _lBtnDownPoint = e.GetPosition(sender as IInputElement);
            _lBtnDownAcknowledged = true;
        }
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        // MouseMove is disabled when the LMB is down
        // Movement then is handled through the MouseLeftButtonDown/Up events
        if (e.MouseDevice.LeftButton == MouseButtonState.Pressed ||
            e.MouseDevice.MiddleButton == MouseButtonState.Pressed ||
            e.MouseDevice.RightButton == MouseButtonState.Pressed)
            return;

        // The thumb is added to the preview whenever it has no parent.
        if (_previewShape.Parent == null)
        {
            _sketchArea.DrawPreviewShape(_previewShape);
        }

        // When the snap object from an earlier move is more than 300 pool time units older than
        // the pool's current time, its point is toggled in the history: popped if it is already on
        // top, pushed otherwise. These points are the guides QuickSnap uses.
        if (_lastSnapped != null && SnapPointPool.CurrentTimestamp - _lastSnapped.Timestamp > 300)
        {
            if (_snapPointHistory.Count > 0 && _snapPointHistory.Peek() == _lastSnapped.Point)
            {
                _snapPointHistory.Pop();
            }
            else
            {
                _snapPointHistory.Push(_lastSnapped.Point);
            }

            _lastSnapped = null;
        }

        // The position is relative to the sender and is shifted by the area's padding before it is
        // converted to model coordinates.
        Point pp = e.GetPosition(sender as IInputElement);
        pp.X = pp.X - _sketchArea.Padding.Left;
        pp.Y = pp.Y - _sketchArea.Padding.Top;

        Point2D pnt = _sketchArea.CanvasToModelXY(pp.X, pp.Y);

        // A snap object moves the thumb to the snap point in canvas coordinates.
        _lastSnapped = _sketchArea.SnapObjectWithPreview(pnt);
        if (_lastSnapped != null)
        {
            pp.X = _sketchArea.ScaledX(_lastSnapped.Point.X);
            pp.Y = _sketchArea.ScaledY(_lastSnapped.Point.Y);
        }
        else
        {
            // AlignHV takes priority over QuickSnap, and each changes pnt only when it succeeds.
            bool is_align = AlignHV(ref pnt);
            if (!is_align)
            {
                is_align = QuickSnap(ref pnt);
            }
            if (is_align)
            {
                pp.X = _sketchArea.ScaledX(pnt.X);
                pp.Y = _sketchArea.ScaledY(pnt.Y);
            }
            else
            {
                // As a last resort, the position is projected onto the nearest snap line, and a
                // snap marker is shown at the foot.
                SnapLine sl = _sketchArea.SnapLines?.GetNearest(pnt) as SnapLine;
                if (sl != null)
                {
                    double line_length = pnt.DropPerpendicular(sl.Line);
                    Point2D p_intersection = sl.Line.GetPoint(line_length);

                    pp.X = _sketchArea.ScaledX(p_intersection.X);
                    pp.Y = _sketchArea.ScaledY(p_intersection.Y);

                    _sketchArea.SnapPointPreviewOn(p_intersection);
                }
            }
        }

        // The buffer index alternates 0, 1, 0, and the thumb is centred on pp by subtracting half
        // its size.
        _previewCurrentTransform = (_previewCurrentTransform + 1) % 2;
        _previewTransformBuffer[_previewCurrentTransform].X = pp.X - 0.5 * _gadgetSize;
        _previewTransformBuffer[_previewCurrentTransform].Y = pp.Y - 0.5 * _gadgetSize;
        _previewShape.RenderTransform = _previewTransformBuffer[_previewCurrentTransform];

        UpdatePreviewLine(pnt);
        DrawQuickSnapLine();
    }

    /// <summary>
    /// A press counts as a click only if its button-down was recorded and the release follows
    /// within 300; the point comes from the press position, not the release position.
    /// </summary>
    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (!_lBtnDownAcknowledged) return;

        int lBtnDelta = e.Timestamp - _lBtnDownTimeStamp;
        // A press held longer than that adds no point, and the press stays recorded.
        if (lBtnDelta > 300) return;

        _lBtnDownAcknowledged = false;

        Point pp = _lBtnDownPoint;

        Point2D pnt = _sketchArea.UIToModelXY(pp);

        // The same snap chain as in OnMouseMove, except that when nothing snaps the raw position
        // is stored.
        SnapPointPool.SnapPointObject sp = _sketchArea.SnapObjectWithPreview(pnt);
        if (sp != null)
        {
            _definitionPoints.Add(sp.Point);
        }
        else
        {
            bool is_align = AlignHV(ref pnt);
            if (!is_align)
            {
                is_align = QuickSnap(ref pnt);
            }
            if (!is_align)
            {
                SnapLine sl = _sketchArea.SnapLines?.GetNearest(pnt) as SnapLine;
                if (sl != null)
                {
                    double line_length = pnt.DropPerpendicular(sl.Line);

                    _definitionPoints.Add(sl.Line.GetPoint(line_length));
                }
                else
                {
                    _definitionPoints.Add(pnt);
                }
            }
            else
            {
                _definitionPoints.Add(pnt);
            }
        }

        // The last requested point ends input before OnClose is raised with OK true; otherwise the
        // point joins the drawn history and the preview line restarts from it.
        if (--_requestedPointCount == 0)
        {
            EndInput();

            this.RaiseOnCloseEvent(new CloseEventArgs(true, _definitionPoints));
        }
        else
        {
            AddPreviewHistory(_definitionPoints.Last());

            // Start preview line from current point
            StartPreviewLine(_definitionPoints.Last());
        }

        // Quick-snap guides from before this click are dropped, so each new point starts with an
        // empty history.
        _snapPointHistory.Clear();
        _lastSnapped = null;

        e.Handled = true;
    }

    #endregion

    #region Preview

    /// <summary>
    /// Preview the line and the current point (handle redraw event).
    /// </summary>
    /// <param name="re"></param>
    private void OnRedrawPreview(object sender, SketchArea.RedrawEventArgs re)
    {
        if (_previewShape.Parent == null)
        {
            _sketchArea.DrawPreviewShape(_previewShape);
        }

        RedrawPreviewHistory();

        // Clearing these references makes UpdatePreviewLine and DrawQuickSnapLine create and draw
        // new shapes on the next move instead of updating the old ones.
        _previewGeometry = null;
        _quikSnapLinePreview = null;
    }

    /// <summary>
    /// Does nothing before the first point is placed; after that it draws a dashed line from the
    /// last point to p once, then only moves its end point. Coordinates are model coordinates.
    /// </summary>
    public void UpdatePreviewLine(Point2D p)
    {
        switch (_previewGeometry)
        {
            case null:
                if (_definitionPoints.Count > 0)
                {
                    _previewGeometry = new LineGeometry(_definitionPoints.Last().ToPoint(), new Point(p.X, p.Y));

                    _sketchArea.CurrentDrawingStrokeThickness = 1.0 * ResolutionAdapter.Instance.DpiFactor;
                    _sketchArea.CurrentDrawingStroke = _previewGeometryStyle.LineBrush;
                    _sketchArea.CurrentDrawingStrokeDashArray = SketchArea.GetStrokeDashArrayPreset(SketchArea.StrokeDashArrayPreset.ShortDashed);

                    _sketchArea.DrawPreviewGeometry(_previewGeometry);

                    // The dash array is reset right after drawing, so later drawings on the area
                    // are not dashed.
                    _sketchArea.CurrentDrawingStrokeDashArray = null;
                }
                break;

            case LineGeometry line:
                line.EndPoint = p.ToPoint();
                break;
        }
    }

    /// <summary>
    /// With no line yet, it creates one from the last point to p, which has zero length when p is
    /// that point; otherwise it moves the start of the existing line.
    /// </summary>
    public void StartPreviewLine(Point2D p)
    {
        switch (_previewGeometry)
        {
            case null:
                this.UpdatePreviewLine(p);
                break;

            case LineGeometry line:
                line.StartPoint = p.ToPoint();
                break;
        }
    }

    /// <summary>
    /// Stores a node circle for p and, when p has a predecessor in _definitionPoints, a frozen edge
    /// from it; RedrawPreviewHistory replays this list.
    /// </summary>
    public void AddPreviewHistory(Point2D p)
    {
        if (_previewGeometryHistory == null)
        {
            _previewGeometryHistory = new List<Geometry>();
        }

        // The radius is stored in screen units (half the thumb size) and converted to model units
        // only when drawn, so each replay uses the area's conversion at that time.
        EllipseGeometry node = new EllipseGeometry(new Point(p.X, p.Y), 0.5 * _gadgetSize, 0.5 * _gadgetSize);
        DrawPreviewHistoryGeometry(node);
        _previewGeometryHistory.Add(node);

        // IndexOf finds the first point equal to p; for the very first point the index is -1 and
        // no edge is made.
        int p_index = _definitionPoints.IndexOf(p) - 1;
        if (p_index >= 0)
        {
            LineGeometry edge = new LineGeometry(_definitionPoints.ElementAt(p_index).ToPoint(), new Point(p.X, p.Y));
            edge.Freeze();
            DrawPreviewHistoryGeometry(edge);
            _previewGeometryHistory.Add(edge);
        }
    }

    /// <summary>
    /// Copies the history style into the area's current drawing settings before drawing; geometry
    /// of any other type is ignored.
    /// </summary>
    public void DrawPreviewHistoryGeometry(Geometry geo)
    {
        switch (geo)
        {
            case EllipseGeometry node:
                EllipseGeometry node_geo = new EllipseGeometry(node.Center, _sketchArea.UIToModelDeltaX(node.RadiusX), _sketchArea.UIToModelDeltaY(node.RadiusY));

                _sketchArea.CurrentDrawingStrokeThickness = 1.0 * ResolutionAdapter.Instance.DpiFactor;
                _sketchArea.CurrentDrawingFill = _previewGeometryStyle.ThumbBrush;
                _sketchArea.CurrentDrawingStroke = _previewGeometryStyle.LineBrush;

                _sketchArea.DrawPreviewGeometry(node_geo);
                break;

            case LineGeometry edge:
                _sketchArea.CurrentDrawingStrokeThickness = 1.0 * ResolutionAdapter.Instance.DpiFactor;
                _sketchArea.CurrentDrawingFill = _previewGeometryStyle.ThumbBrush;
                _sketchArea.CurrentDrawingStroke = _previewGeometryStyle.LineBrush;

                _sketchArea.DrawPreviewGeometry(edge);
                break;
        }
    }

    public void RedrawPreviewHistory()
    {
        _previewGeometryHistory?.ForEach(obj => { DrawPreviewHistoryGeometry(obj); });
    }

    #endregion

    public event EventHandler<CloseEventArgs> OnClose;

    /// <summary>
    /// OK is true only when all requested points were placed; the points are copied into a new
    /// list.
    /// </summary>
    public class CloseEventArgs : EventArgs
    {
        public bool OK { get; private set; }

        public List<Point2D> DefintionPoints { get; private set; }

        /// <summary>
        /// A handler sets this to stop RaiseOnCloseEvent from calling the remaining handlers.
        /// </summary>
        public bool Handled { get; set; }

        public CloseEventArgs(bool ok_clicked, IEnumerable<Point2D> points)
        {
            this.OK = ok_clicked;
            this.DefintionPoints = points.ToList();
        }
    }

    /// <summary>
    /// Calls the handlers one at a time in subscription order and stops as soon as one has set
    /// Handled; with no subscribers nothing happens.
    /// </summary>
    private void RaiseOnCloseEvent(CloseEventArgs e)
    {
        if (OnClose != null)
            foreach (var d in OnClose.GetInvocationList())
            {
                if (e.Handled)
                    break;
                d.DynamicInvoke(this, e);
            }
    }

    /// <summary>
    /// Only the first call has any effect: it ends input and raises OnClose with OK false and the
    /// points placed so far.
    /// </summary>
    public void Terminate()
    {
        if (!_terminated)
        {
            _terminated = true;
            EndInput();

            this.RaiseOnCloseEvent(new CloseEventArgs(false, _definitionPoints));
        }
    }

    #region Events

    /// <summary>
    /// Cancel ends input and raises OnClose with OK false; EndInput unsubscribes this handler, so
    /// it fires at most once per session.
    /// </summary>
    private void PlacingLineCancelButton_Click(object sender, RoutedEventArgs e)
    {
        EndInput();

        this.RaiseOnCloseEvent(new CloseEventArgs(false, _definitionPoints));
    }

    #endregion

    #region Fields

    protected SketchPreviewGeometryStyle _previewGeometryStyle;
    protected InteractiveSketchArea _sketchArea;

    protected Ellipse _previewShape;
    private Cursor _readyCursor;

    protected IEnumerable<Line2D> _helplines;
    protected List<Line2D> _csEdges;

    private SketchPromptPanel _promptPanel;

    /// <summary>
    /// Two instances, indexed by _previewCurrentTransform, which is 0 or 1.
    /// </summary>
    protected TranslateTransform[] _previewTransformBuffer;
    protected int _previewCurrentTransform;

    /// <summary>
    /// Model points in click order, already snapped.
    /// </summary>
    protected List<Point2D> _definitionPoints = new List<Point2D>();
    private int _requestedPointCount;
    private bool _inputStarted;

    /// <summary>
    /// The size of the thumb gadget.
    /// </summary>
    protected readonly double _gadgetSize;

    /// <summary>
    /// Quick snap tolerance
    /// </summary>
    protected readonly double _quickSnapTolerance;

    /// <summary>
    /// Snap points the mouse dwelt on, most recent on top; OnMouseMove pushes and pops them,
    /// QuickSnap reads them, and each click clears them.
    /// </summary>
    private Stack<Point2D> _snapPointHistory = new Stack<Point2D>();

    /// <summary>
    /// The snap object from the latest move, which OnMouseMove compares against the pool clock on
    /// the next move.
    /// </summary>
    private SnapPointPool.SnapPointObject _lastSnapped;

    /// <summary>
    /// Result of the last QuickSnap call, which DrawQuickSnapLine reads to show or hide the guide.
    /// </summary>
    private bool _quickSnapped;
    private Line2D _quickSnapLine;
    private Line _quikSnapLinePreview;

    /// <summary>
    /// Press time and position recorded by OnMouseLeftButtonDown; the flag is cleared once a click
    /// has been accepted.
    /// </summary>
    private int _lBtnDownTimeStamp;
    private Point _lBtnDownPoint;
    private bool _lBtnDownAcknowledged;

    /// <summary>
    /// The dashed line from the last point to the mouse, or null until it is first drawn and after
    /// each redraw.
    /// </summary>
    private Geometry _previewGeometry;
    /// <summary>
    /// Node and edge geometries of the placed points, created on the first AddPreviewHistory.
    /// </summary>
    private List<Geometry> _previewGeometryHistory;

    /// <summary>
    /// Makes Terminate run only once.
    /// </summary>
    private bool _terminated;

    #endregion
}

/// <summary>
/// Adds itself to the sketch area's overlay when constructed and removes itself on Dispose, making
/// the overlay visible and then hidden again.
/// </summary>
public class SketchPromptPanel : IDisposable
{
    public Button CancelButton { get { return _cancelButton; } }

    public SketchPromptPanel(InteractiveSketchArea sketchArea)
    {
        _sketchArea = sketchArea ?? throw new ArgumentNullException(nameof(sketchArea));

        _promptPanelFrame = new Grid()
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
        };

        // One row as tall as an action button; column 0 sizes to the prompt and column 1 holds the
        // cancel button.
        _promptPanelFrame.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(SketchConstructionLine.ActionButtonSize) });
        _promptPanelFrame.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.0, GridUnitType.Auto) });
        _promptPanelFrame.ColumnDefinitions.Add(new ColumnDefinition());

        // Cancel button
        var buttonContent = new Rectangle()
        {
            Style = SketchConstructionLine.ActionIconRectangleStyle,
            Fill = (Brush)PublicResources.GetBrush("DeleteCrossBrush"),
        };

        _cancelButton = new Button()
        {
            Width = SketchConstructionLine.ActionButtonSize,
            Height = SketchConstructionLine.ActionButtonSize,
            Content = buttonContent
        };

        Grid.SetColumn(_cancelButton, 1);

        _promptPanelFrame.Children.Add(_cancelButton);

        // Attach panel to overlay
        sketchArea.Overlay.Children.Add(_promptPanelFrame);
        sketchArea.Overlay.Visibility = Visibility.Visible;
    }

    public void Dispose()
    {
        // Repeated calls do nothing.
        if (!_isDisposed)
        {
            _isDisposed = true;

            // Remove panel from overlay
            _sketchArea.Overlay.Children.Remove(_promptPanelFrame);
            // Hides the whole overlay, not only this panel.
            _sketchArea.Overlay.Visibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// The first call creates the prompt strip in column 0 together with the label; later calls
    /// only replace the label text.
    /// </summary>
    public void AddPrompt(string promptText)
    {
        if (_promptPanel == null)
        {
            _promptPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            _promptPanelFrame.Children.Add(_promptPanel);
        }

        // Half the button size, rounded: 24 gives 12, and 25 gives 13 because 12.5 + 0.5 is
        // truncated to 13.
        int lbl_font = (int)(SketchConstructionLine.ActionButtonSize * 0.5 + 0.5);

        if (_promptLabel == null)
        {
            _promptLabel = new Label()
            {
                Height = SketchConstructionLine.ActionButtonSize,
                Margin = new Thickness(3.0, 0.0, 3.0, 0.0),
                Padding = new Thickness(1.0, 0.0, 1.0, 0.0),
                VerticalContentAlignment = VerticalAlignment.Center,
                Content = new Run() { Text = promptText, FontSize = lbl_font },
                IsHitTestVisible = false,
                IsTabStop = false,
            };

            Color c = Colors.Green;
            // Green at alpha 70 of 255 gives a translucent backing behind the prompt text.
            _promptPanel.Background = new SolidColorBrush(new Color()
            {
                A = 70,
                R = c.R,
                G = c.G,
                B = c.B,
            });

            _promptPanel.Children.Add(_promptLabel);
        }
        else
        {
            _promptLabel.InvalidateMeasure();
            // The text is set as a new Run with the same font size as the first prompt.
            _promptLabel.Content = new Run() { Text = promptText, FontSize = lbl_font };
        }
    }

    #region Fields

    private InteractiveSketchArea _sketchArea;

    protected Grid _promptPanelFrame;
    private StackPanel _promptPanel;
    private Label _promptLabel;

    private readonly Button _cancelButton;

    private bool _isDisposed;

    #endregion
}
}
