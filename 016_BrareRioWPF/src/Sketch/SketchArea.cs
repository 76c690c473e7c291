/*
 * Renders a two-dimensional model scene onto a WPF canvas and lets the user zoom it with the mouse
 * wheel and pan it with the middle button. Region sets the model rectangle. InitializeViewport
 * widens that rectangle to the canvas aspect ratio and derives the per-axis scales that the scaled
 * Draw methods, the clip transforms and the canvas-to-model conversions all share. Redraw clears
 * the canvas, then draws the back scene, the OnRedrawEvent handlers, the front scene, the axes,
 * their labels and the rulers, all reading the CurrentDrawing* pen as shared state. The nested
 * scene element classes call back into these methods, and a drag pan draws onto a temporary
 * translated canvas whose offset is written into Region when the pan ends.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using BrareRio.WPF.Math.Geo;
using System.ComponentModel;
using Point2D = BrareRio.WPF.Math.Geo.Point2D;


namespace BrareRio.WPF.Sketch
{
    using Math = System.Math;

    /// <summary>
    /// The template must supply parts with these names. OnApplyTemplate looks them up by name, and
    /// later code uses the drawing canvas, the pan grid and the overlay grid without null checks,
    /// so a template that lacks them fails the first time they are used.
    /// </summary>
    [TemplatePart(Name = PART_Canvas, Type = typeof(Canvas))]
    [TemplatePart(Name = PART_Layer2, Type = typeof(Canvas))]
    [TemplatePart(Name = PART_PanGrid, Type = typeof(Canvas))]
    [TemplatePart(Name = PART_OverlayGrid, Type = typeof(Grid))]

    public class SketchArea : Control
    {
        #region Static Members 

        /// <summary>
        /// Registers every dependency property in one place. The callbacks fall into four groups.
        /// Region, StraddleX and FlipYAxis rescale, which recomputes the viewport and then redraws.
        /// The axis, ruler-supply, unit and scene properties only redraw. RulerRegion redraws the
        /// rulers alone. The axis-name, zoom-factor, wheel-mode and panning callbacks do nothing,
        /// so those values take effect at the next redraw or the next mouse event.
        /// </summary>
        static SketchArea()
        {
            // The default is a single MinMaxValues instance from -10 to 10, shared by every
            // control. Coercion puts the bounds in order before the changed callback runs, and
            // validation rejects any value that is not a MinMaxValues, null included.
            RegionProperty = DependencyProperty.Register(
                "Region", typeof(MinMaxValues), typeof(SketchArea),
                new FrameworkPropertyMetadata(new MinMaxValues(), FrameworkPropertyMetadataOptions.AffectsRender, RegionPropertyChanged, RegionPropertyCoerceValue),
                ValidateRegionProperty);

            AxesSupplyProperty = DependencyProperty.Register(
                "AxesSupply", typeof(AxesSupplyMode), typeof(SketchArea),
                new FrameworkPropertyMetadata(AxesSupplyMode.None, FrameworkPropertyMetadataOptions.AffectsRender, AxesPropertyChanged));

            AxesArrowheadProperty = DependencyProperty.Register(
                "AxesArrowhead", typeof(AxesSupplyMode), typeof(SketchArea),
                new FrameworkPropertyMetadata(AxesSupplyMode.None, FrameworkPropertyMetadataOptions.AffectsRender, AxesPropertyChanged));

            // Defaults are "x" and "y". DrawXYAxes skips a name that is null or empty, and because
            // the change callbacks are empty a new name appears only at the next Redraw.
            AxisNameXProperty = DependencyProperty.Register("AxisNameX",
                                                            typeof(string),
                                                            typeof(SketchArea),
                                                            new FrameworkPropertyMetadata("x", FrameworkPropertyMetadataOptions.AffectsRender, OnAxisNameXPropertyChanged));

            AxisNameYProperty = DependencyProperty.Register("AxisNameY",
                                                            typeof(string),
                                                            typeof(SketchArea),
                                                            new FrameworkPropertyMetadata("y", FrameworkPropertyMetadataOptions.AffectsRender, OnAxisNameYPropertyChanged));

            AxesScaleLabelsProperty = DependencyProperty.Register(
                "AxesScaleLabels", typeof(AxesSupplyMode), typeof(SketchArea),
                new FrameworkPropertyMetadata(AxesSupplyMode.None, FrameworkPropertyMetadataOptions.AffectsRender, AxesPropertyChanged));

            // The default AxesValue has both components null, so no pitch marks or scale labels
            // are drawn until a spacing is set. The sub-spacing property works the same way for
            // the small marks.
            AxesScaleSpacingProperty = DependencyProperty.Register(
                "AxesScaleSpacing", typeof(AxesValue), typeof(SketchArea),
                new FrameworkPropertyMetadata(new AxesValue(), FrameworkPropertyMetadataOptions.AffectsRender, AxesPropertyChanged));

            AxesScaleSubSpacingProperty = DependencyProperty.Register(
                "AxesScaleSubSpacing", typeof(AxesValue), typeof(SketchArea),
                new FrameworkPropertyMetadata(new AxesValue(), FrameworkPropertyMetadataOptions.AffectsRender, AxesPropertyChanged));

            // Defaults to Both, but pitch marks still need AxesScaleSpacing to hold a value for
            // the axis in question.
            AxesPitchLinesProperty = DependencyProperty.Register(
                "AxesPitchLines", typeof(AxesSupplyMode), typeof(SketchArea),
                new FrameworkPropertyMetadata(AxesSupplyMode.Both, FrameworkPropertyMetadataOptions.AffectsRender, AxesPropertyChanged));

            RulerSupplyProperty = DependencyProperty.Register(
                "RulerSupply", typeof(RulerSupplyMode), typeof(SketchArea),
                new FrameworkPropertyMetadata(RulerSupplyMode.None, FrameworkPropertyMetadataOptions.AffectsRender, RulerSupplyPropertyChanged));

            // Limits how far the bottom and left rulers extend, on top of the visible region. A
            // change calls only DrawRulers, which adds ruler shapes without clearing the canvas
            // first.
            RulerRegionProperty = DependencyProperty.Register(
                "RulerRegion", typeof(MinMaxValues), typeof(SketchArea),
                new FrameworkPropertyMetadata(new MinMaxValues(), FrameworkPropertyMetadataOptions.AffectsRender, RulerRegionPropertyChanged, RulerRegionPropertyCoerceValue),
                ValidateRulerRegionProperty);

            RulerUnitProperty = DependencyProperty.Register(
                "RulerUnit", typeof(RulerUnitMode), typeof(SketchArea),
                new FrameworkPropertyMetadata(RulerUnitMode.Metric, FrameworkPropertyMetadataOptions.AffectsRender, RulerUnitPropertyChanged));

            // A value of 1.0 leaves the X scale untouched. Any other value stretches X about x = 0
            // inside InitializeViewport.
            StraddleXProperty = DependencyProperty.Register(
                "StraddleX", typeof(double), typeof(SketchArea),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, Scale_PropertyChanged));
            
            FlipYAxisProperty = DependencyProperty.Register(
                "FlipYAxis", typeof(bool), typeof(SketchArea),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, Scale_PropertyChanged));

            ZoomFactorProperty = DependencyProperty.Register(
                "ZoomFactor", typeof(double), typeof(SketchArea),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, ZoomFactor_PropertyChanged));
            
            // This value is read only in OnApplyTemplate, to decide whether to attach the wheel
            // handler, and by that handler, to choose the zoom focus point.
            ZoomOnMouseWheelProperty = DependencyProperty.Register(
                "ZoomOnMouseWheel", typeof(MouseWheelZoomMode), typeof(SketchArea),
                new FrameworkPropertyMetadata(MouseWheelZoomMode.Disabled, FrameworkPropertyMetadataOptions.AffectsRender, OnZoomOnMouseWheelPropertyChanged),
                ValidateZoomOnMouseWheelProperty);

            PanningProperty = DependencyProperty.Register(
                "Panning", typeof(PanningMode), typeof(SketchArea),
                new FrameworkPropertyMetadata(PanningMode.Disabled, FrameworkPropertyMetadataOptions.AffectsRender, OnPanningPropertyChanged),
                ValidatePanningProperty);

            // Both scenes are plain sequences. Only assigning a new sequence runs the redraw
            // callback.
            BackSceneProperty = DependencyProperty.Register(
                "BackScene", typeof(IEnumerable<SceneElement>), typeof(SketchArea),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, BackScenePropertyChanged));

            FrontSceneProperty = DependencyProperty.Register(
                "FrontScene", typeof(IEnumerable<SceneElement>), typeof(SketchArea),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, FrontScenePropertyChanged));
        }

        #endregion

        /// <summary>
        /// Takes its Style from the shared themes dictionary under "SketchAreaStyle". The as-cast
        /// leaves Style null when that entry is not a Style.
        /// </summary>
        public SketchArea()
            : base()
        {
            Style = PublicResources.ThemesResourceDictionary["SketchAreaStyle"] as Style;
        }

        #region Date Members 

        /// <summary>
        /// These names match the TemplatePart attributes on the class and are what OnApplyTemplate
        /// searches the template for.
        /// </summary>
        private const String PART_Canvas = "PART_Canvas";
        private const String PART_Layer2 = "PART_Layer2";
        private const String PART_PanGrid = "PART_PanGrid";
        private const String PART_OverlayGrid = "PART_OverlayGrid";

        /// <summary>
        /// The main canvas. Redraw clears it, AddToCurrentDrawingCanvas targets it by default, and
        /// every mouse position is measured relative to it.
        /// </summary>
        protected Canvas _drawingArea;
        /// <summary>
        /// The second canvas, used instead of the main one while CurrentDrawingLayer2 is set.
        /// Redraw and Clear do not empty it.
        /// </summary>
        protected Canvas _layer2Area;
        /// <summary>
        /// Holds the temporary pan canvas. It is made visible when a pan starts and collapsed again
        /// when the pan ends.
        /// </summary>
        private Grid _panGrid;
        /// <summary>
        /// Hidden while a drag pan is shown. The visibility it had before is saved and restored by
        /// EndPanning.
        /// </summary>
        private Grid _overlayGrid;

        /// <summary>
        /// Non-null only while a drag pan is on screen. IsPanning reads it, and
        /// AddToCurrentDrawingCanvas sends every new shape here instead of to the main canvas.
        /// </summary>
        private Canvas _panCanvas;
        /// <summary>
        /// The cursor that was active before the middle press switched it to ScrollAll. It is
        /// restored and cleared on mouse up or when the pan ends.
        /// </summary>
        private Cursor _lastCursor;
        /// <summary>
        /// The event timestamp of the middle press. OnMouseUp measures the HardPan hold time
        /// against it in the milliseconds of the input timestamps.
        /// </summary>
        private int _mouseButtonDownTimestamp;
        /// <summary>
        /// The press position in drawing-canvas coordinates. Every pan translation is measured from
        /// this point, not from the previous move.
        /// </summary>
        private Point _startPanMousePos;
        /// <summary>
        /// The overlay visibility saved when the pan canvas appears, so EndPanning can put it back.
        /// </summary>
        private Visibility _startPanOverlayGridVisibility;
        /// <summary>
        /// Set on a middle press when panning is enabled. OnMouseMove starts a pan only while it is
        /// true, and EndPanning clears it.
        /// </summary>
        private bool _isPanReadyToStart;

        /// <summary>
        /// Created on the first SmartPan flick. While it runs, wheel zoom and mouse moves are
        /// ignored, and a middle press stops it.
        /// </summary>
        private DispatcherTimer _autoPanningTimer;
        /// <summary>
        /// The total translation of the pan canvas during a flick. It starts at the drag offset
        /// reached when the mouse left the control.
        /// </summary>
        private Point _autoPanningMove;
        /// <summary>
        /// The unit direction of the flick, taken from the drag offset at the moment the mouse
        /// left.
        /// </summary>
        private Vector2D _autoPanningMoveDirection;
        /// <summary>
        /// The flick step in canvas units per tick. It shrinks by 10% each tick until it drops
        /// below 2.
        /// </summary>
        private double _autoPanningVelocity;

        /// <summary>
        /// The drawing canvas size captured by InitializeViewport. The width/height ratio drives
        /// the aspect stretching of the region.
        /// </summary>
        private double UIViewportWidth;
        private double UIViewportHeight;
        private double UIViewportWHRatio;

        /// <summary>
        /// The CurrentDrawing* properties are the pen that every Draw method reads. DrawScene,
        /// SceneStyle and the fill-swapping scene elements change them, so they carry state from
        /// one call to the next.
        /// </summary>
        public double CurrentDrawingStrokeThickness { get; set; } = 1.0;

        public Brush CurrentDrawingStroke { get; set; } = Brushes.Black;
        public Brush CurrentDrawingFill { get; set; } = Brushes.DarkGray;

        /// <summary>
        /// The region after aspect stretching and after division by StraddleX. All scaled
        /// conversions use these values rather than Region itself.
        /// </summary>
        private double _regionMinX, _regionMaxX, _regionMinY, _regionMaxY;
        /// <summary>
        /// When set, InitializeViewport never widens X. It always sets the Y span from the X span
        /// and the canvas ratio, which can also shrink Y.
        /// </summary>
        public bool AlwaysStretchY;
        /// <summary>
        /// Canvas units per model unit on each axis, recomputed by InitializeViewport. Both start
        /// at 1 so conversions before the first rescale do not divide by zero.
        /// </summary>
        private double ViewportScaleX = 1.0, ViewportScaleY = 1.0;

        #endregion

        /// <summary>
        /// Current overlay grid.
        /// </summary>
        public Grid Overlay => _overlayGrid;

        /// <summary>
        /// Hooks Loaded, whose handler is empty, and ContextMenuOpening, which ends any drag pan so
        /// that an opening menu never leaves the pan canvas showing.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.Loaded += Control_Loaded;
            this.ContextMenuOpening += OnContextMenuOpening;
        }
        
        /// <summary>
        /// Looks up the template parts with as-casts, so a missing part becomes null. The drawing
        /// canvas is dereferenced at once and must exist.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _drawingArea = GetTemplateChild(PART_Canvas) as Canvas;
            _layer2Area = GetTemplateChild(PART_Layer2) as Canvas;
            _panGrid = GetTemplateChild(PART_PanGrid) as Grid;
            _overlayGrid = GetTemplateChild(PART_OverlayGrid) as Grid;

            // Template bindings inside the canvas resolve against the control itself.
            _drawingArea.DataContext = this;

            // The wheel handler is attached only here, based on the mode at this moment. The
            // handler reads the mode again later only to pick its focus point.
            if (ZoomOnMouseWheel == MouseWheelZoomMode.Scale || ZoomOnMouseWheel == MouseWheelZoomMode.ScaleFocusMouse)
                MouseWheel += OnMouseWheelScale;
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Every size change recomputes the viewport and redraws. InitializeViewport throws when
        /// the drawing canvas has zero width or height.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Rescale();
        }

        /// <summary>
        /// Zooms by rewriting Region by 5% of the current span per wheel notch. The point at canvas
        /// fraction (fixX, fixY) stays in place. For example, with -10..10 on both axes, no flip
        /// and the mouse at fractions (0.25, 0.2), zooming in gives x -9.75..9.25 and y -9.2..9.8.
        /// The model y under the mouse is 10 - 0.2·20 = 6 before and 9.8 - 0.2·19 = 6 after.
        /// </summary>
        private void OnMouseWheelScale(object sender, MouseWheelEventArgs e)
        {
            // A running flick owns the view, so the wheel is ignored until the flick stops or is
            // stopped by a middle click.
            if (_autoPanningTimer?.IsEnabled == true)
                return;

            // Starts from the stretched bounds rather than Region, so each step writes back the
            // rectangle the user actually sees.
            double minX = _regionMinX, maxX = _regionMaxX;
            double minY = _regionMinY, maxY = _regionMaxY;
            Double deltaX = ((maxX - minX) * 0.05);
            Double deltaY = ((maxY - minY) * 0.05);

            // Plain Scale zooms about the centre. ScaleFocusMouse uses the pointer position as a
            // fraction of the canvas, measured from the top-left corner.
            double fixX = 0.5, fixY = 0.5;
            if (ZoomOnMouseWheel == MouseWheelZoomMode.ScaleFocusMouse && e.MouseDevice != null)
            {
                var p = e.MouseDevice.GetPosition(_drawingArea);
                fixX = p.X / _drawingArea.ActualWidth;
                fixY = p.Y / _drawingArea.ActualHeight;
            }

            // During a drag pan the stale pan content is dropped. The Region change below runs
            // Rescale, whose Redraw fills the pan canvas again.
            if (IsPanning)
                _panCanvas?.Children.Clear();

            // Zooming in moves each bound inward. Without FlipYAxis the canvas top is maxY, so the
            // top fraction fixY is applied to maxY and 1 - fixY to minY.
            if (e.Delta > 0)
            {
                if (FlipYAxis)
                    Region = new MinMaxValues(minX + deltaX * fixX, minY + deltaY * fixY, maxX - deltaX * (1 - fixX), maxY - deltaY * (1 - fixY));
                else
                    Region = new MinMaxValues(minX + deltaX * fixX, minY + deltaY * (1 - fixY), maxX - deltaX * (1 - fixX), maxY - deltaY * fixY);
            }
            else if (e.Delta < 0)
            {
                // Zooming out applies the same fractions with opposite signs. The bounds move
                // outward by the same 5% of the old span.
                if (FlipYAxis)
                    Region = new MinMaxValues(minX - deltaX * fixX, minY - deltaY * fixY, maxX + deltaX * (1 - fixX), maxY + deltaY * (1 - fixY));
                else
                    Region = new MinMaxValues(minX - deltaX * fixX, minY - deltaY * (1 - fixY), maxX + deltaX * (1 - fixX), maxY + deltaY * fixY);
            }

            // Marks the wheel event handled so that enclosing scroll viewers do not scroll as
            // well.
            e.Handled = true;
        }

        /// <summary>
        /// Lets wheel turns over another SketchArea zoom this one. This control's mode, region and
        /// drawing canvas decide the result, and a null host is ignored.
        /// </summary>
        public void PiggybackMouseWheelScale(SketchArea host)
        {
            if (host != null)
                host.MouseWheel += OnMouseWheelScale;
        }

        /// <summary>
        /// True only while the temporary pan canvas exists, that is, between the start of a drag
        /// pan and EndPanning.
        /// </summary>
        public bool IsPanning => _panCanvas != null;
        public bool IsLeftMouseButtonCaptured { get; set; }

        /// <summary>
        /// Attaches to the template's drawing canvas, so it may only be called after
        /// OnApplyTemplate has run.
        /// </summary>
        public void SetMouseMoveEventHandler(MouseEventHandler mouseEventHandler)
        {
            _drawingArea.MouseMove += mouseEventHandler;
        }

        /// <summary>
        /// Reacts only to a middle press with the left and right buttons up. A press during a flick
        /// stops the flick and commits its offset. Otherwise, when panning is enabled, it records
        /// the start of a possible pan and shows the ScrollAll cursor. The base handler runs in
        /// every case.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed && e.LeftButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released)
            {
                if (_autoPanningTimer?.IsEnabled == true)
                {
                    _autoPanningTimer.Stop();
                    EndPanning();
                }
                else if (Panning != PanningMode.Disabled)
                {
                    // The timestamp, the start position and the ready flag together form the
                    // precondition that OnMouseMove and OnMouseUp check before they pan.
                    _mouseButtonDownTimestamp = e.Timestamp;
                    _startPanMousePos = e.GetPosition(_drawingArea);
                    _isPanReadyToStart = true;

                    _lastCursor = Cursor;
                    Cursor = Cursors.ScrollAll;
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Moves the pan canvas while the middle button is held in SoftPan or SmartPan mode.
        /// HardPan shows no live motion and acts only on release.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // While a flick runs, its timer positions the pan canvas, so pointer moves are passed
            // to the base handler untouched.
            if (_autoPanningTimer?.IsEnabled == true)
            {
                base.OnMouseMove(e);
                return;
            }

            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                if (Panning == PanningMode.SoftPan || Panning == PanningMode.SmartPan)
                {
                    if (_isPanReadyToStart)
                    {
                        var timeSpan = new TimeSpan(Math.Abs(e.Timestamp - _mouseButtonDownTimestamp));
                        var p = e.GetPosition(_drawingArea);
                        double dx = p.X - _startPanMousePos.X;
                        double dy = p.Y - _startPanMousePos.Y;

                        // The pan starts once the pointer is more than about 1.22 canvas units
                        // from the press, a squared distance above 1.5, or when the time check
                        // passes. Tiny jitters then do not create a pan canvas.
                        if (timeSpan.TotalSeconds > 0.1 || (dx * dx + dy * dy) > 1.5)
                        {
                            // The first qualifying move creates a canvas the size of the drawing
                            // area with the same background, shows it in the pan grid, hides the
                            // overlay and redraws. Because _panCanvas is now set, that Redraw
                            // draws everything onto the pan canvas.
                            if (_panCanvas == null)
                            {
                                _panCanvas = new Canvas
                                {
                                    Width = _drawingArea.ActualWidth,
                                    Height = _drawingArea.ActualHeight,
                                    ClipToBounds = false,
                                    Background = _drawingArea.Background,
                                };
                                // The translation is the total offset from the press point. Later
                                // moves replace the transform instead of adding to it.
                                _panCanvas.RenderTransform = new TranslateTransform(dx, dy);
                                _panGrid.Children.Add(_panCanvas);
                                _panGrid.Visibility = Visibility.Visible;
                                // The overlay's own visibility is saved before it is hidden, so a
                                // hidden or collapsed overlay stays that way after the pan.
                                _startPanOverlayGridVisibility = _overlayGrid.Visibility;
                                _overlayGrid.Visibility = Visibility.Hidden;
                                Redraw();
                            }
                            else
                            {
                                _panCanvas.RenderTransform = new TranslateTransform(dx, dy);
                            }
                        }
                    }
                }
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Finishes a drag pan and commits its offset. It does nothing unless a pan canvas exists.
        /// The pan canvas is removed and emptied, the overlay is restored, the translation is
        /// turned into model units and subtracted from Region, then the cursor and ready flag are
        /// reset.
        /// </summary>
        private void EndPanning()
        {
            if (_panCanvas != null)
            {
                _panGrid.Children.Remove(_panCanvas);
                _panGrid.Visibility = Visibility.Collapsed;
                _overlayGrid.Visibility = _startPanOverlayGridVisibility;
                _panCanvas.Children.Clear();

                if (_panCanvas.RenderTransform is TranslateTransform panTranslate)
                {
                    double dx = panTranslate.X;
                    double dy = panTranslate.Y;
                    // _panCanvas must be null before Region changes. Otherwise the Rescale and
                    // Redraw caused by that change would draw onto the discarded pan canvas
                    // instead of the main one.
                    _panCanvas = null;

                    // Offsets under about one canvas unit do not change Region. The view is only
                    // redrawn onto the main canvas.
                    if (dx * dx + dy * dy > 0.99999)
                    {
                        double minX = _regionMinX, maxX = _regionMaxX;
                        double minY = _regionMinY, maxY = _regionMaxY;
                        // Canvas units become model units through the scale. For example, at 10
                        // units per model unit a drag of (50, 30) without flip gives dxregion 5
                        // and dyregion -3, so x -10..10 becomes -15..5 and y -10..10 becomes
                        // -7..13. The content ends up 50 units right and 30 units down, as
                        // dragged.
                        double dxregion = dx / ViewportScaleX;
                        // Without FlipYAxis a downward drag on the canvas means a move toward
                        // lower model y, hence the negated dy.
                        double dyregion = (FlipYAxis ? dy : -dy) / ViewportScaleY;
                        Region = new MinMaxValues(minX - dxregion, minY - dyregion, maxX - dxregion, maxY - dyregion);
                    }
                    else
                        Redraw();
                }
                else
                {
                    _panCanvas = null;
                    Redraw();
                }

                // Restores the cursor saved by OnMouseDown, if one is still stored.
                if (_lastCursor != null)
                {
                    Cursor = _lastCursor;
                    _lastCursor = null;
                }

                _isPanReadyToStart = false;
            }
        }

        /// <summary>
        /// In HardPan mode a middle release after more than 300 milliseconds of hold moves Region
        /// by the drag in one step, with the same conversion EndPanning uses. Every other release,
        /// of any button or in any mode, goes through EndPanning.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Middle && e.MiddleButton == MouseButtonState.Released && Panning == PanningMode.HardPan && (e.Timestamp - _mouseButtonDownTimestamp) > 300)
            {
                var p = e.GetPosition(_drawingArea);
                double dx = p.X - _startPanMousePos.X;
                double dy = p.Y - _startPanMousePos.Y;
                if (dx * dx + dy * dy > 0.99999)
                {
                    // The start point moves to the release point once the offset has been
                    // committed.
                    _startPanMousePos = e.GetPosition(_drawingArea);

                    double minX = _regionMinX, maxX = _regionMaxX;
                    double minY = _regionMinY, maxY = _regionMaxY;
                    double dxregion = dx / ViewportScaleX;
                    double dyregion = (FlipYAxis ? dy : -dy) / ViewportScaleY;
                    Region = new MinMaxValues(minX - dxregion, minY - dyregion, maxX - dxregion, maxY - dyregion);
                }
            }
            else
                EndPanning();

            // The cursor is restored on every mouse up, whether or not a pan took place.
            if (_lastCursor != null)
            {
                Cursor = _lastCursor;
                _lastCursor = null;
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// In SmartPan mode, leaving the control during a drag pan turns it into a flick. The pan
        /// canvas keeps gliding in the drag direction on a timer instead of ending at once. Every
        /// other case ends the pan.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (IsPanning && Panning == PanningMode.SmartPan)
            {
                if (_autoPanningTimer?.IsEnabled != true)
                {
                    if (_autoPanningTimer == null)
                    {
                        // Ticks every 20 milliseconds. One timer is reused for later flicks.
                        _autoPanningTimer = new DispatcherTimer();
                        _autoPanningTimer.Interval = TimeSpan.FromSeconds(0.020);
                        _autoPanningTimer.Tick += OnTimerTick_EventHandler;
                    }

                    var p = e.GetPosition(_drawingArea);
                    // The direction comes from the whole drag offset since the press, not from the
                    // last pointer motion.
                    _autoPanningMove.X = p.X - _startPanMousePos.X;
                    _autoPanningMove.Y = p.Y - _startPanMousePos.Y;
                    _autoPanningMoveDirection = new Vector2D(_autoPanningMove.X, _autoPanningMove.Y).Normalized();
                    // Starting at 30 and multiplied by 0.9 each tick, the step stays at or above 2
                    // for 26 ticks, about 0.52 seconds. The glide covers about 300·(1 - 0.9^26),
                    // roughly 281 canvas units.
                    _autoPanningVelocity = 30.0;
                    _autoPanningTimer.Start();
                    // Returns without ending the pan or calling the base handler, so the pan
                    // canvas stays up while the timer moves it.
                    return;
                }
            }

            EndPanning();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Advances the flick by one decayed step. Once the step drops below 2 it stops the timer
        /// and commits the accumulated offset through EndPanning.
        /// </summary>
        private void OnTimerTick_EventHandler(object sender, EventArgs e)
        {
            if (_panCanvas != null)
            {
                if (_autoPanningVelocity < 2.0)
                {
                    _autoPanningTimer.Stop();
                    EndPanning();
                    return;
                }

                // Builds a new transform from the accumulated offset, which already includes the
                // drag made before the mouse left.
                _autoPanningMove.Offset(_autoPanningMoveDirection.X * _autoPanningVelocity, _autoPanningMoveDirection.Y * _autoPanningVelocity);
                _panCanvas.RenderTransform = new TranslateTransform(_autoPanningMove.X, _autoPanningMove.Y);
                _autoPanningVelocity *= 0.9;
            }
        }

        /// <summary>
        /// An opening context menu ends any drag pan and commits its offset first.
        /// </summary>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            EndPanning();
        }

        #region Depedency Property: Region

        /// <summary>
        /// The converter lets markup give Region as a comma list, for example "0,100,-5,5". Its
        /// token order is described at MinMaxValues.Parse.
        /// </summary>
        [TypeConverter(typeof(StringToMinMaxValuesConverter))]
        public MinMaxValues Region
        {
            get => (MinMaxValues)GetValue(RegionProperty);
            set => SetValue(RegionProperty, value);
        }
        public static DependencyProperty RegionProperty;

        /// <summary>
        /// Converts only from strings. Everything else is handled by the base converter.
        /// </summary>
        public class StringToMinMaxValuesConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string))
                    return true;

                return base.CanConvertFrom(context, sourceType);
            }

            /// <summary>
            /// A value that is not a string reaches Parse as null and gives the default -10..10
            /// region.
            /// </summary>
            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                string line = value as string;
                return MinMaxValues.Parse(line);
            }
        }
        
        /// <summary>
        /// A new Region recomputes the stretched bounds and the scales, then redraws.
        /// </summary>
        private static void RegionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as SketchArea)?.Rescale();
        }

        /// <summary>
        /// Swaps reversed bounds in place on the instance being set. A region 10..-10 on X becomes
        /// -10..10, and a caller holding that object sees the swap.
        /// </summary>
        private static object RegionPropertyCoerceValue(DependencyObject obj, object value)
        {
            MinMaxValues minMaxVal = (MinMaxValues)value;
            if (minMaxVal.MinX > minMaxVal.MaxX)
            {
                double tmp = minMaxVal.MaxX;
                minMaxVal.MaxX = minMaxVal.MinX;
                minMaxVal.MinX = tmp;
            }
            if (minMaxVal.MinY > minMaxVal.MaxY)
            {
                double tmp = minMaxVal.MaxY;
                minMaxVal.MaxY = minMaxVal.MinY;
                minMaxVal.MinY = tmp;
            }
            return minMaxVal;
        }

        /// <summary>
        /// Null fails the type test, so setting Region to null throws in SetValue.
        /// </summary>
        private static bool ValidateRegionProperty(Object data)
        {
            return data is MinMaxValues;
        }

        /// <summary>
        /// These expose the stretched bounds of the visible area, which can be wider or taller than
        /// Region.
        /// </summary>
        public double RegionMinX => _regionMinX;
        public double RegionMaxX => _regionMaxX;
        public double RegionMinY => _regionMinY;
        public double RegionMaxY => _regionMaxY;

        #endregion


        #region Dependency Property: AxesSupply

        public AxesSupplyMode AxesSupply
        {
            get => (AxesSupplyMode)GetValue(AxesSupplyProperty);
            set => SetValue(AxesSupplyProperty, value);
        }
        public static DependencyProperty AxesSupplyProperty;

        /// <summary>
        /// Shared by the axis supply, arrowhead, label, spacing and pitch-line properties. Any of
        /// them redraws the whole sketch.
        /// </summary>
        private static void AxesPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (!(dobj is SketchArea sketch))
                return;
            sketch.Redraw();
        }

        #endregion


        #region Dependency Property: AxesArrowhead

        public AxesSupplyMode AxesArrowhead
        {
            get => (AxesSupplyMode)GetValue(AxesArrowheadProperty);
            set => SetValue(AxesArrowheadProperty, value);
        }
        public static DependencyProperty AxesArrowheadProperty;

        #endregion


        #region AxisName

        /// <summary>
        /// The registered defaults are "x" and "y"; DrawXYAxes writes them near the positive axis
        /// ends.
        /// </summary>
        public static readonly DependencyProperty AxisNameXProperty;
        public static readonly DependencyProperty AxisNameYProperty;

        /// <summary>
        ///     Gets/Sets the x axis name..
        /// </summary>
        public string AxisNameX
        {
            get => (string)GetValue(AxisNameXProperty);
            set => SetValue(AxisNameXProperty, value);
        }
        public string AxisNameY
        {
            get => (string)GetValue(AxisNameYProperty);
            set => SetValue(AxisNameYProperty, value);
        }

        /// <summary>
        /// Intentionally empty here. A name change is visible only after the next Redraw.
        /// </summary>
        private static void OnAxisNameXPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        private static void OnAxisNameYPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }
        #endregion


        #region Dependency Property: AxesScaleLabels

        public AxesSupplyMode AxesScaleLabels
        {
            get => (AxesSupplyMode)GetValue(AxesScaleLabelsProperty);
            set => SetValue(AxesScaleLabelsProperty, value);
        }
        public static DependencyProperty AxesScaleLabelsProperty;

        #endregion


        #region Dependency Property: AxesScaleSpacing

        /// <summary>
        /// Accepts "5" for spacing 5 on both axes or "5,2" for 5 on X and 2 on Y. Parsing is
        /// described at AxesValue.Parse.
        /// </summary>
        [TypeConverter(typeof(StringToAxesValueConverter))]
        public AxesValue AxesScaleSpacing
        {
            get => (AxesValue)GetValue(AxesScaleSpacingProperty);
            set => SetValue(AxesScaleSpacingProperty, value);
        }
        public static DependencyProperty AxesScaleSpacingProperty;

        #endregion


        #region Dependency Property: AxesScaleSubSpacing

        [TypeConverter(typeof(StringToAxesValueConverter))]
        public AxesValue AxesScaleSubSpacing
        {
            get => (AxesValue)GetValue(AxesScaleSubSpacingProperty);
            set => SetValue(AxesScaleSubSpacingProperty, value);
        }
        public static DependencyProperty AxesScaleSubSpacingProperty;

        #endregion


        #region Dependency Property: AxesPitchLines

        public AxesSupplyMode AxesPitchLines
        {
            get => (AxesSupplyMode)GetValue(AxesPitchLinesProperty);
            set => SetValue(AxesPitchLinesProperty, value);
        }
        public static DependencyProperty AxesPitchLinesProperty;

        #endregion


        #region Dependency Property: RulerSupply

        /// <summary>
        /// A flags value. DrawRulers acts only on its Bottom and Left bits.
        /// </summary>
        public RulerSupplyMode RulerSupply
        {
            get => (RulerSupplyMode)GetValue(RulerSupplyProperty);
            set => SetValue(RulerSupplyProperty, value);
        }
        public static DependencyProperty RulerSupplyProperty;

        private static void RulerSupplyPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (!(dobj is SketchArea sketch))
                return;
            sketch.Redraw();
        }

        #endregion


        #region Dependency Property: RulerRegion

        [TypeConverter(typeof(StringToMinMaxValuesConverter))]
        public MinMaxValues RulerRegion
        {
            get => (MinMaxValues)GetValue(RulerRegionProperty);
            set => SetValue(RulerRegionProperty, value);
        }
        public static DependencyProperty RulerRegionProperty;

        /// <summary>
        /// Draws the rulers again on top of the current content without clearing the canvas first.
        /// </summary>
        private static void RulerRegionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as SketchArea)?.DrawRulers();
        }

        /// <summary>
        /// Orders the bounds in place, like the Region coercion, using Benefits.SwapValues.
        /// </summary>
        private static object RulerRegionPropertyCoerceValue(DependencyObject obj, object value)
        {
            var minMaxVal = (MinMaxValues)value;
            if (minMaxVal.MinX > minMaxVal.MaxX)
                Benefits.SwapValues(ref minMaxVal.MinX, ref minMaxVal.MaxX);
            if (minMaxVal.MinY > minMaxVal.MaxY)
                Benefits.SwapValues(ref minMaxVal.MinY, ref minMaxVal.MaxY);
            return minMaxVal;
        }

        private static bool ValidateRulerRegionProperty(Object data)
        {
            return data is MinMaxValues;
        }

        #endregion

        #region Dependency Property: RulerUnit

        /// <summary>
        /// Imperial changes the bottom ruler's steps and both rulers' label text. Metric is the
        /// default.
        /// </summary>
        public RulerUnitMode RulerUnit
        {
            get => (RulerUnitMode)GetValue(RulerUnitProperty);
            set => SetValue(RulerUnitProperty, value);
        }
        public static DependencyProperty RulerUnitProperty;

        private static void RulerUnitPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (!(dobj is SketchArea sketch))
                return;
            sketch.Redraw();
        }

        #endregion


        #region Dependency Property: StraddleX

        public double StraddleX
        {
            get => (double)GetValue(StraddleXProperty);
            set => SetValue(StraddleXProperty, value);
        }
        public static DependencyProperty StraddleXProperty;

        /// <summary>
        /// Shared by StraddleX and FlipYAxis, because both change the scales or the Y direction.
        /// </summary>
        private static void Scale_PropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is SketchArea sketch))
                return;
            sketch.Rescale();
        }
        
        #endregion


        #region Dependency Property: FlipYAxis

        /// <summary>
        /// False, the default, makes model y grow upward, with maxY at the canvas top. True makes
        /// model y grow downward like canvas y, with minY at the top.
        /// </summary>
        public bool FlipYAxis
        {
            get => (bool)GetValue(FlipYAxisProperty);
            set => SetValue(FlipYAxisProperty, value);
        }
        public static DependencyProperty FlipYAxisProperty;

        #endregion


        #region Dependency Property: ZoomFactor

        public double ZoomFactor
        {
            get => (double)GetValue(ZoomFactorProperty);
            set => SetValue(ZoomFactorProperty, value);
        }
        public static DependencyProperty ZoomFactorProperty;

        private static void ZoomFactor_PropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SketchArea sketchArea = sender as SketchArea;
        }

        #endregion


        #region Dependency Property: ZoomOnMouseWheel

        public MouseWheelZoomMode ZoomOnMouseWheel
        {
            get => (MouseWheelZoomMode)GetValue(ZoomOnMouseWheelProperty);
            set => SetValue(ZoomOnMouseWheelProperty, value);
        }
        
        public static readonly DependencyProperty ZoomOnMouseWheelProperty;

        private static void OnZoomOnMouseWheelPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SketchArea sketchArea = obj as SketchArea;
        }

        private static bool ValidateZoomOnMouseWheelProperty(Object data)
        {
            return data is MouseWheelZoomMode;
        }
        #endregion


        #region Dependency Property: Panning

        /// <summary>
        /// SoftPan and SmartPan show a live drag, and SmartPan also flicks when the mouse leaves.
        /// HardPan jumps on release. Disabled ignores the middle button.
        /// </summary>
        public PanningMode Panning
        {
            get => (PanningMode)GetValue(PanningProperty);
            set => SetValue(PanningProperty, value);
        }
        public static readonly DependencyProperty PanningProperty;

        private static void OnPanningPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SketchArea sketchArea = obj as SketchArea;
        }

        private static bool ValidatePanningProperty(Object data)
        {
            return data is PanningMode;
        }

        #endregion


        #region Dependency Property: Scene - BackScene

        public IEnumerable<SceneElement> BackScene
        {
            get => (IEnumerable<SceneElement>)GetValue(BackSceneProperty);
            set => SetValue(BackSceneProperty, value);
        }
        public static DependencyProperty BackSceneProperty;

        /// <summary>
        /// A new back scene redraws everything, because the layers are always rebuilt together.
        /// </summary>
        private static void BackScenePropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (!(dobj is SketchArea sketch))
                return;
            sketch.Redraw();
        }

        #endregion


        #region Dependency Property: Scene - FrontScene

        public IEnumerable<SceneElement> FrontScene
        {
            get => (IEnumerable<SceneElement>)GetValue(FrontSceneProperty);
            set => SetValue(FrontSceneProperty, value);
        }
        public static DependencyProperty FrontSceneProperty;

        private static void FrontScenePropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            if (!(dobj is SketchArea sketch))
                return;
            sketch.Redraw();
        }

        #endregion


        #region Scaling, Transformations

        /// <summary>
        /// Fits Region to the canvas so both axes end up with the same scale. The shorter side of
        /// the region, relative to the canvas, is widened symmetrically. For example, on an 800×400
        /// canvas (ratio 2) with region -10..10 on both axes (ratio 1), the X-stretch branch gives
        /// ddx = 20·2 - 20 = 20, so X becomes -20..20. Both scales are then 800/40 = 400/20 = 20.
        /// </summary>
        private void InitializeViewport()
        {
            UIViewportWidth  = _drawingArea.ActualWidth;
            UIViewportHeight = _drawingArea.ActualHeight;
            // A zero-sized canvas throws here. Rescale therefore needs a laid-out drawing canvas.
            if (UIViewportWidth == 0 || UIViewportHeight == 0)
                throw new Exception("Viewport Size indefinite");
            UIViewportWHRatio = UIViewportWidth / UIViewportHeight;

            _regionMinX = Region.MinX;
            _regionMaxX = Region.MaxX;
            _regionMinY = Region.MinY;
            _regionMaxY = Region.MaxY;
            double tranlogicalWidth  = _regionMaxX - _regionMinX;
            double tranlogicalHeight = _regionMaxY - _regionMinY;
            // A span that is not positive, NaN included, falls back to the canvas size in canvas
            // units, which gives a scale of 1 on that axis.
            if (!(tranlogicalWidth > 0))
                tranlogicalWidth = UIViewportWidth;
            if (!(tranlogicalHeight > 0))
                tranlogicalHeight = UIViewportHeight;
            double transHWRatio = tranlogicalWidth / tranlogicalHeight;
            bool stretchx = false;
            bool stretchy = false;
            // Same orientation: the side whose ratio the canvas exceeds is stretched. Opposite
            // orientation: the canvas orientation decides. With a square canvas, ratio exactly 1,
            // no branch applies and the two scales can differ.
            if ((UIViewportWHRatio > 1.0 && transHWRatio > 1.0) ||
                 (UIViewportWHRatio < 1.0 && transHWRatio < 1.0))
            {
                if (UIViewportWHRatio > transHWRatio)
                    stretchx = true;
                else if (UIViewportWHRatio < transHWRatio)
                    stretchy = true;
            }
            else if (UIViewportWHRatio > 1.0 && transHWRatio <= 1.0)
                stretchx = true;
            else if (UIViewportWHRatio < 1.0 && transHWRatio >= 1.0)
                stretchy = true;
            
            // X is widened to height × canvas ratio, half on each side. AlwaysStretchY suppresses
            // this so that only Y is ever adjusted.
            if (stretchx && !AlwaysStretchY)
            {
                double ddx = tranlogicalHeight * UIViewportWHRatio - tranlogicalWidth;
                _regionMinX -= ddx * 0.5;
                _regionMaxX += ddx * 0.5;
                tranlogicalWidth = _regionMaxX - _regionMinX;
            }
            // Y is set to width / canvas ratio. For example, a 400×800 canvas (ratio 0.5) with a
            // 20×20 region gives ddy = 40 - 20 = 20, so Y becomes -20..20.
            if (stretchy || AlwaysStretchY)
            {
                double ddy = tranlogicalWidth / UIViewportWHRatio - tranlogicalHeight;
                _regionMinY -= ddy * 0.5;
                _regionMaxY += ddy * 0.5;
                tranlogicalHeight = _regionMaxY - _regionMinY;
            }

            // Spans that are almost zero keep a scale of 1 rather than dividing by nearly nothing.
            ViewportScaleX = (Math.Abs(tranlogicalWidth) > 0.0000001 ? UIViewportWidth / tranlogicalWidth : 1.0);
            ViewportScaleY = (Math.Abs(tranlogicalHeight) > 0.0000001 ? UIViewportHeight / tranlogicalHeight : 1.0);

            // The X scale is multiplied and the X bounds divided, so x is stretched about 0. With
            // StraddleX 2 and X -10..10, the bounds become -5..5. ScaledX(5) = (5 + 5)·2·scale
            // then reaches the old right edge.
            if (StraddleX != 1.0)
            {
                ViewportScaleX *= StraddleX;
                _regionMinX /= StraddleX;
                _regionMaxX /= StraddleX;
            }
        }

        /// <summary>
        /// Maps a model point to drawing-canvas coordinates using the stretched bounds and the
        /// current scales.
        /// </summary>
        protected Point ScaledPoint(double x, double y) { return new Point(ScaledX(x), ScaledY(y)); }
        /// <summary>
        /// Model x to canvas x, clamped to ±65535. A point far off the visible region is drawn at
        /// that bound instead of at a huge coordinate.
        /// </summary>
        public double ScaledX(double x) { return Math.Min(Math.Max((x - _regionMinX) * ViewportScaleX, -65535), 65535); }
        /// <summary>
        /// Without flip, canvas y grows as model y falls from maxY. For example, with maxY 10 and
        /// scale 20, y = 9 maps to 20 and y = 10 to 0. With flip, minY is at the top.
        /// </summary>
        public double ScaledY(double y) { return FlipYAxis 
                ? Math.Min(Math.Max((y - _regionMinY) * ViewportScaleY, -65535), 65535) 
                : Math.Min(Math.Max((_regionMaxY - y) * ViewportScaleY, -65535), 65535); }
        /// <summary>
        /// Scales a length, not a position, so no offset and no clamping apply.
        /// </summary>
        public double ScaledDX(double dx) { return dx * ViewportScaleX; }
        /// <summary>
        /// Y lengths change sign unless FlipYAxis is set, because the canvas y axis points down.
        /// </summary>
        public double ScaledDY(double dy) { double d = FlipYAxis ? dy : -dy; return d * ViewportScaleY; }

        /// <summary>
        /// Takes a point in the control's coordinates. Padding is subtracted to reach canvas
        /// coordinates before converting to model space.
        /// </summary>
        public Point2D UIToModelXY(Point devicePnt)
        {
            return new Point2D(CanvasToModelX(devicePnt.X - Padding.Left), CanvasToModelY(devicePnt.Y - Padding.Top));
        }

        public Point2D UIToModelXY(double x, double y)
        {
            return new Point2D(CanvasToModelX(x - Padding.Left), CanvasToModelY(y - Padding.Top));
        }
        
        /// <summary>
        /// The inverse of ScaledPoint, without clamping, for points already in drawing-canvas
        /// coordinates.
        /// </summary>
        public Point2D CanvasToModelXY(double x, double y)
        {
            return new Point2D(CanvasToModelX(x), CanvasToModelY(y));
        }
        
        /// <summary>
        /// Example: with scale 20 and minX -20, canvas x 400 gives 400/20 - 20 = 0.
        /// </summary>
        private double CanvasToModelX(double x) { return x / ViewportScaleX + _regionMinX; }
        /// <summary>
        /// Without flip, canvas y counts down from maxY. With scale 20 and maxY 10, canvas y 180
        /// gives 10 - 9 = 1.
        /// </summary>
        private double CanvasToModelY(double y) { return FlipYAxis ? y / ViewportScaleY + _regionMinY : _regionMaxY - y / ViewportScaleY; }
        
        /// <summary>
        /// Converts a canvas length to model units on X. It is used to express fixed canvas
        /// distances, such as label offsets, in the model.
        /// </summary>
        public double UIToModelDeltaX(double dx) { return dx / ViewportScaleX; }
        /// <summary>
        /// Scales a canvas length to model units. Unlike ScaledDY the sign is kept unless FlipYAxis
        /// is set; dimension row offsets and label placement rest on that.
        /// </summary>
        public double UIToModelDeltaY(double dy) { var d = dy / ViewportScaleY; return FlipYAxis ? -d : d; }

        /// <summary>
        /// Adds the same model-to-canvas mapping ScaledPoint uses, as transforms that are applied
        /// in order. Without flip, (x, y) becomes (x·sx, y·sy), then (x·sx - minX·sx, y·sy -
        /// maxY·sy), then the mirror gives ((x - minX)·sx, (maxY - y)·sy), which equals ScaledX and
        /// ScaledY without clamping.
        /// </summary>
        protected void AddViewportTransformations(TransformGroup transformations)
        {
            transformations.Children.Add(new ScaleTransform(ViewportScaleX, ViewportScaleY));

            if (FlipYAxis)
                transformations.Children.Add(new TranslateTransform(-_regionMinX * ViewportScaleX, -_regionMinY * ViewportScaleY));
            else
            {
                // note: reverse order of transformations
                transformations.Children.Add(new TranslateTransform(-_regionMinX * ViewportScaleX, -_regionMaxY * ViewportScaleY));
                transformations.Children.Add(new MatrixTransform(1, 0, 0, -1, 0, 0));
            }
        }

        /// <summary>
        /// Chooses the target canvas: the pan canvas while a pan is shown, else the second layer
        /// when CurrentDrawingLayer2 is set, else the main canvas. Every Draw method ends here,
        /// which is how a pan redraw lands on the moving canvas.
        /// </summary>
        private void AddToCurrentDrawingCanvas(UIElement obj)
        {
            if (_panCanvas != null)
                _panCanvas.Children.Add(obj);
            else if (CurrentDrawingLayer2)
                _layer2Area?.Children.Add(obj);
            else
                _drawingArea?.Children.Add(obj);
        }

        #endregion


        #region Thickness support and Drawing Methodes (Line, Polyline, TextUnscaled, Symbol)
        /// <summary>
        /// Multiplies a pixel count by ResolutionAdapter.Instance.DpiFactor to get a stroke
        /// thickness.
        /// </summary>
        public static double PixelToThickness(int pix) { return ResolutionAdapter.Instance.DpiFactor * pix; }


        /// <summary>
        /// Null means solid strokes. DrawScene overwrites this for every scene element, null
        /// included.
        /// </summary>
        public DoubleCollection CurrentDrawingStrokeDashArray { get; set; }

        /// <summary>
        /// Built on first use and shared by all controls.
        /// </summary>
        private static DoubleCollection[] _strokeDashArrayPreset = null;

        /// <summary>
        /// Returns the preset at the enum's index. The array order must match
        /// StrokeDashArrayPreset, and the same collection instances are handed to every caller.
        /// </summary>
        public static DoubleCollection GetStrokeDashArrayPreset(StrokeDashArrayPreset preset)
        {
            if (_strokeDashArrayPreset == null)
            {
                _strokeDashArrayPreset = new[]
                {
                    new DoubleCollection(new double[] {1.5, 2.5, 5.5, 2.5}),
                    new DoubleCollection(new double[] {5.5, 2.5}),
                    new DoubleCollection(new double[] {2.5, 2.5}),
                    new DoubleCollection(new double[] {1.5, 2.5}),
                    new DoubleCollection(new double[] {2.5, 5.5}),
                };
            }
            return _strokeDashArrayPreset[(int)preset];
        }

        /// <summary>
        /// A clip in canvas coordinates applied to each shape drawn. Only DrawScene sets it, from a
        /// scene element's ClippingPath.
        /// </summary>
        public Geometry CurrentClipGeometry { get; private set; }

        /// <summary>
        /// Clones a model-space clip and gives the clone the viewport transform, so the clip lines
        /// up with scaled shapes. Any transform the clone already had is replaced. Null gives null.
        /// </summary>
        private Geometry ScaledClipGeometry(Geometry geometry)
        {
            Geometry scaled = null;

            if (geometry != null)
            {
                scaled = geometry.Clone();

                TransformGroup tfc = new TransformGroup();
                tfc.Children.Add(new ScaleTransform(ViewportScaleX, ViewportScaleY));

                if (FlipYAxis)
                    tfc.Children.Add(new TranslateTransform(-_regionMinX * ViewportScaleX, -_regionMinY * ViewportScaleY));
                else
                {
                    //reverse order of transformations
                    tfc.Children.Add(new TranslateTransform(-_regionMinX * ViewportScaleX, -_regionMaxY * ViewportScaleY));
                    tfc.Children.Add(new MatrixTransform(1, 0, 0, -1, 0, 0));
                }

                scaled.Transform = tfc;
            }

            return scaled;
        }

        /// <summary>
        /// Sends new shapes to the second canvas while set. The pan canvas still takes precedence.
        /// </summary>
        protected bool CurrentDrawingLayer2 { get; set; }

        /// <summary>
        /// Draws a model-space segment with the current pen. Any exception while building the line
        /// is caught and the line is skipped.
        /// </summary>
        public void DrawLine(double x1, double y1, double x2, double y2)
        {
            try
            {
                var line = new Line
                {
                    StrokeThickness = CurrentDrawingStrokeThickness,
                    Stroke = CurrentDrawingStroke,
                    IsHitTestVisible = false,
                };
                if (CurrentDrawingStrokeDashArray != null)
                    line.StrokeDashArray = CurrentDrawingStrokeDashArray;
                line.X1 = ScaledX(x1);
                line.Y1 = ScaledY(y1);
                line.X2 = ScaledX(x2);
                line.Y2 = ScaledY(y2);
                if (CurrentClipGeometry != null)
                    line.Clip = CurrentClipGeometry;
                AddToCurrentDrawingCanvas(line);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Draws a segment whose coordinates are already in canvas units. The dimension-line code
        /// uses it after converting the points itself.
        /// </summary>
        private void DrawLineUnscaled(double x1, double y1, double x2, double y2)
        {
            var line = new Line
            {
                X1 = x1, Y1 = y1, X2 = x2, Y2 = y2,
                StrokeThickness = CurrentDrawingStrokeThickness,
                Stroke = CurrentDrawingStroke,
                IsHitTestVisible = false,
            };
            if (CurrentDrawingStrokeDashArray != null)
                line.StrokeDashArray = CurrentDrawingStrokeDashArray;
            if (CurrentClipGeometry != null)
                line.Clip = CurrentClipGeometry;
            AddToCurrentDrawingCanvas(line);
        }

        /// <summary>
        /// Needs at least two points. The sequence is enumerated up to three times, so it should be
        /// a stable collection.
        /// </summary>
        public void DrawPolyline(IEnumerable<Point> pnts)
        {
            if (pnts.Count() < 2)
                return;
            var pntcollect = new PointCollection(pnts.Count());
            foreach (var p in pnts)
            {
                pntcollect.Add(ScaledPoint(p.X, p.Y));
            }
            var polyline = new Polyline
            {
                StrokeThickness = CurrentDrawingStrokeThickness,
                Stroke = CurrentDrawingStroke,
            };
            if (CurrentDrawingStrokeDashArray != null)
                polyline.StrokeDashArray = CurrentDrawingStrokeDashArray;
            polyline.IsHitTestVisible = false;
            polyline.Points = pntcollect;
            if (CurrentClipGeometry != null)
                polyline.Clip = CurrentClipGeometry;
            AddToCurrentDrawingCanvas(polyline);
        }


        /// <summary>
        /// Uses only the first count points. For count 3, i goes from 2 to 4 as three points are
        /// added, and the loop stops. A sequence shorter than count draws nothing.
        /// </summary>
        public void DrawPolyline(IEnumerable<Point> pnts, int count)
        {
            if (count < 2 || pnts.Count() < count)
                return;
            var pntcollect = new PointCollection(count);
            int i = 1;
            foreach (var p in pnts)
            {
                pntcollect.Add(ScaledPoint(p.X, p.Y));
                if (++i > count)
                    break;
            }
            var polyline = new Polyline
            {
                StrokeThickness = CurrentDrawingStrokeThickness,
                Stroke = CurrentDrawingStroke,
            };
            if (CurrentDrawingStrokeDashArray != null)
                polyline.StrokeDashArray = CurrentDrawingStrokeDashArray;
            polyline.IsHitTestVisible = false;
            polyline.Points = pntcollect;
            if (CurrentClipGeometry != null)
                polyline.Clip = CurrentClipGeometry;
            AddToCurrentDrawingCanvas(polyline);
        }


        /// <summary>
        /// Needs at least three points. It is stroked with the current stroke and filled with
        /// CurrentDrawingFill.
        /// </summary>
        public void DrawPolygon(IEnumerable<Point> pnts)
        {
            if (pnts.Count() < 3)
                return;
            var pntcollect = new PointCollection(pnts.Count());
            foreach (var p in pnts)
            {
                pntcollect.Add(ScaledPoint(p.X, p.Y));
            }
            Polygon polygon = new Polygon
            {
                StrokeThickness = CurrentDrawingStrokeThickness,
                Stroke          = CurrentDrawingStroke,
                Fill            = CurrentDrawingFill,
                IsHitTestVisible = false,
            };
            if (CurrentDrawingStrokeDashArray != null)
                polygon.StrokeDashArray = CurrentDrawingStrokeDashArray;
            polygon.Points = pntcollect;
            if (CurrentClipGeometry != null)
                polygon.Clip = CurrentClipGeometry;
            AddToCurrentDrawingCanvas(polygon);
        }

        /// <summary>
        /// Like the overload above, but only the first count points are drawn, and nothing is drawn
        /// when fewer exist.
        /// </summary>
        public void DrawPolygon(IEnumerable<Point> pnts, int count)
        {
            if (count < 3 || pnts.Count() < count)
                return;
            var pntcollect = new PointCollection(count);
            int i = 1;
            foreach (var p in pnts)
            {
                pntcollect.Add(ScaledPoint(p.X, p.Y));
                if (++i > count)
                    break;
            }
            var polygon = new Polygon
            {
                StrokeThickness = CurrentDrawingStrokeThickness,
                Stroke = CurrentDrawingStroke,
                Fill = CurrentDrawingFill,
                IsHitTestVisible = false,
            };
            if (CurrentDrawingStrokeDashArray != null)
                polygon.StrokeDashArray = CurrentDrawingStrokeDashArray;
            polygon.Points = pntcollect;
            if (CurrentClipGeometry != null)
                polygon.Clip = CurrentClipGeometry;
            AddToCurrentDrawingCanvas(polygon);
        }


        /// <summary>
        /// The points are taken as canvas coordinates. Unlike the scaled overloads,
        /// IsHitTestVisible is left at its default.
        /// </summary>
        public void DrawPolygonUnscaled(Polygon2D pnts)
        {
            if (pnts.Count() < 3)
                return;
            var points = new PointCollection(pnts.Count());
            pnts.ForEach(p => points.Add(new Point(p.X, p.Y)));

            Polygon polygon = new Polygon
            {
                StrokeThickness = CurrentDrawingStrokeThickness,
                Stroke = CurrentDrawingStroke,
                Fill = CurrentDrawingFill,
            };
            if (CurrentDrawingStrokeDashArray != null)
                polygon.StrokeDashArray = CurrentDrawingStrokeDashArray;
            polygon.Points = points;
            if (CurrentClipGeometry != null)
                polygon.Clip = CurrentClipGeometry;
            AddToCurrentDrawingCanvas(polygon);
        }


        /// <summary>
        /// Width and height are in model units. The ellipse is placed by its bounding box. For
        /// example, centre (0, 0), size 2, scale 20, minX -20, maxY 10, no flip gives left (-1 +
        /// 20)·20 = 380, top ScaledY(1) = 180, and a 40×40 shape.
        /// </summary>
        public void DrawEllipse(double centerX, double centerY, double width, double height)
        {
            Ellipse e = new Ellipse
            {
                Width = width * ViewportScaleX,
                Height = height * ViewportScaleY,
                StrokeThickness = CurrentDrawingStrokeThickness,
                Stroke = CurrentDrawingStroke,
                Fill = CurrentDrawingFill,
                IsHitTestVisible = false,
            };
            if (CurrentDrawingStrokeDashArray != null)
                e.StrokeDashArray = CurrentDrawingStrokeDashArray;
            Canvas.SetLeft(e, ScaledX(centerX - 0.5 * width));
            if (FlipYAxis)
                Canvas.SetTop(e, ScaledY(centerY - 0.5 * height));
            else
                Canvas.SetTop(e, ScaledY(centerY + 0.5 * height));
            if (CurrentClipGeometry != null)
                e.Clip = CurrentClipGeometry;
            AddToCurrentDrawingCanvas(e);
        }

        /// <summary>
        /// 4/3 is 96/72, device-independent units per typographic point. Dividing by the scale
        /// gives model units per point on X.
        /// </summary>
        public double TextPtUnitScaledX()
        {
            return 4.0 / 3.0 / ViewportScaleX;
        }

        public double TextPtUnitScaledY()
        {
            return 4.0 / 3.0 / ViewportScaleY;
        }

        /// <summary>
        /// Draws a text using WPFs native TextBlock.
        /// </summary>
        public void DrawText(string text, double x, double y, double angle, AnchorPointId anchorPointId = AnchorPointId.Default)
        {
            // Each call creates a new 12-unit TextBlock in the same symbol font the other text
            // helpers use. The overload below does the placement.
            var t = new TextBlock
            {
                Text = text,
                FontFamily = new FontFamily("Segoe UI Symbol"),
                FontSize = 12.0,
                IsHitTestVisible = false,
            };
            DrawText(t, x, y, angle, anchorPointId);
        }


        /// <summary>
        /// Draws a text using a TextBlock. Rotation angle possible.
        /// </summary>
        public void DrawText(TextBlock textblock, double x, double y, double angle, AnchorPointId anchorPointId = AnchorPointId.Default)
        {
            // Positions a caller's TextBlock so that the chosen anchor sits on the model point,
            // and rotates it about that anchor.
            var scp = ScaledPoint(x, y);
            textblock.Foreground = CurrentDrawingStroke;
            // The block is arranged before its size and baseline are read for the anchor.
            textblock.Arrange(new Rect());

            // Default becomes LeftBase, so plain text sits on its baseline starting at the point.
            if (anchorPointId == AnchorPointId.Default)
                anchorPointId = AnchorPointId.LeftBase;
            var anchor = TextAnchorPoint(textblock, anchorPointId);
            // The anchor offset is subtracted so that the anchor, not the top-left corner, lands
            // on the point.
            Canvas.SetLeft(textblock, scp.X - anchor.X);
            Canvas.SetTop(textblock, scp.Y - anchor.Y);

            // WPF rotation is clockwise on the y-down canvas. Negating the angle turns a positive
            // angle counterclockwise.
            textblock.RenderTransform = new RotateTransform(-angle, anchor.X, anchor.Y);

            if (CurrentClipGeometry != null)
                textblock.Clip = CurrentClipGeometry;
            // A reused block that is still on a canvas is only moved. After Redraw clears the
            // canvas its parent is null, and it is added again.
            if (textblock.Parent == null)
                AddToCurrentDrawingCanvas(textblock);
        }


        /// <summary>
        /// Draws a text using a TextBlock. Rotation angle possible.
        /// </summary>
        public void DrawTextDecorated(string text, double x, double y,
                                      TextDecorationStyle decorationStyle, double angle, AnchorPointId anchorPointId = AnchorPointId.Default)
        {
            // Decorations are sized from the cached diagonal of "H", times 1.1, so every circle
            // and square has the same size whatever the text.
            var circlesize = TextSizeUnit * 1.1;
            var scp = ScaledPoint(x, y);
            var t = new TextBlock
            {
                Text = text,
                FontFamily = new FontFamily("Segoe UI Symbol"),
                FontSize = 12.0,
                Foreground = CurrentDrawingStroke,
                IsHitTestVisible = false,
            };
            t.Arrange(new Rect());

            if (anchorPointId == AnchorPointId.Default)
                anchorPointId = AnchorPointId.LeftBase;
            var anchor = TextAnchorPoint(t, anchorPointId);

            // Each decoration is centred on the text centre: point minus anchor plus centre.
            // Circle, pill and boxes are not rotated; only the text and the Tagged background
            // turn.
            Point center = TextAnchorPoint(t, AnchorPointId.Center);

            // The decoration is added before the text, so the text is drawn on top of it.
            if (decorationStyle == TextDecorationStyle.Circle)
            {
                //draw circle
                var circle = new Ellipse
                {
                    Width = circlesize,
                    Height = circlesize,
                    StrokeThickness = CurrentDrawingStrokeThickness,
                    Stroke = CurrentDrawingStroke,
                    Fill = CurrentDrawingFill,
                    IsHitTestVisible = false,
                };
                if (CurrentDrawingStrokeDashArray != null)
                    circle.StrokeDashArray = CurrentDrawingStrokeDashArray;
                Canvas.SetLeft(circle, scp.X - anchor.X + center.X - 0.5 * circlesize);
                Canvas.SetTop(circle, scp.Y - anchor.Y + center.Y - 0.5 * circlesize);
                if (CurrentClipGeometry != null)
                    circle.Clip = CurrentClipGeometry;
                AddToCurrentDrawingCanvas(circle);
            }
            else if (decorationStyle == TextDecorationStyle.Pill)
            {
                //Draw Arc Capped Shape
                var w = Math.Max(t.ActualWidth - (0.2 * TextSizeUnit), t.ActualWidth - circlesize);
                var radius = 0.5 * circlesize;
                var IsLargeArc = false;
                var pathFigCol = new PathGeometry();
                var pf = new PathFigure();

                // The straight part is the text width minus 0.2 units of "H", because that term of
                // the Max is always the larger one. The path starts at its bottom-left end.
                double xx = scp.X - anchor.X + center.X - 0.5 * w;
                double yy = scp.Y - anchor.Y + center.Y + 0.5 * circlesize;

                pf.StartPoint = new Point(xx, yy);
                // A clockwise half-circle goes up the left side, a line crosses the top, and a
                // clockwise half-circle comes down the right side. Closing the figure draws the
                // bottom edge. Note that yy and xx change inside these calls.
                pf.Segments.Add(new ArcSegment(new Point(xx, yy -= circlesize), new Size(radius, radius), 0,
                                               IsLargeArc, SweepDirection.Clockwise, true));
                pf.Segments.Add(new LineSegment(new Point(xx += w, yy), true));
                pf.Segments.Add(new ArcSegment(new Point(xx, yy += circlesize), new Size(radius, radius), 0,
                                               IsLargeArc, SweepDirection.Clockwise, true));
                pf.IsClosed = true;
                pathFigCol.Figures.Add(pf);
                var p = new Path
                {
                    StrokeThickness = CurrentDrawingStrokeThickness,
                    Stroke = CurrentDrawingStroke,
                    Fill = CurrentDrawingFill,
                    IsHitTestVisible = false,
                };
                if (CurrentDrawingStrokeDashArray != null)
                    p.StrokeDashArray = CurrentDrawingStrokeDashArray;
                if (CurrentClipGeometry != null)
                    p.Clip = CurrentClipGeometry;
                p.Data = pathFigCol;
                AddToCurrentDrawingCanvas(p);
            }
            else if (decorationStyle == TextDecorationStyle.Square || decorationStyle == TextDecorationStyle.Rectangle)
            {
                // Square uses the fixed size. Rectangle grows to the text width plus a margin on
                // each side but is never narrower than the square.
                var w = decorationStyle == TextDecorationStyle.Square ? circlesize : Math.Max(circlesize, t.ActualWidth + 2 * DecorationMarginUnit);
                var rec = new Rectangle
                {
                    Width = w,
                    Height = circlesize,
                    StrokeThickness = CurrentDrawingStrokeThickness,
                    Stroke = CurrentDrawingStroke,
                    Fill = CurrentDrawingFill,
                    IsHitTestVisible = false,
                };
                if (CurrentDrawingStrokeDashArray != null)
                    rec.StrokeDashArray = CurrentDrawingStrokeDashArray;
                if (CurrentClipGeometry != null)
                    rec.Clip = CurrentClipGeometry;
                Canvas.SetLeft(rec, scp.X - anchor.X + center.X - 0.5 * w);
                Canvas.SetTop(rec, scp.Y - anchor.Y + center.Y - 0.5 * circlesize);
                AddToCurrentDrawingCanvas(rec);
            }
            else if (decorationStyle == TextDecorationStyle.Tagged)
            {
                //Draw a background Rectangle with background color
                var bg = new Rectangle
                {
                    Height = t.BaselineOffset,
                    Width = t.ActualWidth,

                    Stroke = null,
                    Fill = CurrentDrawingFill,
                    RenderTransform = new RotateTransform(-angle, anchor.X, t.BaselineOffset - anchor.Y),
                    IsHitTestVisible = false,
                };
                // The Tagged background is a fill without stroke, as tall as the baseline offset,
                // starting at the text's left edge and rotated with the text.
                Canvas.SetLeft(bg, scp.X - anchor.X);
                Canvas.SetTop(bg, scp.Y - anchor.Y + center.Y - 0.5 * t.BaselineOffset);
                AddToCurrentDrawingCanvas(bg);
            }
            // The text is placed like DrawText, after its decoration, so it stays in front.
            Canvas.SetLeft(t, scp.X - anchor.X);
            Canvas.SetTop(t, scp.Y - anchor.Y);

            t.RenderTransform = new RotateTransform(-angle, anchor.X, anchor.Y);

            if (CurrentClipGeometry != null)
                t.Clip = CurrentClipGeometry;
            AddToCurrentDrawingCanvas(t);
        }

        /// <summary>
        /// Returns the anchor offset inside the element, in its own units, from two independent
        /// choices: a horizontal position from the first switch and a vertical one from the second.
        /// For example, a 40×16 block with RightCenter gives (40, 8). Values handled by neither
        /// switch leave 0.
        /// </summary>
        protected Point TextAnchorPoint(FrameworkElement textblock, AnchorPointId anchorPointId)
        {
            Point anchorPoint = new Point();
            switch (anchorPointId)
            {
                case AnchorPointId.TopCenter:
                case AnchorPointId.BottomCenter:
                case AnchorPointId.Center:
                case AnchorPointId.BaseCenter:
                    anchorPoint.X = 0.5 * textblock.ActualWidth;
                    break;
                case AnchorPointId.LeftBottom:
                case AnchorPointId.LeftCenter:
                case AnchorPointId.LeftTop:
                case AnchorPointId.LeftBase:
                    anchorPoint.X = 0.0;
                    break;
                case AnchorPointId.RightTop:
                case AnchorPointId.RightCenter:
                case AnchorPointId.RightBottom:
                case AnchorPointId.RightBase:
                    anchorPoint.X = textblock.ActualWidth;
                    break;
                default:
                    break;
            }

            // A TextBlock supplies its real baseline. Other elements assume the baseline sits at
            // 70% of their height.
            double baseline = (textblock as TextBlock)?.BaselineOffset ?? (textblock.ActualHeight * 0.7);

            switch (anchorPointId)
            {
                case AnchorPointId.LeftCenter:
                case AnchorPointId.RightCenter:
                case AnchorPointId.Center:
                    anchorPoint.Y = 0.5 * textblock.ActualHeight;
                    break;
                case AnchorPointId.LeftBase:
                case AnchorPointId.BaseCenter:
                case AnchorPointId.RightBase:
                    anchorPoint.Y = baseline;
                    break;
                case AnchorPointId.LeftBottom:
                case AnchorPointId.RightBottom:
                case AnchorPointId.BottomCenter:
                    anchorPoint.Y = textblock.ActualHeight;
                    break;
                case AnchorPointId.LeftTop:
                case AnchorPointId.TopCenter:
                case AnchorPointId.RightTop:
                    anchorPoint.Y = 0.0;
                    break;
                default:
                    break;
            }

            return anchorPoint;
        }

        /// <summary>
        /// Shared by all controls and filled together by the first read of TextSizeUnit.
        /// </summary>
        protected static double? _textSizeUnit = null;
        protected static double? _textWidthUnit = null;

        /// <summary>
        /// Gets length of diagonal "H".
        /// </summary>
        protected static double TextSizeUnit
        {
            get
            {
                // Measures "H" once in the shared symbol font at size 12. Its diagonal becomes the
                // decoration size and its width feeds DecorationMarginUnit.
                if (_textSizeUnit == null)
                {
                    var t = new TextBlock
                    {
                        Text = "H",
                        FontFamily = new FontFamily("Segoe UI Symbol"),
                        FontSize = 12.0,
                    };
                    t.Arrange(new Rect());
                    _textSizeUnit = Math.Sqrt(t.ActualWidth * t.ActualWidth + t.ActualHeight * t.ActualHeight);
                    _textWidthUnit = t.ActualWidth;
                }

                return _textSizeUnit.Value;
            }
        }

        /// <summary>
        /// TextSizeUnit is read first in this expression, which fills _textWidthUnit before .Value
        /// is taken. Reversing the operands would fail on a first use.
        /// </summary>
        protected static double DecorationMarginUnit => 0.5 * (TextSizeUnit - _textWidthUnit.Value);

        /// <summary>
        /// Draws symbol for given symbolname. Rotation angle possible.
        /// </summary>
        public void DrawSymbol(string symbolname, double x, double y, double angle = 0.0, AnchorPointId anchor = AnchorPointId.Default,
                               GlyphSymbolMirror mirror = GlyphSymbolMirror.No)
        {
            var scp = ScaledPoint(x, y);
            // Symbols are placed at the canvas point. The angle is negated without flip because
            // canvas y points down, the same convention DrawText uses.
            angle = FlipYAxis ? angle : -angle;
            var glyphs = GlyphSymbol.Instance.Get(symbolname, scp.X, scp.Y, anchor, angle, mirror);
            // GlyphSymbol.Instance.Get returns null for a name it cannot supply, and then nothing
            // is drawn.
            if (glyphs != null)
            {
                if (CurrentClipGeometry != null)
                    glyphs.Clip = CurrentClipGeometry;
                // Glyphs are filled with the stroke brush, so symbols take the line colour.
                glyphs.Fill = CurrentDrawingStroke;
                glyphs.IsHitTestVisible = false;
                AddToCurrentDrawingCanvas(glyphs);
            }
        }

        /// <summary>
        /// Draws any shape.
        /// </summary>
        public void DrawShape(Shape path)
        {
            // Adds a caller-built shape as it is, in canvas coordinates. The current clip,
            // possibly null, replaces any clip the shape had, and exceptions are swallowed.
            try
            {
                path.Clip = CurrentClipGeometry;
                AddToCurrentDrawingCanvas(path);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Works in canvas units. Both ends are converted once, the line and its extras are drawn
        /// unscaled, and optional highGeoGroup collects the same segments as canvas-space
        /// LineGeometry. The end symbols are placed from the model points.
        /// </summary>
        public void DrawDimensionLine(DimensionLine dimline, GeometryGroup highGeoGroup = null)
        {
            Vector2D start = new Vector2D(ScaledX(dimline.StartPoint.X), ScaledY(dimline.StartPoint.Y));
            Vector2D end = new Vector2D(ScaledX(dimline.EndPoint.X), ScaledY(dimline.EndPoint.Y));
            if (dimline.OverhangingLines)
            {
                Vector2D dir = end - start;
                // Extends the line beyond each end by 10 units divided by DpiFactor, without
                // moving the symbols.
                dir.Length = 10.0 / ResolutionAdapter.Instance.DpiFactor;
                Vector2D st2 = start - dir;
                Vector2D en2 = end + dir;
                DrawLineUnscaled(st2.X, st2.Y, en2.X, en2.Y);
                highGeoGroup?.Children.Add(new LineGeometry { StartPoint = new Point(st2.X, st2.Y), EndPoint = new Point(en2.X, en2.Y) });
            }
            else
            {
                DrawLineUnscaled(start.X, start.Y, end.X, end.Y);
                highGeoGroup?.Children.Add(new LineGeometry { StartPoint = new Point(start.X, start.Y), EndPoint = new Point(end.X, end.Y) });
            }

            // The model-space direction in degrees. DrawSymbol negates it for the canvas when the
            // Y axis is not flipped.
            double angle = Math.Atan2(dimline.EndPoint.Y - dimline.StartPoint.Y, dimline.EndPoint.X - dimline.StartPoint.X);
            angle *= 180.0 / Math.PI;
            DrawSymbol(dimline.StartSymbol, dimline.StartPoint.X, dimline.StartPoint.Y, angle);
            DrawSymbol(dimline.EndSymbol, dimline.EndPoint.X, dimline.EndPoint.Y, angle);

            // Draws a tick across each end perpendicular to the line, from 5 units on one side to
            // 7 on the other, both divided by DpiFactor.
            if (dimline.ReferenceLines)
            {
                Vector2D dir = end - start;
                Vector2D orthnorm = dir.Orthogonal();
                orthnorm.Normalize();
                Vector2D pp1 = orthnorm * 5.0 / ResolutionAdapter.Instance.DpiFactor;
                Vector2D pp2 = orthnorm.Reversed() * 7.0 / ResolutionAdapter.Instance.DpiFactor;
                Vector2D st1 = start + pp1;
                Vector2D st2 = start + pp2;
                DrawLineUnscaled(st1.X, st1.Y, st2.X, st2.Y);
                Vector2D en1 = end + pp1;
                Vector2D en2 = end + pp2;
                DrawLineUnscaled(en1.X, en1.Y, en2.X, en2.Y);
                highGeoGroup?.Children.Add(new LineGeometry { StartPoint = new Point(st1.X, st1.Y), EndPoint = new Point(st2.X, st2.Y) });
                highGeoGroup?.Children.Add(new LineGeometry { StartPoint = new Point(en1.X, en1.Y), EndPoint = new Point(en2.X, en2.Y) });
            }
        }


        /// <summary>
        /// Draws the block's own line, then each child projected onto the block's baseline and
        /// shifted sideways by its row. Children are drawn without reference lines, unlike
        /// SceneDimensionLineBlock.
        /// </summary>
        public void DrawDimensionLineBlock(DimensionLineBlock dimlineblock, GeometryGroup highGeoGroup = null)
        {
            DrawDimensionLine(dimlineblock, highGeoGroup);
            if (dimlineblock.Childs != null)
            {
                var baseline = new Line2D(dimlineblock.StartPoint, dimlineblock.EndPoint);
                // One row is 12·RowDistance canvas units, divided by DpiFactor, in model units.
                // With RowDistance 1.75, DpiFactor 1 and ViewportScaleY 20, that is 21/20 = 1.05,
                // so row 2 sits 2.1 model units off the baseline.
                double roffset = UIToModelDeltaY(12.0 * dimlineblock.RowDistance / ResolutionAdapter.Instance.DpiFactor);
                foreach (var dl in dimlineblock.Childs)
                {
                    // Each child end is replaced by its perpendicular foot on the baseline, so
                    // every child lies on the baseline before any row shift.
                    var p0 = baseline.GetPoint(dl.dimline.StartPoint.DropPerpendicular(baseline));
                    var p1 = baseline.GetPoint(dl.dimline.EndPoint.DropPerpendicular(baseline));
                    if (dl.row != 0)
                    {
                        var v = baseline.Direction.Orthogonal() * (roffset * dl.row);
                        p0.Move(v);
                        p1.Move(v);
                    }
                    // A fresh DimensionLine is built from the projected points and the child's
                    // symbols. The child object itself is left unchanged.
                    DrawDimensionLine(new DimensionLine(p0, p1, dl.dimline.StartSymbol, dl.dimline.EndSymbol), highGeoGroup);
                }
            }
        }


        /// <summary>
        /// Draws a scene element by element. Each element's clip, stroke and thickness apply only
        /// when set and then stay for the following elements. The dash array is replaced for every
        /// element, and the fill is restored after each. Everything is restored when the scene
        /// ends. A null or empty scene draws nothing.
        /// </summary>
        public void DrawScene(IEnumerable<SceneElement> scene)
        {
            if (scene == null || scene.Count() == 0)
                return;
            var stroke  = CurrentDrawingStroke;
            double thickness = CurrentDrawingStrokeThickness;
            var dash    = CurrentDrawingStrokeDashArray;
            var fill    = CurrentDrawingFill;
            var cg      = CurrentClipGeometry;

            foreach (var se in scene)
            {
                // The clip is scaled from model space once per element that defines one. Elements
                // without a clip inherit the last clip set earlier in the same scene.
                if (se.ClippingPath != null)
                    CurrentClipGeometry = ScaledClipGeometry(se.ClippingPath);
                if (se.ElemStroke != null)
                    CurrentDrawingStroke = se.ElemStroke;
                if (se.ElemStrokeThickness != null)
                    CurrentDrawingStrokeThickness = se.ElemStrokeThickness.Value;
                // Always assigned, so an element without a dash array draws solid even if the
                // previous one was dashed.
                CurrentDrawingStrokeDashArray = se.ElemStrokeDashArray;
                se.Draw(this);
                CurrentDrawingFill = fill;  // this is to make sure that some exotic DarawMethods doesn't leave the fill color in a mess
            }

            // Restores the pen saved at the start, so the scene's overrides, including those made
            // by SceneStyle, do not leak into later drawing.
            CurrentClipGeometry = cg;
            CurrentDrawingStroke = stroke;
            CurrentDrawingStrokeThickness = thickness;
            CurrentDrawingStrokeDashArray = dash;
        }

        /// <summary>
        /// Draws a model-space geometry by giving it the viewport transforms, after any transform
        /// it already has. Any exception while doing so is caught, and nothing is drawn. A non-zero
        /// zIndex orders the path among the canvas children.
        /// </summary>
        public void DrawGeometry(Geometry geometry, bool save_geometry = true, int zIndex = 0)
        {
            try
            {
                TransformGroup tfgroup = new TransformGroup();

                // The geometry's own transform is applied first, so it acts in model units before
                // the viewport mapping.
                if (geometry.Transform != null)
                    tfgroup.Children.Add(geometry.Transform);
                AddViewportTransformations(tfgroup);

                Path p = new Path
                {
                    StrokeThickness = CurrentDrawingStrokeThickness,
                    Stroke = CurrentDrawingStroke,
                    Fill = CurrentDrawingFill,
                    StrokeDashArray = CurrentDrawingStrokeDashArray,
                    Clip = CurrentClipGeometry,
                };

                if (zIndex != 0)
                    Panel.SetZIndex(p, zIndex);

                // A clone is used when save_geometry is set or the geometry is frozen. Frozen
                // objects cannot take a new Transform, and the clone leaves the caller's geometry
                // as it was.
                if (save_geometry || geometry.IsFrozen)
                {
                    Geometry gg = geometry.Clone();
                    gg.Transform = tfgroup;
                    p.Data = gg;
                }
                else
                {
                    // Without a clone the caller's geometry keeps this new transform. A later call
                    // would then treat it as the geometry's own transform and add the viewport
                    // transforms on top again.
                    geometry.Transform = tfgroup;
                    p.Data = geometry;
                }

                AddToCurrentDrawingCanvas(p);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The fixed layer order is: back scene, OnRedrawEvent handlers, front scene, axes, scale
        /// labels, rulers. Later layers are drawn on top. It does nothing before the template is
        /// applied.
        /// </summary>
        public void Redraw()
        {
            if (_drawingArea != null)
            {
                // Only the main canvas is cleared. Layer 2 keeps its shapes, and during a pan the
                // new shapes go to the pan canvas.
                _drawingArea.Children.Clear();
                DrawScene(BackScene);
                // Handlers draw between the two scenes and receive the current scales, for example
                // to size things in canvas units.
                RaiseOnRedrawEvent(new RedrawEventArgs(ViewportScaleX, ViewportScaleY));
                DrawScene(FrontScene);
                DrawXYAxes();
                DrawXYAxesLabels();
                DrawRulers();
            }
        }

        /// <summary>
        /// Recomputes the viewport from Region and the canvas size, resets the stroke to Foreground
        /// and redraws. Region, size, StraddleX and FlipYAxis changes all come through here.
        /// </summary>
        public void Rescale()
        {
            if (_drawingArea != null)
            {
                InitializeViewport();
                // The stroke brush is reset to the control's Foreground on every rescale,
                // replacing any brush set earlier.
                CurrentDrawingStroke = Foreground;
                Redraw();
            }
        }

        /// <summary>
        /// Empties the main canvas, keeps only axes, labels and rulers, then resets thickness,
        /// stroke, fill and clip to their defaults. The dash array is left as it is.
        /// </summary>
        public void Clear()
        {
            if (_drawingArea != null)
            {
                _drawingArea.Children.Clear();
                DrawXYAxes();
                DrawXYAxesLabels();
                DrawRulers();
                CurrentDrawingStrokeThickness                   = 1.0;
                CurrentDrawingStroke                            = Brushes.Black;
                CurrentDrawingFill                              = Brushes.DarkGray;
                CurrentClipGeometry                             = null;
            }
        }

        /// <summary>
        /// Draws the axis lines through the origin, pitch marks at the scale spacing, arrowheads
        /// and axis names, with a stroke of 1·DpiFactor that is restored at the end. For example,
        /// with spacing 5, sub-spacing 1 and X -10..10 without arrowhead, large marks fall at ±5
        /// and small ones at ±1..±4 and ±6..±9. The bounds themselves get no mark.
        /// </summary>
        private void DrawXYAxes()
        {
            if (_drawingArea == null || AxesSupply == AxesSupplyMode.None)
                return;

            double thickness = CurrentDrawingStrokeThickness;
            CurrentDrawingStrokeThickness = 1.0 * ResolutionAdapter.Instance.DpiFactor;

            // BothNoXNeg starts the X axis at 0 when the region reaches into negative x. The
            // negative marks below stop at that start.
            double xAxisStart = AxesSupply == AxesSupplyMode.BothNoXNeg ? Math.Max(_regionMinX, 0.0) : _regionMinX;
            if (XAxesSupply(AxesSupply))
                DrawLine(xAxisStart, 0.0, _regionMaxX, 0.0);
            if (YAxesSupply(AxesSupply))
                DrawLine(0.0, _regionMinY, 0.0, _regionMaxY);

            // X marks need a spacing value and pitch lines enabled for X. They are drawn in four
            // passes: small marks before the first large one, large marks with their small marks
            // going right, the same going left, and small marks between 0 and -spacing.
            if (AxesScaleSpacing.ValX.HasValue && XAxesSupply(AxesPitchLines))
            {
                double limit = _regionMaxX;
                // With an arrowhead, marks stop 8 canvas units short of the end. At scale 20 the
                // limit is 9.6, so a small mark at 9 is still drawn.
                if (XAxesSupply(AxesArrowhead))
                    limit -= 8.0 / ViewportScaleX;
                double spacing = AxesScaleSpacing.ValX.Value;

                if (AxesScaleSubSpacing.ValX.HasValue)
                {
                    double sub = AxesScaleSubSpacing.ValX.Value;
                    for (double xs = sub; xs < spacing && xs < limit; xs += sub)
                        DrawSymbol("ScalePitchSmall", xs, 0.0);
                }

                for (double x = spacing; x < limit; x += spacing)
                {
                    DrawSymbol("ScalePitch", x, 0.0);
                    if (AxesScaleSubSpacing.ValX.HasValue)
                    {
                        double sub = AxesScaleSubSpacing.ValX.Value;
                        for (double xs = x + sub; xs < x + spacing && xs < limit; xs += sub)
                            DrawSymbol("ScalePitchSmall", xs, 0.0);
                    }
                }

                for (double x = -spacing; x > xAxisStart; x -= spacing)
                {
                    DrawSymbol("ScalePitch", x, 0.0);
                    if (AxesScaleSubSpacing.ValX.HasValue)
                    {
                        double sub = AxesScaleSubSpacing.ValX.Value;
                        for (double xs = x - sub; xs > x - spacing && xs > xAxisStart; xs -= sub)
                            DrawSymbol("ScalePitchSmall", xs, 0.0);
                    }
                }

                if (AxesScaleSubSpacing.ValX.HasValue)
                {
                    double sub = AxesScaleSubSpacing.ValX.Value;
                    for (double xs = -sub; xs > -spacing && xs > xAxisStart; xs -= sub)
                        DrawSymbol("ScalePitchSmall", xs, 0.0);
                }
            }

            // Y marks follow the same four-pass pattern as X and stop at _regionMinY. The Y limit
            // is shortened for an arrowhead only when AxesArrowhead is Both or YAxis.
            if (AxesScaleSpacing.ValY.HasValue && YAxesSupply(AxesPitchLines))
            {
                double limit = _regionMaxY;
                if (AxesArrowhead == AxesSupplyMode.Both || AxesArrowhead == AxesSupplyMode.YAxis)
                    limit -= 8.0 / ViewportScaleY;
                double spacing = AxesScaleSpacing.ValY.Value;

                if (AxesScaleSubSpacing.ValY.HasValue)
                {
                    double sub = AxesScaleSubSpacing.ValY.Value;
                    for (double ys = sub; ys < spacing && ys < limit; ys += sub)
                        DrawSymbol("ScalePitchYSmall", 0.0, ys);
                }

                for (double y = spacing; y < limit; y += spacing)
                {
                    DrawSymbol("ScalePitchY", 0.0, y);
                    if (AxesScaleSubSpacing.ValY.HasValue)
                    {
                        double sub = AxesScaleSubSpacing.ValY.Value;
                        for (double ys = y + sub; ys < y + spacing && ys < limit; ys += sub)
                            DrawSymbol("ScalePitchYSmall", 0.0, ys);
                    }
                }

                if (AxesScaleSubSpacing.ValY.HasValue)
                {
                    double sub = AxesScaleSubSpacing.ValY.Value;
                    for (double ys = -sub; ys > -spacing && ys > _regionMinY; ys -= sub)
                        DrawSymbol("ScalePitchYSmall", 0.0, ys);
                }

                for (double y = -spacing; y > _regionMinY; y -= spacing)
                {
                    DrawSymbol("ScalePitchY", 0.0, y);
                    if (AxesScaleSubSpacing.ValY.HasValue)
                    {
                        double sub = AxesScaleSubSpacing.ValY.Value;
                        for (double ys = y - sub; ys > y - spacing && ys > _regionMinY; ys -= sub)
                            DrawSymbol("ScalePitchYSmall", 0.0, ys);
                    }
                }
            }

            // Both arrowheads use the same glyph pair chosen by FlipYAxis. The X one is turned -90
            // degrees to point along the X axis.
            if (XAxesSupply(AxesArrowhead))
                DrawSymbol(FlipYAxis ? "ArrowheadDown" : "ArrowheadUp", _regionMaxX, 0.0, -90.0);
            if (YAxesSupply(AxesArrowhead))
                DrawSymbol(FlipYAxis ? "ArrowheadDown" : "ArrowheadUp", 0.0, _regionMaxY, 0.0);

            // 8/3 canvas units, about 2.67, in model units. Names keep a fixed distance from the
            // axes whatever the zoom.
            double nameOffsetX = 8.0 / 3.0 / ViewportScaleX;
            double nameOffsetY = 8.0 / 3.0 / ViewportScaleY;
            if (!string.IsNullOrEmpty(AxisNameX))
            {
                if (FlipYAxis)
                    DrawText(AxisNameX, _regionMaxX - nameOffsetX, nameOffsetY, 0.0, AnchorPointId.RightTop);
                else
                    DrawText(AxisNameX, _regionMaxX - nameOffsetX, -nameOffsetY, 0.0, AnchorPointId.RightTop);
            }
            if (!string.IsNullOrEmpty(AxisNameY))
            {
                if (FlipYAxis)
                    DrawText(AxisNameY, -2.0 * nameOffsetX, _regionMaxY - 2.0 * nameOffsetY, 0.0, AnchorPointId.RightBase);
                else
                    DrawText(AxisNameY, -2.0 * nameOffsetX, _regionMaxY - nameOffsetY, 0.0, AnchorPointId.RightTop);
            }

            CurrentDrawingStrokeThickness = thickness;
        }

        /// <summary>
        /// Writes the coordinate value at each scale step, with one decimal in the current culture.
        /// Labels sit 8 canvas units off the axis, X labels turned 90 degrees with their right end
        /// at the point. For example, spacing 5 over -10..10 labels 0.0, 5.0 and -5.0.
        /// </summary>
        private void DrawXYAxesLabels()
        {
            double offsetX = 8.0 / ViewportScaleX;
            double offsetY = 8.0 / ViewportScaleY;
            // Negating the offset keeps X labels below the axis on screen in both Y directions.
            // With flip, higher model y is lower on the canvas.
            if (FlipYAxis)
                offsetY *= -1.0;

            if (XAxesSupply(AxesScaleLabels) && XAxesSupply(AxesSupply) && AxesScaleSpacing.ValX.HasValue)
            {
                double spacing = AxesScaleSpacing.ValX.Value;
                for (double x = 0.0; x < _regionMaxX; x += spacing)
                    DrawText(x.ToString("F1"), x, -offsetY, 90.0, AnchorPointId.RightCenter);
                // BothNoXNeg also suppresses the negative X labels, matching the shortened axis.
                if (AxesSupply != AxesSupplyMode.BothNoXNeg)
                {
                    for (double x = -spacing; x > _regionMinX; x -= spacing)
                        DrawText(x.ToString("F1"), x, -offsetY, 90.0, AnchorPointId.RightCenter);
                }
            }

            if (YAxesSupply(AxesScaleLabels) && YAxesSupply(AxesSupply) && AxesScaleSpacing.ValY.HasValue)
            {
                double spacing = AxesScaleSpacing.ValY.Value;
                for (double y = 0.0; y < _regionMaxY; y += spacing)
                    DrawText(y.ToString("F1"), -offsetX, y, 0.0, AnchorPointId.RightCenter);
                for (double y = -spacing; y > _regionMinY; y -= spacing)
                    DrawText(y.ToString("F1"), -offsetX, y, 0.0, AnchorPointId.RightCenter);
            }
        }

        /// <summary>
        /// Draws a bottom ruler along the region's minimum y and a left ruler along its minimum x,
        /// each limited by RulerRegion, with labels and a stroke of 1·DpiFactor restored at the
        /// end. This method acts only on the Bottom and Left flags.
        /// </summary>
        private void DrawRulers()
        {
            if (_drawingArea == null)
                return;

            double thickness = CurrentDrawingStrokeThickness;
            CurrentDrawingStrokeThickness = 1.0 * ResolutionAdapter.Instance.DpiFactor;

            bool imperial = RulerUnit == RulerUnitMode.Imperial;
            // Imperial labels convert the model value from meters to whole feet with a trailing
            // apostrophe. Metric labels show one decimal.
            Func<double, string> format = val => imperial
                ? string.Format("{0:F0}'", BrareRio.ExtensionMethods.Extensions.MeterToFeet(val))
                : val.ToString("F1");

            if (RulerSupply.HasFlag(RulerSupplyMode.Bottom))
            {
                double minX = Math.Max(_regionMinX, RulerRegion.MinX);
                double maxX = Math.Min(_regionMaxX, RulerRegion.MaxX);
                double y = _regionMinY;
                // Metric steps are 1 with small marks every 0.2. Imperial steps are three feet
                // with small marks every foot, both converted to model meters.
                double step = imperial ? BrareRio.ExtensionMethods.Extensions.FeetToMeter(3.0) : 1.0;
                double subStep = imperial ? BrareRio.ExtensionMethods.Extensions.FeetToMeter(1.0) : step * 0.2;

                for (double xs = subStep; xs < step && xs < maxX; xs += subStep)
                    DrawSymbol("ScalePitchSmall", xs, y);

                for (double x = 0.0; x < maxX; x += step)
                {
                    DrawSymbol("ScalePitch", x, y);
                    for (double xs = x + subStep; xs < x + step && xs < maxX; xs += subStep)
                        DrawSymbol("ScalePitchSmall", xs, y);
                }

                for (double x = -step; x > minX; x -= step)
                {
                    DrawSymbol("ScalePitch", x, y);
                    for (double xs = x - subStep; xs > x - step && xs > minX; xs -= subStep)
                        DrawSymbol("ScalePitchSmall", xs, y);
                }

                for (double xs = -subStep; xs > -step && xs > minX; xs -= subStep)
                    DrawSymbol("ScalePitchSmall", xs, y);

                // Labels sit 6 points below the ruler line in model units. With flip the whole
                // value, ruler position included, is negated.
                double labelY = y + 6.0 * TextPtUnitScaledY();
                if (FlipYAxis)
                    labelY *= -1.0;
                double labelShift = TextPtUnitScaledX();

                for (double x = 0.0; x < maxX; x += step)
                    DrawText(format(x), x - labelShift, labelY, 90.0, AnchorPointId.LeftCenter);
                // Negative bottom-ruler labels follow AxesSupply, so BothNoXNeg hides them here
                // too.
                if (AxesSupply != AxesSupplyMode.BothNoXNeg)
                {
                    for (double x = -step; x > minX; x -= step)
                        DrawText(format(x), x - labelShift, labelY, 90.0, AnchorPointId.LeftCenter);
                }
            }

            // The left ruler always steps 1 with small marks every 0.2. Only its label text
            // follows the unit mode, and labels sit 6 points to the right of the ruler.
            if (RulerSupply.HasFlag(RulerSupplyMode.Left))
            {
                double maxY = Math.Min(_regionMaxY, RulerRegion.MaxY);
                double minY = Math.Max(_regionMinY, RulerRegion.MinY);
                double x = _regionMinX;
                double step = 1.0;
                double subStep = 0.2 * step;

                for (double ys = subStep; ys < step && ys < maxY; ys += subStep)
                    DrawSymbol("ScalePitchYSmall", x, ys);

                for (double y = 0.0; y < maxY; y += step)
                {
                    DrawSymbol("ScalePitchY", x, y);
                    for (double ys = y + subStep; ys < y + step && ys < maxY; ys += subStep)
                        DrawSymbol("ScalePitchYSmall", x, ys);
                }

                for (double ys = -subStep; ys > -step && ys > minY; ys -= subStep)
                    DrawSymbol("ScalePitchYSmall", x, ys);

                for (double y = -step; y > minY; y -= step)
                {
                    DrawSymbol("ScalePitchY", x, y);
                    for (double ys = y - subStep; ys > y - step && ys > minY; ys -= subStep)
                        DrawSymbol("ScalePitchYSmall", x, ys);
                }

                double labelX = x + 6.0 * TextPtUnitScaledX();
                double labelShift = TextPtUnitScaledY();

                for (double y = 0.0; y < maxY; y += step)
                    DrawText(format(y), labelX, y + labelShift, 0.0, AnchorPointId.LeftCenter);
                for (double y = -step; y > minY; y -= step)
                    DrawText(format(y), labelX, y + labelShift, 0.0, AnchorPointId.LeftCenter);
            }

            CurrentDrawingStrokeThickness = thickness;
        }

        /// <summary>
        /// Draws ny + 1 horizontal and nx + 1 vertical model-space lines covering nx × ny cells.
        /// For example, start (0, 0), steps 1, nx 2, ny 3 gives four horizontal lines from x 0 to 2
        /// and three vertical lines from y 0 to 3.
        /// </summary>
        private void DrawGridLines(double startx, double starty, double stepx, double stepy, int nx, int ny)
        {
            if (_drawingArea == null)
                return;

            double endx = startx + nx * stepx;
            for (int i = 0; i <= ny; i++)
            {
                double y = starty + stepy * i;
                DrawLine(startx, y, endx, y);
            }

            double endy = starty + ny * stepy;
            for (int i = 0; i <= nx; i++)
            {
                double x = startx + stepx * i;
                DrawLine(x, starty, x, endy);
            }
        }
        #endregion

        #region Glyph Symbols

        /// <summary>
        /// Looks in the system fonts folder for .ttf files whose names start with fontname and
        /// returns a file URI for the one created most recently, or null when none match. On equal
        /// creation times the first file found wins.
        /// </summary>
        public static Uri CreateGlyphSymbolFontUri(string fontname)
        {
            string fontFolder = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            string[] files = System.IO.Directory.GetFiles(fontFolder, fontname + "*.ttf");
            if (files.Length == 0)
                return null;

            // Directory.GetFiles returns full paths, and Path.Combine returns a rooted second
            // argument unchanged, so the combine leaves the path as it is.
            string newestFile = System.IO.Path.Combine(fontFolder, files.First());
            DateTime newestTime = System.IO.File.GetCreationTime(newestFile);
            if (files.Length > 1)
            {
                foreach (var file in files.Skip(1))
                {
                    string candidate = System.IO.Path.Combine(fontFolder, file);
                    DateTime candidateTime = System.IO.File.GetCreationTime(candidate);
                    if (candidateTime.CompareTo(newestTime) > 0)
                    {
                        newestFile = candidate;
                        newestTime = candidateTime;
                    }
                }
            }
            return new Uri(newestFile);
        }

        /// <summary>
        /// Forwards to the shared GlyphSymbol registry. Note that baseAngle is passed before the
        /// centre ratios in that call's order.
        /// </summary>
        public bool RegisterGlyphSymbol(Uri fonturi, string name, string glyphcode, double size, AnchorPointId defaultAnchor = AnchorPointId.LeftBottom,
                                        double centerDivisionRatioX = 0.5, double centerDivisionRatioY = 0.5, double baseAngle = 0.0)
        {
            return GlyphSymbol.Instance.Register(name, fonturi, glyphcode, size, defaultAnchor, baseAngle, centerDivisionRatioX, centerDivisionRatioY);
        }

        public bool IsGlyphSymbolRegistered(string name)
        {
            return GlyphSymbol.Instance.IsRegistered(name);
        }

        /// <summary>
        /// Returns the outline a symbol would have when drawn at this model point, in canvas
        /// coordinates, using the same angle convention as DrawSymbol.
        /// </summary>
        public Polygon2D GetSymbolFrame(string symbolname, double x, double y, double angle = 0.0, AnchorPointId anchor = AnchorPointId.Default,
                                        GlyphSymbolMirror mirror = GlyphSymbolMirror.No)
        {
            var scp = ScaledPoint(x, y);
            angle = FlipYAxis ? angle : -angle;
            return GlyphSymbol.Instance.GetFrame(symbolname, scp.X, scp.Y, anchor, angle, mirror);
        }

        #endregion

        #region Z-Stepping, Hustling

        /// <summary>
        /// Raised by Redraw between the back and front scenes. Handlers draw through the usual Draw
        /// methods and are layered between the two scenes.
        /// </summary>
        public event EventHandler<RedrawEventArgs> OnRedrawEvent;
        protected virtual void RaiseOnRedrawEvent(RedrawEventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler<RedrawEventArgs> handler = OnRedrawEvent;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Carries the canvas-per-model-unit scales that were current when the redraw began.
        /// </summary>
        public class RedrawEventArgs : EventArgs
        {
            public RedrawEventArgs(double viewportScaleX, double viewportScaleY)
            {
                ViewportScaleX = viewportScaleX;
                ViewportScaleY = viewportScaleY;
            }

            public double ViewportScaleX { get; private set; }
            public double ViewportScaleY { get; private set; }
        }
        #endregion


        #region Enums and Helper Class Impls

        /// <summary>
        /// The order matters: XAxesSupply and YAxesSupply treat every value from Both on,
        /// BothNoXNeg included, as covering both axes.
        /// </summary>
        public enum AxesSupplyMode
        {
            None,
            XAxis,
            YAxis,
            Both,
            BothNoXNeg
        }

        /// <summary>
        /// True for the axis's own value and for Both and BothNoXNeg.
        /// </summary>
        private static bool XAxesSupply(AxesSupplyMode mode) { return mode == AxesSupplyMode.XAxis || mode >= AxesSupplyMode.Both; }
        private static bool YAxesSupply(AxesSupplyMode mode) { return mode == AxesSupplyMode.YAxis || mode >= AxesSupplyMode.Both; }

        /// <summary>
        /// Bit flags, so sides combine. The named pairs are ready-made combinations.
        /// </summary>
        [Flags]
        public enum RulerSupplyMode : ushort
        {
            None     = 0x0000,
            Top      = 0x0001,
            Bottom   = 0x0002,
            Left     = 0x0004,
            TopLeft  = Top | Left,
            BottomLeft  = Bottom | Left,
            Right    = 0x0008,
            TopRight = Top | Right,
            BottomRight = Bottom | Right,
            AllSites = Top | Bottom | Left | Right
        }

        public enum RulerUnitMode : ushort
        {
            Metric = 0,
            Imperial = 1
        }

        /// <summary>
        /// Disabled attaches no wheel handler. Scale zooms about the centre, and ScaleFocusMouse
        /// zooms about the pointer.
        /// </summary>
        public enum MouseWheelZoomMode
        {
            Disabled,
            Scale,
            ScaleFocusMouse
        }

        public enum PanningMode
        {
            Disabled,
            SoftPan,
            SmartPan,
            HardPan
        }

        /// <summary>
        /// The order must match the preset array in GetStrokeDashArrayPreset, which is indexed by
        /// this enum's value.
        /// </summary>
        public enum StrokeDashArrayPreset
        {
            DashDot,
            LongDashed,
            ShortDashed,
            Dotted,
            WitdSpacesMedium   // medium dashes, wide spaces (the line reinforcement editor, 007)
        }

        /// <summary>
        /// Circle and Square use a fixed size, Pill and Rectangle grow with the text, and Tagged
        /// fills behind the text.
        /// </summary>
        public enum TextDecorationStyle
        {
            Circle,
            Pill,
            Square,
            Rectangle,
            Tagged
        }

        /// <summary>
        /// A mutable pair of ranges used for Region and RulerRegion. The public fields can be
        /// changed in place, and coercion does so.
        /// </summary>
        public class MinMaxValues
        {
            public double MinX, MaxX, MinY, MaxY;

            /// <summary>
            /// Defaults to -10..10 on both axes. Parse starts from these values too.
            /// </summary>
            public MinMaxValues()
            {
                MinX = MinY = -10;
                MaxX = MaxY = 10;
            }

            /// <summary>
            /// The arguments come in min x, min y, max x, max y order, which differs from the
            /// four-token order in Parse.
            /// </summary>
            public MinMaxValues(double minx, double miny, double maxx, double maxy)
            {
                MinX = minx;
                MaxX = maxx;
                MinY = miny;
                MaxY = maxy;
            }

            /// <summary>
            /// Copies into a new instance; null gives null.
            /// </summary>
            public static MinMaxValues Copy(MinMaxValues minMaxVal)
            {
                if (minMaxVal == null)
                    return null;
                return new MinMaxValues(minMaxVal.MinX, minMaxVal.MinY, minMaxVal.MaxX, minMaxVal.MaxY);
            }

            /// <summary>
            /// Token count decides the meaning. One value v gives 0..v on both axes. Two give min
            /// and max for both. Three give a shared min, then max x and max y. Four or more give
            /// min x, max x, min y, max y. For example, "0,100,-5,5" gives X 0..100 and Y -5..5.
            /// Null, empty or unparsable tokens keep the default values.
            /// </summary>
            public static MinMaxValues Parse(string line)
            {
                MinMaxValues result = new MinMaxValues();
                if (string.IsNullOrEmpty(line))
                    return result;

                // A new NumberFormatInfo has invariant defaults, so '.' is the decimal separator.
                // Commas are reserved for separating tokens.
                var nhf = new System.Globalization.NumberFormatInfo {CurrencyDecimalSeparator = "."};
                try
                {
                    double val = 0.0;
                    var tokens = line.Split(',');
                    int n = tokens.Length;
                    if (n == 1)
                    {
                        if (double.TryParse(tokens[0], System.Globalization.NumberStyles.Float, nhf, out val))
                        {
                            result.MinX = result.MinY = 0.0;
                            result.MaxX = result.MaxY = val;
                        }
                    }
                    else if (n == 2)
                    {
                        if (double.TryParse(tokens[0], System.Globalization.NumberStyles.Float, nhf, out val))
                            result.MinX = result.MinY = val;
                        if (double.TryParse(tokens[1], System.Globalization.NumberStyles.Float, nhf, out val))
                            result.MaxX = result.MaxY = val;
                    }
                    else if (n == 3)
                    {
                        if (double.TryParse(tokens[0], System.Globalization.NumberStyles.Float, nhf, out val))
                            result.MinX = result.MinY = val;
                        if (double.TryParse(tokens[1], System.Globalization.NumberStyles.Float, nhf, out val))
                            result.MaxX = val;
                        if (double.TryParse(tokens[2], System.Globalization.NumberStyles.Float, nhf, out val))
                            result.MaxY = val;
                    }
                    else if (n > 3)
                    {
                        if (double.TryParse(tokens[0], System.Globalization.NumberStyles.Float, nhf, out val))
                            result.MinX = val;
                        if (double.TryParse(tokens[1], System.Globalization.NumberStyles.Float, nhf, out val))
                            result.MaxX = val;
                        if (double.TryParse(tokens[2], System.Globalization.NumberStyles.Float, nhf, out val))
                            result.MinY = val;
                        if (double.TryParse(tokens[3], System.Globalization.NumberStyles.Float, nhf, out val))
                            result.MaxY = val;
                    }
                }
                catch (Exception)
                {
                }
                return result;
            }
        }

        /// <summary>
        /// Per-axis optional values. Null means no spacing on that axis, and the axis drawing then
        /// skips marks or labels.
        /// </summary>
        public class AxesValue
        {
            public double? ValX, ValY;

            public AxesValue()
            {
                ValX = ValY = null;
            }

            public AxesValue(double x, double y)
            {
                ValX = x;
                ValY = y;
            }

            /// <summary>
            /// The first token sets both axes and the second overrides Y, using the invariant
            /// culture. A token that fails to parse throws, and the catch keeps what was set before
            /// it. For example, "5" gives 5 and 5, and "5,x" gives 5 and 5.
            /// </summary>
            public static AxesValue Parse(string line)
            {
                AxesValue result = new AxesValue();
                if (string.IsNullOrEmpty(line))
                    return result;

                try
                {
                    double val = 0.0;
                    var tokens = line.Split(',');
                    int i = 0, n = tokens.Length;
                    if (i < n)
                    {
                        val = double.Parse(tokens[i++], System.Globalization.CultureInfo.InvariantCulture);
                        result.ValX = result.ValY = val;
                    }
                    if (i < n)
                    {
                        val = double.Parse(tokens[i++], System.Globalization.CultureInfo.InvariantCulture);
                        result.ValY = val;
                    }
                }
                catch (Exception)
                {
                }
                return result;
            }
        }


        /// <summary>
        /// Anything that draws itself onto a SketchArea through its public Draw methods.
        /// </summary>
        public interface ISketchAreaDrawable
        {
            void Draw(SketchArea sketch);
        }

        /// <summary>
        /// Lets markup give AxesScaleSpacing and AxesScaleSubSpacing as comma lists. A value that
        /// is not a string parses as null, giving empty spacing.
        /// </summary>
        public class StringToAxesValueConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string))
                    return true;

                return base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                string line = value as string;
                return AxesValue.Parse(line);
            }
        }

        /// <summary>
        /// A model-space segment with a symbol name for each end and two optional extras: reference
        /// ticks and overhang.
        /// </summary>
        public class DimensionLine
        {
            private Point2D _startPnt;
            private Point2D _endPnt;
            private string _startSymbol;
            private string _endSymbol;
            private bool _referenceLines;
            private bool _overhangingLines;

            public Point2D StartPoint => _startPnt;
            public Point2D EndPoint => _endPnt;
            public string StartSymbol => _startSymbol;
            public string EndSymbol => _endSymbol;
            public bool ReferenceLines => _referenceLines;
            public bool OverhangingLines => _overhangingLines;

            /// <summary>
            /// These set a flag on this instance and return it, for chaining after the constructor.
            /// </summary>
            public DimensionLine WithReferenceLines()
            {
                _referenceLines = true;
                return this;
            }

            public DimensionLine WithOverhangingLines()
            {
                _overhangingLines = true;
                return this;
            }

            public DimensionLine(Point2D startPoint, Point2D endPoint, string startSymbol, string endSymbol)
            {
                _startPnt = startPoint;
                _endPnt = endPoint;
                _startSymbol = startSymbol;
                _endSymbol = endSymbol;
            }

            /// <summary>
            /// Sets the points through Set on the point fields instead of assigning whole points.
            /// </summary>
            public DimensionLine(double xA, double yA, double xB, double yB, string startSymbol, string endSymbol)
            {
                _startPnt.Set(xA, yA);
                _endPnt.Set(xB, yB);
                _startSymbol = startSymbol;
                _endSymbol = endSymbol;
            }

            /// <summary>
            /// Changes the length along the current direction while a chosen fraction point stays
            /// fixed. A ratio of 0 or less keeps the start, above 1 keeps the end. For example,
            /// (0,0)-(10,0) resized to 4 with ratio 0.5 moves the start to 3 and the end to 7,
            /// keeping the midpoint at 5. Lengths below 1e-7 are ignored.
            /// </summary>
            public void Resize(double new_length, double fixpoint_division_ratio = 0.0)
            {
                if (new_length < 0.0000001)
                    return;

                var current = new Vector2D(_startPnt, _endPnt);
                var resized = current.Scaled(new_length);
                if (fixpoint_division_ratio < 0.0000001)
                {
                    _endPnt.Set(_startPnt.X + resized.X, _startPnt.Y + resized.Y);
                    return;
                }
                if (Math.Abs(fixpoint_division_ratio) > 1.0000001)
                {
                    _startPnt.Set(_endPnt.X - resized.X, _endPnt.Y - resized.Y);
                    return;
                }
                _startPnt.Set(_startPnt.X + fixpoint_division_ratio * (current.X - resized.X),
                              _startPnt.Y + fixpoint_division_ratio * (current.Y - resized.Y));
                _endPnt.Set(_startPnt.X + resized.X, _startPnt.Y + resized.Y);
            }

            /// <summary>
            /// Shifts both ends by the vector. Vectors shorter than 1e-7 are ignored.
            /// </summary>
            public void Move(Vector2D movevector)
            {
                if (movevector.Length < 0.0000001)
                    return;
                _startPnt.Set(_startPnt.X + movevector.X, _startPnt.Y + movevector.Y);
                _endPnt.Set(_endPnt.X + movevector.X, _endPnt.Y + movevector.Y);
            }
        }

        /// <summary>
        /// A dimension line with child lines in rows. DrawDimensionLineBlock projects the children
        /// onto this line and offsets them by row.
        /// </summary>
        public sealed class DimensionLineBlock : DimensionLine
        {
            private List<(int row, DimensionLine dimline)> _childs;
            private readonly Line2D _baseline;

            public IEnumerable<(int row, DimensionLine dimline)> Childs => _childs;

            public double RowDistance { get; set; } = 1.75;

            public DimensionLineBlock(Point2D startPoint, Point2D endPoint, string startSymbol, string endSymbol)
                : base(startPoint, endPoint, startSymbol, endSymbol)
            {
                _baseline = new Line2D(startPoint, endPoint);
            }

            /// <summary>
            /// Children inherit the block's end symbols. The list is created on the first child, so
            /// Childs is null until then.
            /// </summary>
            public void AddChild(int row, Point2D startPoint, Point2D endPoint)
            {
                (_childs ?? (_childs = new List<(int row, DimensionLine dimline)>())).Add((row, new DimensionLine(startPoint, endPoint, StartSymbol, EndSymbol)));
            }
        }
        #endregion


        #region Draw Scene Elements

        /// <summary>
        /// The base of every scene element. The fluent setters record style overrides that
        /// DrawScene applies before calling Draw. The protected constructor means scenes hold only
        /// derived types.
        /// </summary>
        public class SceneElement : ISketchAreaDrawable
        {
            protected SceneElement()
            {
            }

            public Brush ElemStroke { get; private set; }
            public double? ElemStrokeThickness { get; private set; }
            public DoubleCollection ElemStrokeDashArray { get; private set; }
            public Geometry ClippingPath { get; private set; }

            public SceneElement Stroke(Brush stroke)
            {
                ElemStroke = stroke;
                return this;
            }

            public SceneElement StrokeThickness(double strokethickness)
            {
                ElemStrokeThickness = strokethickness;
                return this;
            }

            public SceneElement StrokeDashArray(DoubleCollection dashArray)
            {
                ElemStrokeDashArray = dashArray;
                return this;
            }


            /// <summary>
            /// Stores a closed polygon through the points in model coordinates. DrawScene scales it
            /// into the canvas clip. Fewer than three points throws.
            /// </summary>
            public SceneElement Clip(IEnumerable<Point> pnts)
            {
                if (pnts.Count() < 3)
                    throw new ArgumentException("Clip Polygon needs at least three points!");

                PathFigure pf = new PathFigure {StartPoint = pnts.First()};
                int i = 0;
                foreach (var p in pnts)
                {
                    if (++i != 1)
                        pf.Segments.Add(new LineSegment { Point = p });
                }
                pf.IsClosed = true;

                ClippingPath = new PathGeometry { Figures = new PathFigureCollection() };
                ((PathGeometry)ClippingPath).Figures.Add(pf);

                return this;
            }


            /// <summary>
            /// Draws nothing here; derived elements override it.
            /// </summary>
            public virtual void Draw(SketchArea sketch)
            {
            }

            /// <summary>
            /// Copies stroke, thickness and a clone of the clip path into other, so the copy can
            /// change them without affecting this element.
            /// </summary>
            protected void DeepCopy(SceneElement other)
            {
                other.ElemStroke = ElemStroke;
                other.ClippingPath = ClippingPath?.CloneCurrentValue();
                if (ElemStrokeThickness != null)
                    other.ElemStrokeThickness = ElemStrokeThickness.Value;
            }
        }

        /// <summary>
        /// Changes the pen instead of drawing. Within a scene its stroke and thickness persist for
        /// the following elements, but DrawScene replaces its dash array at the next element.
        /// </summary>
        public class SceneStyle : SceneElement
        {
            /// <summary>
            /// Captures the sketch's current stroke, thickness and dash array. The fluent calls
            /// return SceneElement, hence the cast back.
            /// </summary>
            public static SceneStyle CreateFromCurrent(SketchArea sketch)
            {
                var se = new SceneStyle()
                    .Stroke(sketch.CurrentDrawingStroke)
                    .StrokeThickness(sketch.CurrentDrawingStrokeThickness)
                    .StrokeDashArray(sketch.CurrentDrawingStrokeDashArray);
                return se as SceneStyle;
            }

            public override void Draw(SketchArea sketch)
            {
                if (ElemStroke != null)
                    sketch.CurrentDrawingStroke = ElemStroke;
                if (ElemStrokeThickness != null)
                    sketch.CurrentDrawingStrokeThickness = ElemStrokeThickness.Value;
                if (ElemStrokeDashArray != null)
                    sketch.CurrentDrawingStrokeDashArray = ElemStrokeDashArray;
            }
        }


        /// <summary>
        /// A model-space segment drawn with DrawLine.
        /// </summary>
        public class SceneLine : SceneElement
        {
            public double X1 { get; private set; }
            public double Y1 { get; private set; }
            public double X2 { get; private set; }
            public double Y2 { get; private set; }

            public SceneLine(double x1, double y1, double x2, double y2)
            {
                X1 = x1;
                Y1 = y1;
                X2 = x2;
                Y2 = y2;
            }

            public override void Draw(SketchArea sketch)
            {
                sketch.DrawLine(X1, Y1, X2, Y2);
            }

            /// <summary>
            /// Returns an independent copy with the same points and the style copied by DeepCopy.
            /// </summary>
            public SceneLine Clone()
            {
                var line = new SceneLine(X1, Y1, X2, Y2);
                DeepCopy(line);
                return line;
            }
        }

        /// <summary>
        /// An open model-space path. The constructors require at least two points.
        /// </summary>
        public class ScenePolyline : SceneElement
        {
            public List<Point> Pnts { get; private set; }

            public ScenePolyline(double x1, double y1, double x2, double y2)
            {
                Pnts = new List<Point>(2)
                {
                    new Point(x1, y1),
                    new Point(x2, y2)
                };
            }

            public ScenePolyline(IEnumerable<Point> pnts)
            {
                if (pnts.Count() < 2)
                    throw new ArgumentException("ScenePolyline needs at least two points!");
                Pnts = new List<Point>(pnts);
            }

            /// <summary>
            /// Copies only the first count points and throws when count is below 2 or exceeds the
            /// number of points given.
            /// </summary>
            public ScenePolyline(IEnumerable<Point> pnts, int count)
            {
                if (pnts.Count() < count || count < 2)
                    throw new ArgumentException("ScenePolyline needs at least two points!");
                Pnts = new List<Point>(count);
                int i = 1;
                foreach (var p in pnts)
                {
                    Pnts.Add(p);
                    if (++i > count)
                        break;
                }
            }

            public ScenePolyline Add(double x, double y)
            {
                Pnts.Add(new Point(x, y));
                return this;
            }

            public override void Draw(SketchArea sketch)
            {
                sketch.DrawPolyline(Pnts);
            }
        }


        /// <summary>
        /// A closed model-space shape. Three points are needed to draw.
        /// </summary>
        public class ScenePolygon : SceneElement
        {
            public List<Point> Pnts { get; private set; }
            public Brush ElemFill { get; private set; }

            public ScenePolygon(double x1, double y1, double x2, double y2, double x3, double y3)
            {
                Pnts = new List<Point>(2)
                {
                    new Point(x1, y1),
                    new Point(x2, y2),
                    new Point(x3, y3)
                };
            }

            public ScenePolygon(IEnumerable<Point> pnts)
            {
                if (pnts.Count() < 3)
                    throw new ArgumentException("ScenePolygon needs at least three points!");
                Pnts = new List<Point>(pnts);
            }

            /// <summary>
            /// Takes at most count points without checking that enough were given. With fewer than
            /// three stored, DrawPolygon draws nothing.
            /// </summary>
            public ScenePolygon(IEnumerable<Point> pnts, int count)
            {
                if (count < 3)
                    throw new ArgumentException("ScenePolygon needs at least three points!");
                Pnts = new List<Point>(count);
                int i = 1;
                foreach (var p in pnts)
                {
                    Pnts.Add(p);
                    if (++i > count)
                        break;
                }
            }

            public ScenePolygon Add(double x, double y)
            {
                Pnts.Add(new Point(x, y));
                return this;
            }

            public ScenePolygon Fill(Brush brush)
            {
                ElemFill = brush;
                return this;
            }


            /// <summary>
            /// Draws the points as an open polyline, then as a filled polygon. The fill is
            /// ElemFill, else the element's stroke, else the current fill, and it is restored
            /// afterwards.
            /// </summary>
            public override void Draw(SketchArea sketch)
            {
                sketch.DrawPolyline(Pnts);
                var fill = sketch.CurrentDrawingFill;
                if (ElemFill != null)
                    sketch.CurrentDrawingFill = ElemFill;
                else if (ElemStroke != null)
                    sketch.CurrentDrawingFill = ElemStroke;
                sketch.DrawPolygon(Pnts);
                sketch.CurrentDrawingFill = fill;
            }
        }


        /// <summary>
        /// An ellipse given by centre and full width and height in model units. The radius
        /// constructor doubles the radius. The fill works as in ScenePolygon.
        /// </summary>
        public class SceneEllipse : SceneElement
        {
            public double CenterX { get; private set; }
            public double CenterY { get; private set; }
            public double Width { get; private set; } = 1.0;
            public double Height { get; private set; } = 1.0;
            public Brush ElemFill { get; private set; }

            public SceneEllipse(double centerX, double centerY, double radius)
            {
                CenterX = centerX;
                CenterY = centerY;
                Width = 2 * radius;
                Height = 2 * radius;
            }

            public SceneEllipse(double centerX, double centerY, double width, double height)
            {
                CenterX = centerX;
                CenterY = centerY;
                Width = width;
                Height = height;
            }

            public SceneEllipse Fill(Brush brush)
            {
                ElemFill = brush;
                return this;
            }

            public override void Draw(SketchArea sketch)
            {
                var fill = sketch.CurrentDrawingFill;
                if (ElemFill != null)
                    sketch.CurrentDrawingFill = ElemFill;
                else if (ElemStroke != null)
                    sketch.CurrentDrawingFill = ElemStroke;
                sketch.DrawEllipse(CenterX, CenterY, Width, Height);
                sketch.CurrentDrawingFill = fill;


            }
        }


        /// <summary>
        /// An axis-aligned rectangle from its bottom-left corner, drawn as a four-point polygon
        /// with the same fill rules as ScenePolygon.
        /// </summary>
        public class SceneRectangle : SceneElement
        {
            public double BottomLeftX { get; private set; }
            public double BottomLeftY { get; private set; }
            public double Width { get; private set; } = 1.0;
            public double Height { get; private set; } = 1.0;

            public SceneRectangle(double bottomLeftX, double bottomLeftY, double width, double height)
            {
                BottomLeftX = bottomLeftX;
                BottomLeftY = bottomLeftY;
                Width = width;
                Height = height;
            }

            public Brush ElemFill { get; private set; }

            public SceneRectangle Fill(Brush brush)
            {
                ElemFill = brush;
                return this;
            }

            public override void Draw(SketchArea sketch)
            {
                var pnts = new[]
                {
                    new Point(BottomLeftX, BottomLeftY),
                    new Point(BottomLeftX + Width, BottomLeftY),
                    new Point(BottomLeftX + Width, BottomLeftY + Height),
                    new Point(BottomLeftX, BottomLeftY + Height)
                };

                var fill = sketch.CurrentDrawingFill;
                if (ElemFill != null)
                    sketch.CurrentDrawingFill = ElemFill;
                else if (ElemStroke != null)
                    sketch.CurrentDrawingFill = ElemStroke;
                sketch.DrawPolygon(pnts);
                sketch.CurrentDrawingFill = fill;
            }
        }

        /// <summary>
        /// A rectangle with rounded corners. The path is built once in model space and drawn
        /// through DrawGeometry, which clones it on every draw and so leaves the cached path as it
        /// is.
        /// </summary>
        public class SceneFrame : SceneElement
        {
            PathGeometry _pathGeometry;
            public double BottomLeftX { get; private set; }
            public double BottomLeftY { get; private set; }
            public double Width { get; private set; } = 1.0;
            public double Height { get; private set; } = 1.0;
            public double CornerRadius { get; private set; }

            public SceneFrame(double bottomLeftX, double bottomLeftY, double width, double height, double cornerRadius)
            {
                BottomLeftX = bottomLeftX;
                BottomLeftY = bottomLeftY;
                Width = width;
                Height = height;
                CornerRadius = cornerRadius;

                // Eight points where the straight edges meet the corner arcs, going along the
                // bottom, up the right, across the top and down the left.
                var pnts = new[]
                {
                    new Point(BottomLeftX + CornerRadius,  BottomLeftY),
                    new Point(BottomLeftX + Width - CornerRadius, BottomLeftY),
                    new Point(BottomLeftX + Width, BottomLeftY + CornerRadius),
                    new Point(BottomLeftX + Width, BottomLeftY + Height - CornerRadius),
                    new Point(BottomLeftX + Width - CornerRadius, BottomLeftY + Height),
                    new Point(BottomLeftX + CornerRadius, BottomLeftY + Height),
                    new Point(BottomLeftX, BottomLeftY + Height - CornerRadius),
                    new Point(BottomLeftX, BottomLeftY + CornerRadius)
                };


                const bool IsLargeArc = false;
                Size arcSize = new Size(CornerRadius, CornerRadius);
                SweepDirection SweepDirection = SweepDirection.Clockwise;
                // The bool passed as Animated is the segments' isStroked argument, so every edge
                // and arc is stroked.
                bool Animated = true;
                
                var pf = new PathFigure();
                pf.StartPoint = pnts[0];
                pf.Segments.Add(new LineSegment(pnts[1], Animated));
                pf.Segments.Add(new ArcSegment(pnts[2], arcSize, 0, IsLargeArc, SweepDirection, Animated));
                pf.Segments.Add(new LineSegment(pnts[3], Animated));
                pf.Segments.Add(new ArcSegment(pnts[4], arcSize, 0, IsLargeArc, SweepDirection, Animated));
                pf.Segments.Add(new LineSegment(pnts[5], Animated));
                pf.Segments.Add(new ArcSegment(pnts[6], arcSize, 0, IsLargeArc, SweepDirection, Animated));
                pf.Segments.Add(new LineSegment(pnts[7], Animated));
                pf.Segments.Add(new ArcSegment(pnts[0], arcSize, 0, IsLargeArc, SweepDirection, Animated));
                pf.IsClosed = true;

                _pathGeometry = new PathGeometry();
                _pathGeometry.Figures.Add(pf);
            }

            public Brush ElemFill { get; private set; }

            public SceneFrame Fill(Brush brush)
            {
                ElemFill = brush;
                return this;
            }

            public override void Draw(SketchArea sketch)
            {
                var fill = sketch.CurrentDrawingFill;
                if (ElemFill != null)
                    sketch.CurrentDrawingFill = ElemFill;
                else if (ElemStroke != null)
                    sketch.CurrentDrawingFill = ElemStroke;

                // Rounded corners are used only when the radius is positive and below half of both
                // width and height. For example, a 10×4 frame with radius 1 is rounded, while
                // radius 2 draws a plain rectangle.
                if (CornerRadius > 0.0 && CornerRadius < 0.5 * Width && CornerRadius < 0.5 * Height)
                {
                    sketch.DrawGeometry(_pathGeometry);
                }
                else
                {
                    var pnts = new[]
                    {
                        new Point(BottomLeftX, BottomLeftY),
                        new Point(BottomLeftX + Width, BottomLeftY),
                        new Point(BottomLeftX + Width, BottomLeftY + Height),
                        new Point(BottomLeftX, BottomLeftY + Height)
                    };
                    sketch.DrawPolygon(pnts);
                }

                sketch.CurrentDrawingFill = fill;
            }
        }



        /// <summary>
        /// Text at a model point, drawn through DrawText with a new TextBlock on every draw. Text
        /// can still change after construction.
        /// </summary>
        public class SceneText : SceneElement
        {
            public string Text { get; set; }
            public double X { get; private set; }
            public double Y { get; private set; }
            public double Angle { get; private set; }
            public AnchorPointId AnchorPointId { get; private set; }

            public SceneText Set(AnchorPointId anchorPointId)
            {
                this.AnchorPointId = anchorPointId;
                return this;
            }


            public SceneText(string text, double x, double y, double angle = 0.0)
            {
                Text = text;
                X = x;
                Y = y;
                Angle = angle;
            }

            public override void Draw(SketchArea sketch)
            {
                sketch.DrawText(Text, X, Y, Angle, AnchorPointId);
            }
        }


        /// <summary>
        /// Draws a caller's TextBlock. The same block is repositioned on each draw and re-added
        /// only after the canvas has been cleared.
        /// </summary>
        public class SceneTextBlock : SceneElement
        {
            public TextBlock TextBlock { get; set; }

            public double X { get; private set; }
            public double Y { get; private set; }
            public double Angle { get; private set; }
            public AnchorPointId AnchorPointId { get; private set; }

            public SceneTextBlock Set(AnchorPointId anchorPointId)
            {
                this.AnchorPointId = anchorPointId;
                return this;
            }


            public SceneTextBlock(TextBlock textblock, double x, double y, double angle = 0.0)
            {
                TextBlock = textblock;
                X = x;
                Y = y;
                Angle = angle;
            }

            public override void Draw(SketchArea sketch)
            {
                sketch.DrawText(TextBlock, X, Y, Angle, AnchorPointId);
            }
        }


        /// <summary>
        /// A glyph symbol at a model point. The angle uses model-space degrees, and the anchor and
        /// mirror are passed to DrawSymbol.
        /// </summary>
        public class SceneSymbol : SceneElement
        {
            public string Symbolname { get; set; }
            public double X { get; private set; }
            public double Y { get; private set; }
            public double Angle { get; private set; }
            public GlyphSymbolMirror Mirror { get; private set; }
            public AnchorPointId AnchorPointId { get; private set; }

            public SceneSymbol Set(AnchorPointId anchorPointId)
            {
                this.AnchorPointId = anchorPointId;
                return this;
            }


            public SceneSymbol(string symbolname, double x, double y, double angle = 0.0, 
                               GlyphSymbolMirror mirror = GlyphSymbolMirror.No)
            {
                Symbolname = symbolname;
                X = x;
                Y = y;
                Angle = angle;
                Mirror = mirror;
            }

            public override void Draw(SketchArea sketch)
            {
                sketch.DrawSymbol(Symbolname, X, Y, Angle, AnchorPointId, Mirror);
            }
        }

        /// <summary>
        /// Unlike the shape elements, a null ElemFill draws the geometry unfilled rather than
        /// falling back to the stroke or the current fill.
        /// </summary>
        public class SceneGeometry : SceneElement
        {
            public Geometry Geometry { get; private set; }
            public Brush ElemFill { get; private set; }

            public SceneGeometry(Geometry geometry)
            {
                Geometry = geometry;
            }

            public SceneGeometry Fill(Brush brush)
            {
                ElemFill = brush;
                return this;
            }

            public override void Draw(SketchArea sketch)
            {
                var fill = sketch.CurrentDrawingFill;
                sketch.CurrentDrawingFill = ElemFill;
                sketch.DrawGeometry(Geometry);
                sketch.CurrentDrawingFill = fill;
            }
        }

        /// <summary>
        /// The constructor takes start, step and count for X, then the same for Y, which differs
        /// from DrawGridLines' parameter order.
        /// </summary>
        public class SceneGrid : SceneElement
        {
            public double StartX { get; private set; }
            public double StartY { get; private set; }
            public double StepX { get; private set; }
            public double StepY { get; private set; }
            public int CellCountX { get; private set; }
            public int CellCountY { get; private set; }

            public SceneGrid(double startx, double stepx, int nx, double starty, double stepy, int ny)
            {
                StartX = startx;
                StartY = starty;
                StepX = stepx;
                StepY = stepy;
                CellCountX = nx;
                CellCountY = ny;
            }

            public override void Draw(SketchArea sketch)
            {
                sketch.DrawGridLines(StartX, StartY, StepX, StepY, CellCountX, CellCountY);
            }
        }


        /// <summary>
        /// A dimension line with an optional label placed relative to the line in canvas-unit
        /// offsets. Labels follow the line's angle.
        /// </summary>
        public class SceneDimensionLine : SceneElement
        {
            public enum LabelLocation
            {
                TopCenter = 0,
                TopRightOutside, TopLeftOutside,
                TopRightInside, TopLeftInside,
                BottomCenter, BottomRightOutside,
                BottomLeftOutside, BottomRightInside,
                BottomLeftInside, OnlineCenter,
                // The cross-section sketch's (007) names: the label between the arrows, beside
                // the outer arrows, on a line inside the section.
                SmartInside = TopCenter, SmartOutside = TopRightOutside, SmartInner = TopCenter
            }

            /// <summary>
            /// _v runs from start to end in model units. _textBlock exists only after SetLabelText,
            /// and only then is a label drawn.
            /// </summary>
            public DimensionLine DimensionLineDefinition { get; private set; }
            protected Vector2D _v;
            protected bool _hasLength;
            public LabelLocation _labelLocation;
            protected TextBlock _textBlock;

            public SceneDimensionLine(double x1, double y1, double x2, double y2,
                                      string startsymbol, string endsymbol) :
                this(new DimensionLine(new Point2D(x1, y1), new Point2D(x2, y2), startsymbol, endsymbol))
            {
            }
            public SceneDimensionLine(double x1, double y1, double x2, double y2,
                                      string labelText, LabelLocation labelLocation, string startsymbol, string endsymbol) :
                this(new DimensionLine(new Point2D(x1, y1), new Point2D(x2, y2), startsymbol, endsymbol), labelText, labelLocation)
            {
            }
            public SceneDimensionLine(DimensionLine dimline, string labelText, LabelLocation labelLocation) :
                this(dimline)
            {
                SetLabelText(labelText);
                _labelLocation = labelLocation;
            }
            /// <summary>
            /// The vector is taken once here, so later changes to the DimensionLine's points do not
            /// move the label.
            /// </summary>
            public SceneDimensionLine(DimensionLine dimline)
            {
                DimensionLineDefinition = dimline;
                _v = new Vector2D(dimline.StartPoint, dimline.EndPoint);
                _hasLength = _v.Length >= 0.00001;
            }


            protected string _labelText = String.Empty;
            /// <summary>
            /// Creates the label block on first use and afterwards only changes its text. It is
            /// arranged each time so its size is current for anchoring.
            /// </summary>
            public void SetLabelText(string labelText)
            {
                _labelText = labelText;
                if (_textBlock == null)
                {
                    _textBlock = new TextBlock
                    {
                        Text = _labelText,
                        FontFamily = new FontFamily("Segoe UI Symbol"),
                        FontSize = 12.0,
                        IsHitTestVisible = false,
                    };
                }
                else
                {
                    _textBlock.Text = labelText;
                }
                _textBlock.Arrange(new Rect());
            }

            public override void Draw(SketchArea sketch)
            {
                // avoid drawing of dimensionlines which are currently not panned along (as they will be make trouble with wrong location)
                if (sketch.IsPanning)
                    return;

                sketch.DrawDimensionLine(DimensionLineDefinition);
                if (_textBlock != null)
                {
                    // calculate label location
                    Point2D location;
                    Angle angle;
                    AnchorPointId anchor;
                    CalculateLabelLocation(sketch, out location, out angle, out anchor);
                    sketch.DrawText(_textBlock, location.X, location.Y, angle.Deg, anchor);
                }
            }

            /// <summary>
            /// Builds canvas-unit steps in model space. The unit direction is multiplied per axis
            /// by the model size of one canvas unit. The orthogonal of that is one unit sideways,
            /// and ×10 gives ten units along the line. For example, a horizontal line with scale 20
            /// gets a step of 0.5 model units along it, and TopCenter lifts the label 4 canvas
            /// units sideways.
            /// </summary>
            protected void CalculateLabelLocation(SketchArea sketch, out Point2D location,
                out Angle angle, out AnchorPointId anchor)
            {
                Vector2D normvdir = _v.Normalized();
                normvdir.X *= sketch.UIToModelDeltaX(1.0);
                normvdir.Y *= sketch.UIToModelDeltaY(1.0);
                Vector2D orthnormvdir = normvdir.Orthogonal();
                normvdir *= 10.0;
                Vector2D p;
                switch (_labelLocation)
                {
                    // The Smart aliases share these values, so SmartInside and SmartInner land
                    // here and SmartOutside lands at TopRightOutside.
                    case LabelLocation.TopCenter:
                        p = _v.Scaled(0.5 * _v.Length);
                        anchor = AnchorPointId.BottomCenter;
                        orthnormvdir *= 4.0;
                        break;
                    // Ten canvas units beyond the end, left-anchored.
                    case LabelLocation.TopRightOutside:
                        p = _v + normvdir;
                        anchor = AnchorPointId.LeftBottom;
                        orthnormvdir *= 4.0;
                        break;
                    // Ten canvas units before the start, right-anchored.
                    case LabelLocation.TopLeftOutside:
                        p = normvdir.Reversed();
                        anchor = AnchorPointId.RightBottom;
                        orthnormvdir *= 4.0;
                        break;
                    // Ten canvas units after the start, and TopLeftInside ten before the end, each
                    // anchored toward the inside.
                    case LabelLocation.TopRightInside:
                        p = normvdir;
                        anchor = AnchorPointId.LeftBottom;
                        orthnormvdir *= 4.0;
                        break;
                    case LabelLocation.TopLeftInside:
                        p = _v - normvdir;
                        anchor = AnchorPointId.RightBottom;
                        orthnormvdir *= 4.0;
                        break;
                    // The midpoint, pushed 7 canvas units to the opposite side from the Top cases.
                    case LabelLocation.BottomCenter:
                        p = _v.Scaled(0.5 * _v.Length);
                        anchor = AnchorPointId.Center;
                        orthnormvdir *= -7.0;
                        break;
                    // Any other location centres the label on the midpoint. The sideways step is
                    // left at one canvas unit.
                    default:
                        p = _v.Scaled(0.5 * _v.Length);
                        anchor = AnchorPointId.Center;
                        break;
                }
                // Offsets are relative to the start point, which is added here to give the model
                // position.
                var finalp = new Vector2D(DimensionLineDefinition.StartPoint) + p + orthnormvdir;
                location = new Point2D(finalp.X, finalp.Y);
                angle = _v.Angle;
            }
        }



        /// <summary>
        /// A labelled dimension line with labelled children drawn in rows beside it.
        /// </summary>
        public sealed class SceneDimensionLineBlock : SceneDimensionLine
        {
            public double RowDistance { get; set; } = 1.75;
            private class DimLineItem
            {
                public int Row;
                public DimensionLine DimensionLine;
                public string LabelText;
                public LabelLocation LabelLocation;
            }

            private List<DimLineItem> _childs;
            private readonly Line2D _baseline;

            public SceneDimensionLineBlock(double x1, double y1, double x2, double y2, 
                string labelText, LabelLocation labelLocation,
                string startsymbol, string endsymbol) :
                base(new DimensionLine(new Point2D(x1, y1), new Point2D(x2, y2), startsymbol, endsymbol), labelText, labelLocation)
            {
                _baseline = new Line2D(new Point2D(x1, y1), new Point2D(x2, y2));
            }
            public SceneDimensionLineBlock(DimensionLine dimline, string labelText, LabelLocation labelLocation) : base(dimline, labelText, labelLocation)
            {
                _baseline = new Line2D(DimensionLineDefinition.StartPoint, DimensionLineDefinition.EndPoint);
            }

            /// <summary>
            /// The children list is created on the first call. A child made from points inherits
            /// the block's end symbols.
            /// </summary>
            public void AddChild(int row, Point2D p0, Point2D p1, string labelText, LabelLocation labelLocation)
            {
                (_childs ?? (_childs = new List<DimLineItem>())).Add(new DimLineItem
                {
                    Row = row,
                    DimensionLine = new DimensionLine(p0, p1, DimensionLineDefinition.StartSymbol, DimensionLineDefinition.EndSymbol),
                    LabelLocation = labelLocation,
                    LabelText = labelText
                });
            }
            public void AddChild(int row, DimensionLine dimline, string labelText, LabelLocation labelLocation)
            {
                (_childs ?? (_childs = new List<DimLineItem>())).Add(new DimLineItem
                {
                    Row = row,
                    DimensionLine = dimline,
                    LabelLocation = labelLocation,
                    LabelText = labelText
                });
            }


            /// <summary>
            /// Draws the main line and label, then each child projected onto the baseline, shifted
            /// by its row, given reference ticks and drawn as a new labelled line. While panning,
            /// both parts return without drawing.
            /// </summary>
            public override void Draw(SketchArea sketch)
            {
                base.Draw(sketch);
                if (_childs != null)
                {
                    // The row distance is computed as in DrawDimensionLineBlock. With RowDistance
                    // 1.75, DpiFactor 1 and scale 20, one row is 1.05 model units.
                    double roffset = sketch.UIToModelDeltaY(12.0 * RowDistance / ResolutionAdapter.Instance.DpiFactor);
                    foreach (var dl in _childs)
                    {
                        var p0 = _baseline.GetPoint(dl.DimensionLine.StartPoint.DropPerpendicular(_baseline));
                        var p1 = _baseline.GetPoint(dl.DimensionLine.EndPoint.DropPerpendicular(_baseline));
                        if (dl.Row != 0)
                        {
                            var v = _baseline.Direction.Orthogonal() * (roffset * dl.Row);
                            p0.Move(v);
                            p1.Move(v);
                        }
                        // New line and label objects are built on every draw, so the stored
                        // children are never changed.
                        var newdimlime = new DimensionLine(p0, p1, dl.DimensionLine.StartSymbol, dl.DimensionLine.EndSymbol).WithReferenceLines();
                        var scenedim = new SceneDimensionLine(newdimlime, dl.LabelText, dl.LabelLocation);
                        scenedim.Draw(sketch);
                    }
                }
            }
        }



        /// <summary>
        /// Draws its members in order by calling their Draw directly, so the members' own stroke,
        /// thickness, dash and clip overrides are not applied the way DrawScene applies them.
        /// </summary>
        public class SceneGroup : SceneElement
        {
            public List<SceneElement> GroupMembers { get; private set; } = new List<SceneElement>();

            public SceneGroup Add(SceneElement sceneelement)
            {
                GroupMembers.Add(sceneelement);
                return this;
            }

            public override void Draw(SketchArea sketch)
            {
                foreach (var e in GroupMembers)
                    e.Draw(sketch);
            }
        }
        
        /// <summary>
        /// Runs a callback during scene drawing, either every time or, with only_once, on the first
        /// draw only.
        /// </summary>
        public class SceneAction : SceneElement
        {
            private Action<SketchArea> _action;
            private ulong _executionCount = 0;
            private ulong _executionThreshold = ulong.MaxValue;

            public SceneAction(Action<SketchArea> action, bool only_once)
            {
                _action = action;
                if (only_once)
                    _executionThreshold = 1;
            }

            /// <summary>
            /// The counter is compared before it increments. With threshold 1 the first draw sees 0
            /// and runs, and every later draw is skipped.
            /// </summary>
            public override void Draw(SketchArea sketch)
            {
                if (_executionCount++ < _executionThreshold)
                    _action?.Invoke(sketch);
            }
        }

        #endregion
    }
}
