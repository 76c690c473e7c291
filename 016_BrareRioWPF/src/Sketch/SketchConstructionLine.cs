using BrareRio.WPF.Math.Geo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BrareRio.WPF.Sketch;

namespace BrareRio.WPF.Sketch {
	public class SketchConstructionLine {
		protected SketchConstructionLineStyle _constructionLineStyle;

		protected InteractiveSketchArea _sketchArea;
		protected InteractiveSketchArea.SceneThumb _thumbA;
		protected InteractiveSketchArea.SceneThumb _thumbB;

		protected InteractiveSketchArea.SceneThumb _thumbLateralAB;
		protected InteractiveSketchArea.SceneThumb _thumbStretchAB;
		protected InteractiveSketchArea.SceneThumb _thumbStretchBA;

		/// <summary>
		/// The panel with the Cancel and Confirm buttons.
		/// </summary>
		protected Grid _actionPanel;

		/// <summary>
		/// The upper part with the drag bar and the Cancel button spread in two columns.
		/// Reason for distribution is to enable drag and drop of this part of the action panel.
		/// </summary>
		protected Grid _actionPanelUpperRow;

		/// <summary>
		/// The lower row with the OK button, optional extra buttons and an optional prompt at left.
		/// </summary>
		private DockPanel _actionPanelLowerRow;

		/// <summary>
		/// The button of the lower row that confirms editing.
		/// </summary>
		private Button _actionPanelOKButton;

		/// <summary>
		/// A reserve for the last change of the translate transform property of the action panel.
		/// </summary>
		protected TranslateTransform _actionPanelLastTransform;

		/// <summary>
		/// In progress, when the left mouse button is pressed down within the action panel during sketch area edit mode.
		/// </summary>
		private bool _isActionPanelDragStarted;

		/// <summary>
		/// To ensure not to re-calculate the action panel position after it's been replaced by dragging.
		/// </summary>
		private bool _isActionPanelDragged;

		/// <summary>
		/// The point where the dragging of the action panel finally was started.
		/// This position is meant in relation to the action panel itself.
		/// </summary>
		private Point _actionPanelDragCursorPos;

		// Modification providing class.
		protected LineModificationAgent _modificationAgent;

		/// <summary>
		/// A reference set of lines that serve as additional snapping references.
		/// </summary>
		protected IEnumerable<Line2D> _helplines;

		/// <summary>
		/// The edges of the cross section model. The IP snapping can snap to intersections 
		/// of the currently viewed construction line with the boundaries of an outline/hole area.
		/// </summary>
		protected List<Line2D> _csEdges;

		protected static FontFamily _symbolFont;

		/// <summary>
		/// Size in user interface units (pixel on 100% scale, device independent pixels).
		/// The intention is to have this value dependent on the system font size,
		/// so that all action buttons alawys have the same size as the default text.
		/// </summary>
		private static double? _actionButtonSize = null;
		public static double ActionButtonSize {
			get {
				if (!_actionButtonSize.HasValue) {
					// Computed once and cached for the process; later DPI changes are not picked
					// up.
					_actionButtonSize = ResolutionAdapterHelper.GetSmartSize(4.23);
				}
				return _actionButtonSize.Value;
			}
		}
		private static Style _rectStyle;
		public static Style ActionIconRectangleStyle {
			get {
				if (_rectStyle is null) {
					_rectStyle = new Style() {
						TargetType = typeof(System.Windows.Shapes.Rectangle)
					};
					// The icon is 4 scaled pixels smaller than its button, leaving a 1-pixel
					// margin on each side plus room for the border.
					var size = ActionButtonSize - 4 * ResolutionAdapter.Instance.DpiFactor;
					_rectStyle.Setters.Add(new Setter(FrameworkElement.WidthProperty, size));
					_rectStyle.Setters.Add(new Setter(FrameworkElement.HeightProperty, size));
					_rectStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(ResolutionAdapter.Instance.DpiFactor)));
					_rectStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center));
					_rectStyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
				}
				return _rectStyle;
			}
		}

		/// <summary>
		/// The line stretch triangle offset from the line start-, respectively the line end position.
		/// </summary>
		protected double StretchTriangleOffset { get => (1.2 * _gadgetSize); }

		/// <summary>
		/// The view size of the gadget functionalities in UI units (pixel on 100% scale, device independent pixels).
		/// This value defines the dimension of the global rectangle for the thumbs,
		/// e.g. for the moving and robomoving triangles, and for the line position thumbs.
		/// </summary>
		protected readonly double _gadgetSize;

		public SketchConstructionLine(InteractiveSketchArea sketchArea,
			Line2D line, IEnumerable<Line2D> outlines, IEnumerable<Line2D> helplines, 
			SketchConstructionLineStyle style = default) {
			var xB = line.GetEndPoint(1);
			_constructionLineStyle = style ?? new SketchConstructionLineStyle();
			// Gadgets are half the action button size, so all thumbs scale with the system font.
			_gadgetSize = 0.5 * ActionButtonSize;
			Initialize(sketchArea, line.Start.X, line.Start.Y, xB.X, xB.Y, outlines, helplines);

			// The shared symbol font is created only after Initialize, so it is null during the
			// first instance's initialization but is not read there.
			if (_symbolFont == null) {
				_symbolFont = new FontFamily("Segoe UI Symbol");
			}
		}

		private Label _promptLabel;

		private void Initialize(InteractiveSketchArea sketchArea, double xA, double yA, double xB, double yB,
			IEnumerable<Line2D> outlines, IEnumerable<Line2D> helplines) {
			_sketchArea = sketchArea ?? throw new ArgumentNullException(nameof(sketchArea));

			_csEdges = outlines?.ToList() ?? new List<Line2D>();
			_helplines = helplines?.ToList() ?? new List<Line2D>();

			// Snap points left over from a previous edit are removed before the new thumbs are
			// added.
			_sketchArea.ClearAuxiliarySnapPoints();

			_thumbA = new InteractiveSketchArea.SceneThumb(new Ellipse {
				Fill = _constructionLineStyle.ThumbBrush,
				Width = _gadgetSize, Height = _gadgetSize
			}, xA, yA) { Tag = "A" };
			_thumbB = new InteractiveSketchArea.SceneThumb(new Ellipse {
				Fill = _constructionLineStyle.ThumbBrush,
				Width = _gadgetSize, Height = _gadgetSize
			}, xB, yB) { Tag = "B" };
			_modificationAgent = CreateLineModificationAgent(_thumbA, _thumbB);
			_modificationAgent.OnNumericalModification += OnNumericalModificationFinished;

			_thumbA.ThumbDragStarted += _modificationAgent.OnAnyThumbDragStarted;
			_thumbA.ThumbMove += OnLinePointThumbMove;
			_thumbA.SetCursor(PublicResources.Instance.GetCursor("Crosshair"));

			_thumbB.ThumbDragStarted += _modificationAgent.OnAnyThumbDragStarted;
			_thumbB.ThumbMove += OnLinePointThumbMove;
			_thumbB.SetCursor(PublicResources.Instance.GetCursor("Crosshair"));

			_sketchArea.AddSceneThumb(_thumbA);
			_sketchArea.AddSceneThumb(_thumbB);

			// The stretch triangles start one offset beyond each end along X only; Draw later
			// moves them along the actual line direction.
			double dxTriangle = _sketchArea.UIToModelDeltaX(StretchTriangleOffset);

			// move A closer into B
			_thumbStretchAB = new InteractiveSketchArea.SceneThumb(new StretchTriangleContent(0, _gadgetSize), xA - dxTriangle, yA, false, false);
			_thumbStretchAB.ThumbDragStarted += _modificationAgent.OnStretchMoveStartedAtStart;
			_thumbStretchAB.ThumbMove += _modificationAgent.OnStretchMoveAtStart;
			_thumbStretchAB.ThumbDragCompleted += _modificationAgent.OnStretchMoveCompletedAtStart;
			_thumbStretchAB.OnClick += _modificationAgent.OnStretchThumbClickAtStart;
			_thumbStretchAB.SetCursor(Cursors.Hand);
			_sketchArea.AddSceneThumb(_thumbStretchAB);

			// move B further away from A
			_thumbStretchBA = new InteractiveSketchArea.SceneThumb(new StretchTriangleContent(1, _gadgetSize), xB + dxTriangle, yB, false, false);
			_thumbStretchBA.ThumbDragStarted += _modificationAgent.OnStretchMoveStartedAtEnd;
			_thumbStretchBA.ThumbMove += _modificationAgent.OnStretchMoveAtEnd;
			_thumbStretchBA.ThumbDragCompleted += _modificationAgent.OnStretchMoveCompletedAtEnd;
			_thumbStretchBA.OnClick += _modificationAgent.OnStretchThumbClickAtEnd;
			_thumbStretchBA.SetCursor(Cursors.Hand);
			_sketchArea.AddSceneThumb(_thumbStretchBA);

			_thumbLateralAB = new InteractiveSketchArea.SceneThumb(new MoveLateralContent(_gadgetSize), 0.5 * (xA + xB), 0.5 * (yA + yB), false, false);
			_thumbLateralAB.ThumbDragStarted += _modificationAgent.OnAnyThumbDragStarted;
			_thumbLateralAB.ThumbMove += _modificationAgent.OnLateralThumbMove;
			_thumbLateralAB.ThumbDragCompleted += _modificationAgent.OnLateralThumbDragCompleted;
			_thumbLateralAB.OnClick += _modificationAgent.OnLateralThumbMoveClick;
			_thumbLateralAB.SetCursor(Cursors.Hand);
			_sketchArea.AddSceneThumb(_thumbLateralAB);

			_actionPanel = new Grid() {
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Cursor = Cursors.Arrow
			};
			_actionPanel.RowDefinitions.Add(new RowDefinition());
			// dockPanel coordinates:
			_actionPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ActionButtonSize) });

			_actionPanel.ColumnDefinitions.Add(new ColumnDefinition() {
				Width = new GridLength(0, GridUnitType.Auto)
			});
			_actionPanel.Loaded += ActionPanel_Loaded;

			// Drag bar height in pixels:
			var lowerHeight = System.Math.Round(16 * ResolutionAdapter.Instance.DpiFactor, digits: 0);

			_actionPanelUpperRow = new Grid {
				HorizontalAlignment = HorizontalAlignment.Right,
			};
			// Drag bar row
			_actionPanelUpperRow.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(lowerHeight) });
			// Typical button band:
			_actionPanelUpperRow.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ActionButtonSize) });

			_actionPanelUpperRow.ColumnDefinitions.Add(new ColumnDefinition());
			_actionPanelUpperRow.ColumnDefinitions.Add(new ColumnDefinition());
			_actionPanel.Children.Add(_actionPanelUpperRow);

			var upperRowLowerBar = new Rectangle {
				Height = lowerHeight,
				Fill = Brushes.DarkGray,
				IsHitTestVisible = true
			};
			Grid.SetColumnSpan(upperRowLowerBar, 2);
			upperRowLowerBar.MouseLeftButtonDown += ActionPanelHeaderBar_MouseLeftButtonDown;
			_actionPanelUpperRow.Children.Add(upperRowLowerBar);

			var cancelCrossRect = new Rectangle() {
				Style = ActionIconRectangleStyle,
				Fill = PublicResources.GetBrush("DeleteCrossBrush"),
			};
			var cancelImageButton = new Button {
				Width = ActionButtonSize, Height = ActionButtonSize,
				Content = cancelCrossRect
			};
			cancelImageButton.Click += PlacingLineCancelButton_Click;
			Grid.SetRow(cancelImageButton, 1);
			Grid.SetColumn(cancelImageButton, 1);
			_actionPanelUpperRow.Children.Add(cancelImageButton);


			_actionPanelLowerRow = new DockPanel() {
				LastChildFill = false
			};
			Grid.SetRow(_actionPanelLowerRow, 1);
			_actionPanel.Children.Add(_actionPanelLowerRow);

			var okHookRect = new Rectangle() {
				Style = ActionIconRectangleStyle,
				Fill = PublicResources.GetBrush("OkHookBrush"),
			};
			_actionPanelOKButton = new Button {
				Width = ActionButtonSize, Height = ActionButtonSize,
				Content = okHookRect
			};
			_actionPanelOKButton.Click += PlacingLineOkButton_Click;

			DockPanel.SetDock(_actionPanelOKButton, Dock.Right);
			_actionPanelLowerRow.Children.Add(_actionPanelOKButton);

			var actionPanelPos = CalculateActionPanelPos();
			var tsf = new TranslateTransform(_sketchArea.ScaledX(actionPanelPos.X), _sketchArea.ScaledY(actionPanelPos.Y));
			_actionPanel.RenderTransform = tsf;

			_sketchArea.Overlay.Children.Add(_actionPanel);
			_sketchArea.Overlay.Visibility = System.Windows.Visibility.Visible;

			// Reset so CleanUp works again on a re-initialized instance.
			_isCleanedUp = false;

			// The spare transform for MoveActionPanel must be a separate instance from the one
			// that was just applied.
			_actionPanelLastTransform = new TranslateTransform();
		}

		private void ActionPanelHeaderBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			_sketchArea.MouseMove += SketchArea_MouseMove;
			_sketchArea.MouseUp += SketchArea_MouseUp;
			_sketchArea.MouseLeave += SketchArea_MouseLeave;
			_isActionPanelDragStarted = true;

			_actionPanelDragCursorPos = e.GetPosition(_actionPanel);
		}

		private void StopActionPanelDragging() {
			if (_isActionPanelDragStarted) {
				_isActionPanelDragStarted = false;
				// Once a drag ends, the panel counts as user-placed and automatic repositioning
				// stops for the rest of this edit.
				_isActionPanelDragged = true;
				_sketchArea.MouseMove -= SketchArea_MouseMove;
				_sketchArea.MouseUp -= SketchArea_MouseUp;
				_sketchArea.MouseLeave -= SketchArea_MouseLeave;
			}
		}

		private void SketchArea_MouseUp(object sender, MouseButtonEventArgs e) {
			StopActionPanelDragging();
		}

		private void SketchArea_MouseLeave(object sender, MouseEventArgs e) {
			StopActionPanelDragging();
		}

		private void SketchArea_MouseMove(object sender, MouseEventArgs e) {
			// A button released outside the sketch area sends no MouseUp there, so the button
			// state on each move also ends the drag.
			if (e.LeftButton == MouseButtonState.Released) {
				StopActionPanelDragging();
			}

			if (_isActionPanelDragStarted) {
				var relativePos = e.GetPosition(_sketchArea.Overlay);
				// The grab offset inside the panel is subtracted so the panel keeps its position
				// relative to the cursor instead of jumping to it.
				MoveActionPanel(relativePos.X - _actionPanelDragCursorPos.X, relativePos.Y - _actionPanelDragCursorPos.Y);
			}
		}


		/// <summary>
		/// Corrects the action panel position,
		/// since this is first time loaded the finally desired
		/// translate transform is here applicable to the full size of the action panel.
		/// This guarantees the action panel to always lie within the bounding of the sketch area.
		/// </summary>
		private void ActionPanel_Loaded(object sender, RoutedEventArgs e) {
			var actionPanel = sender as Grid;
			if (!(actionPanel is null)) {
				var translateTransform = actionPanel.RenderTransform as TranslateTransform;
				if (!(translateTransform is null)) {
					// When the first placement had to be clamped, the overlay visibility is
					// toggled to force the overlay to lay out again at the corrected position.
					if (!MoveActionPanel(translateTransform.X, translateTransform.Y)) {
						_sketchArea.Overlay.Visibility = System.Windows.Visibility.Collapsed;
						_sketchArea.Overlay.Visibility = System.Windows.Visibility.Visible;
					}
				}
			}
		}

		/// <summary>
		/// Just a simple getter of the translate transformation property of the action panel.
		/// This function is designed to pin the action panel to its current position when the line attachment editing scope terminates,
		/// e.g. when the start-, or end point is switched during a non-drag editing transform,
		/// in which the UI part of the line modifier is actually re-initialized.
		/// </summary>
		public Point ActionPanelCurrentUIPos {
			get {
				var translateTransform = _actionPanel.RenderTransform as TranslateTransform;
				if (translateTransform is not null) {
					return new Point(translateTransform.X, translateTransform.Y);
				}
				return default;
			}
		}

		/// <summary>
		/// Calculates the position of the action panel in midpoint direction between the A- and B point.
		/// This function is designed to obtain an optimum position for the floating place of the action panel.
		/// </summary>
		protected Point2D CalculateActionPanelPos() {
			Point2D actionPanelPos;
			var placingLine = new Line2D(_thumbA.CurrentPos.X, _thumbA.CurrentPos.Y, _thumbB.CurrentPos.X, _thumbB.CurrentPos.Y);
			// For a line shorter than 1e-5 its direction is not usable, so a fixed offset up and
			// to the right of point A is used instead.
			if (placingLine.Length > 1e-5) {
				// Two thirds along the line, pushed five gadget sizes off it along the normal.
				actionPanelPos = CalculatePosOnLine(placingLine, 0.666667, _gadgetSize * 5);
			}
			else {
				// Default to upper right direction Q1
				var dx = _sketchArea.UIToModelDeltaX(4 * _gadgetSize);
				// The Y offset is converted with the X scale factor, which assumes equal scaling
				// on both axes.
				var dy = _sketchArea.UIToModelDeltaX(2 * ActionButtonSize + 3 * _gadgetSize);
				actionPanelPos = new Point2D(_thumbA.CurrentPos.X + dx, _thumbA.CurrentPos.Y + dy);
			}
			// Keep action panel area clear
			var offsetSpacingToViewportRegion = _sketchArea.UIToModelDeltaX(20.0);
			// Clamped 20 UI units inside the region, with 1.5 times that margin at the minimum Y
			// side.
			actionPanelPos.X = System.Math.Min(_sketchArea.RegionMaxX - offsetSpacingToViewportRegion, System.Math.Max(_sketchArea.RegionMinX + offsetSpacingToViewportRegion, actionPanelPos.X));
			actionPanelPos.Y = System.Math.Min(_sketchArea.RegionMaxY - offsetSpacingToViewportRegion, System.Math.Max(_sketchArea.RegionMinY + 1.5 * offsetSpacingToViewportRegion, actionPanelPos.Y));
			return actionPanelPos;
		}

		/// <summary>
		/// Positions the action panel within the sketch area bounding.
		/// The previous translate transform is kept as reserve for the next move.
		/// </summary>
		/// <param name="uiX">The x coordinate in ui space (pixel).</param>
		/// <param name="uiY">The y coordinate in ui space (pixel).</param>
		/// <returns>true in case the given position fits, otherwise false.</returns>
		protected bool MoveActionPanel(double uiX, double uiY) {
			// The transform currently applied is kept and reused as the spare for the next call,
			// so the two TranslateTransform instances swap roles each time.
			var backupTransform = _actionPanel.RenderTransform as TranslateTransform;
			var fitsInBounds = true;
			_actionPanelLastTransform.X = uiX;
			if (uiX < _sketchArea.Padding.Left) {
				_actionPanelLastTransform.X = _sketchArea.Padding.Left;
				fitsInBounds = false;
			}
			// Right and bottom clamping need the measured size, so before the first layout pass
			// only the left and top edges are checked; ActionPanel_Loaded repeats the move once
			// the size is known.
			if (fitsInBounds && _actionPanel.ActualWidth > 0) {
				var posx = uiX;
				var futureWidthMax = posx + _actionPanel.ActualWidth;
				var spaceToRight = _sketchArea.ActualWidth - _sketchArea.Padding.Right - futureWidthMax;
				if (spaceToRight < 0) {
					// Shifts left by the overflow so the panel's right edge touches the padding;
					// e.g. uiX 500, width 120 and an available right edge of 600 give X = 480.
					_actionPanelLastTransform.X = uiX + spaceToRight;
					fitsInBounds = false;
				}
			}
			var fitsInBoundsH = true;
			_actionPanelLastTransform.Y = uiY;
			if (uiY < _sketchArea.Padding.Top) {
				_actionPanelLastTransform.Y = _sketchArea.Padding.Top;
				fitsInBoundsH = false;
			}
			if (fitsInBoundsH && _actionPanel.ActualHeight > 0) {
				var posy = uiY;
				var futureHeigthBottom = posy + _actionPanel.ActualHeight;
				var spaceToBottom = _sketchArea.ActualHeight - _sketchArea.Padding.Bottom - futureHeigthBottom;
				if (spaceToBottom < 0) {
					_actionPanelLastTransform.Y = uiY + spaceToBottom;
					fitsInBoundsH = false;
				}
			}
			_actionPanel.RenderTransform = _actionPanelLastTransform;
			_actionPanelLastTransform = backupTransform;
			// The non-short-circuit & is used on two booleans; both sides are already evaluated,
			// so the result is the same as &&.
			return fitsInBounds & fitsInBoundsH;
		}

		/// <summary>
		/// Call this method to uphold the current position even after the method DrawActionPanel drew the panel again,
		/// due to a modification of a parameter of the line.
		/// </summary>
		public void PinActionPanel(double uiX, double uiY) {
			// The start flag is set first so StopActionPanelDragging marks the panel as dragged,
			// which stops DrawActionPanel from moving it again.
			_isActionPanelDragStarted = true;
			StopActionPanelDragging();
			MoveActionPanel(uiX, uiY);
		}

		/// <summary>
		/// Transfers the keyboard focus to the OK button of the action panel,
		/// so the user hits enter and validates his sketch input.
		/// </summary>
		public void FocusActionPanelOKButton() {
			_actionPanelOKButton?.Focus();
		}


		/// <summary>
		/// Adds a prompt to the bottom band or replaces its text,
		/// e.g. in order to inform the user about his next choices.
		/// </summary>
		/// <param name="promptText">The text to show.</param>
		public void AddPrompt(string promptText) {
			if (_actionPanelLowerRow is null) {
				return;
			}
			// Half the button size, rounded to the nearest integer, e.g. a 17 px button gives a
			// font size of 9.
			double fontSize = (int)(ActionButtonSize * 0.5 + 0.5);
			if (_promptLabel is null) {
				_promptLabel = new Label() {
					Height = ActionButtonSize,
					Margin = new Thickness(3, 0, 3, 0),
					Padding = new Thickness(1, 0, 1, 0),
					HorizontalAlignment = HorizontalAlignment.Right,
					VerticalContentAlignment = VerticalAlignment.Center,
					Content = new Run() { Text = promptText, FontSize = fontSize },
					IsHitTestVisible = false, IsTabStop = false
				};
				DockPanel.SetDock(_promptLabel, Dock.Left);

				// With the prompt as last child, it fills the space left of the right-docked
				// buttons.
				_actionPanelLowerRow.LastChildFill = true;
				_actionPanelLowerRow.Background = new SolidColorBrush(Color.FromArgb(0x75, 0xff, 0xff, 0xff));
				_actionPanelLowerRow.Children.Add(_promptLabel);
			}
			else {
				_promptLabel.Content = new Run() { Text = promptText, FontSize = fontSize };
			}
		}


		/// <summary>
		/// Adds a button at right to the collection of existing action buttons.
		/// </summary>
		/// <param name="panel">Te Panel that specifies the button image.</param>
		/// <param name="extraButtonReturnCode">The value of the ExtraButtonReturnCode field of the CloseEventArgs instance, 
		/// that can be associated with a placing line in relation with a CS part instance.</param>
		public void AddExtraButton(Panel panel, string extraButtonReturnCode) {
			if (panel is null) {
				return;
			}
			if (_actionPanelLowerRow is null) {
				return;
			}
			// Extra buttons are a quarter wider than the standard buttons and dock right after
			// existing ones, so they appear to the left of them.
			var extraButton = new Button() {
				Width = ActionButtonSize * 1.25,
				Height = ActionButtonSize,
				Content = panel,
				Tag = extraButtonReturnCode
			};
			extraButton.Click += PlacingLineExtraButton_Click;
			DockPanel.SetDock(extraButton, Dock.Right);
			_actionPanelLowerRow.Children.Add(extraButton);
		}

		protected void UpdatePreviewLine(Point2D a, Point2D b) {
			// The line geometry is registered with the sketch area once; later updates only move
			// its points.
			if (_previewMovedLineGeometry == null) {
				_previewMovedLineGeometry = new LineGeometry(new Point(a.X, a.Y), new Point(b.X, b.Y));
				_sketchArea.CurrentDrawingStrokeThickness = 1 * ResolutionAdapter.Instance.DpiFactor;
				_sketchArea.CurrentDrawingStroke = Brushes.Magenta;
				_sketchArea.CurrentDrawingStrokeDashArray =
					SketchArea.GetStrokeDashArrayPreset(SketchArea.StrokeDashArrayPreset.ShortDashed);
				_sketchArea.DrawPreviewGeometry(_previewMovedLineGeometry, 0);
				// The dash array is reset so later drawings are solid again.
				_sketchArea.CurrentDrawingStrokeDashArray = null;// Reset
			}
			else {
				_previewMovedLineGeometry.StartPoint = new Point(a.X, a.Y);
				_previewMovedLineGeometry.EndPoint = new Point(b.X, b.Y);
			}
		}

		protected void UpdatePreviewSpot(Point2D p)
		{
			// The ellipse is reused while it exists; after PreviewSpotOff the next call draws a
			// new one.
			if (_previewGeometryObject is EllipseGeometry)
			{
				(_previewGeometryObject as EllipseGeometry).Center = new Point(p.X, p.Y);
			}
			else
			{
				_previewGeometryObject = new EllipseGeometry(new Point(p.X, p.Y), _sketchArea.UIToModelDeltaX(0.5 * _gadgetSize), _sketchArea.UIToModelDeltaY(0.5 * _gadgetSize));
				_sketchArea.CurrentDrawingStrokeThickness = 1 * ResolutionAdapter.Instance.DpiFactor;
				_sketchArea.CurrentDrawingStroke = Brushes.Black;
				_sketchArea.CurrentDrawingFill = Brushes.Orange;
				_sketchArea.DrawPreviewGeometry(_previewGeometryObject, 2001);
			}
		}

		protected void PreviewSpotOff()
		{
			_previewGeometryObject = null;
		}
		
		protected void OnLinePointThumbMove(object sender, InteractiveSketchArea.SceneThumbMoveEventArgs e) {
			_sketchArea.DrawPreview(null);
		}

		LineGeometry _previewMovedLineGeometry;
		Geometry _previewGeometryObject;

		protected bool _isCleanedUp;

		/// <summary>
		/// Blocks the UI thread briefly after each numerical edit before the input panel
		/// disappears.
		/// </summary>
		private void OnNumericalModificationFinished(object sender, CloseEventArgs e) {
			// A little delay until the numerical input disposes off,
			// so the user gets a feeling of interactively proceeding information.
			Thread.Sleep(150);//ms
		}

		/// <summary>
		/// Framework method for overloads in derived classes.
		/// Draws the line, repositions the gadget thumbs and the action panel.
		/// </summary>
		public virtual void Draw() {
			_sketchArea.CurrentDrawingStrokeThickness = _constructionLineStyle.LineStrokeThickness * ResolutionAdapter.Instance.DpiFactor;
			_sketchArea.CurrentDrawingStroke = _constructionLineStyle.LineBrush;
			_sketchArea.CurrentDrawingStrokeDashArray = _constructionLineStyle.LineStrokeDashArray;
			var drawingGeometry = new LineGeometry(new Point(_thumbA.CurrentPos.X, _thumbA.CurrentPos.Y),
				new Point(_thumbB.CurrentPos.X, _thumbB.CurrentPos.Y));

			_sketchArea.DrawPreviewGeometry(drawingGeometry, 0);
			_sketchArea.CurrentDrawingStrokeDashArray = null;// Reset

			// reposition direction triangles
			var line = new Line2D(_thumbA.CurrentPos.X, _thumbA.CurrentPos.Y, _thumbB.CurrentPos.X, _thumbB.CurrentPos.Y);
			// The negated angle is used for the thumb rotation, presumably since model Y and
			// screen Y point in opposite directions.
			var dirAngle = line.Direction.Angle.Normalized(); dirAngle = dirAngle.Negated();
			var dirVec = line.Direction.Scaled(StretchTriangleOffset);
			dirVec.X = _sketchArea.UIToModelDeltaX(dirVec.X);
			dirVec.Y = _sketchArea.UIToModelDeltaY(dirVec.Y);

			// A stretch or lateral thumb is not moved while it is dragged, so it stays under the
			// cursor; its rotation still follows the line.
			if (!_thumbStretchAB.IsDragging) {
				_thumbStretchAB.CurrentPos = line.GetEndPoint(0).Moved(-dirVec);
			}
			_thumbStretchAB.RotationAngle = dirAngle;

			if (!_thumbStretchBA.IsDragging) {
				_thumbStretchBA.CurrentPos = line.GetEndPoint(1).Moved(dirVec);
			}
			_thumbStretchBA.RotationAngle = dirAngle;



			if (!_thumbLateralAB.IsDragging) {
				var midPos = CalculatePosOnLine(line, 0.5, 0);
				_thumbLateralAB.CurrentPos = midPos;
			}
			_thumbLateralAB.RotationAngle = dirAngle;

			// The preview spot is rebuilt because its radii were computed from the UI scale, which
			// may have changed since it was created.
			if (_previewGeometryObject is EllipseGeometry)
			{
				var p = (_previewGeometryObject as EllipseGeometry).Center;
				_previewGeometryObject = null;
				UpdatePreviewSpot(new Point2D(p.X, p.Y));
			}
			// refresh the preview line, which anyway gets removed after the numerical modification has terminated
			if (_previewMovedLineGeometry != null)
			{
				var a = _previewMovedLineGeometry.StartPoint;
				var b = _previewMovedLineGeometry.EndPoint;
				_previewMovedLineGeometry = null;
				UpdatePreviewLine(new Point2D(a.X, a.Y), new Point2D(b.X, b.Y));
			}

			// Raised before the panel is repositioned, on every redraw.
			RaiseOnChangedEvent();

			DrawActionPanel();
		}

		/// <summary>
		/// Moves the action panel to its calculated position, unless the user dragged it.
		/// </summary>
		protected void DrawActionPanel() {
			// A panel the user has dragged or pinned keeps its place from then on.
			if (_isActionPanelDragged) {
				return;// do not re-position panel anymore
			}
			if (_actionPanel.Visibility == Visibility.Visible) {
				var actionPanelPos = CalculateActionPanelPos();
				MoveActionPanel(_sketchArea.ScaledX(actionPanelPos.X), _sketchArea.ScaledY(actionPanelPos.Y));
			}
		}


		/// <summary>
		/// Calculates a position at a relative length of the line, moved by a normal offset from the line.
		/// Usage: e.g. to define the floating placement of the composite "Confirm & Cancel" action panel.
		/// </summary>
		/// <param name="l">The line to process.</param>
		/// <param name="s">The relative line length factor.</param>
		/// <param name="pxOff">The normal offset in ui pixel, which gets converted to model space.</param>
		/// <returns>The position in model space.</returns>
		protected Point2D CalculatePosOnLine(Line2D l, double s, double pxOff) {
			var scaledLine = l;
			// Line2D is treated as a value copy here; only the copy's length changes, and its end
			// point then lies at fraction s of the original line.
			scaledLine.Length = l.Length * s;
			var end = scaledLine.GetEndPoint(1);
			var vec = l.Direction.Orthogonal();
			var dx = _sketchArea.UIToModelDeltaX(pxOff);
			vec.Scale(dx);

			return new Point2D(end.X + vec.X, end.Y + vec.Y);
		}

		/// <summary>
		/// Adds snap points to the sketch area, at the intersections of the unbound line
		/// with the cross section boundary edges and the help lines.
		/// </summary>
		protected void CreateSnapPointsInLineDirection(Line2D line, bool add = false) {
			if (!add) {
				_sketchArea.ClearAuxiliarySnapPoints();
			}
			foreach (var csEdge in _csEdges) {
				var result = csEdge.IntersectUnbound(line);
				if (result.Result) {
					_sketchArea.AddAuxiliarySnapPoint(result.IntersectionPoint, "Cross Section Boundary");
				}
			}
			if (_helplines is not null) {
				foreach (var csEdge in _helplines) {
					var result = csEdge.IntersectUnbound(line);
					if (result.Result) {
						_sketchArea.AddAuxiliarySnapPoint(result.IntersectionPoint, "Construction Line");
					}
				}
			}
		}

		/// <summary>
		/// Clears the existing cross section geometry snapping.
		/// </summary>
		protected void ResetSnapPoints() {
			_sketchArea.ClearAuxiliarySnapPoints();
		}

		public event EventHandler<ChangedEventArgs> OnChanged;

		public void RaiseOnChangedEvent() {
			OnChanged?.Invoke(this, new ChangedEventArgs(_thumbA.CurrentPos, _thumbB.CurrentPos));
		}

		/// <summary>
		/// Triggered after the user confirms or cancels the modifications in place. This is the place
		/// where the containing view should store the changed line back into the model.
		/// </summary>
		public event EventHandler<CloseEventArgs> OnClose;

		/// <summary>
		/// Handlers run one by one and the loop stops as soon as one sets Handled, so later
		/// subscribers are skipped.
		/// </summary>
		private void RaiseOnCloseEvent(CloseEventArgs e) {
			Delegate[] invocationList = OnClose?.GetInvocationList();
			for (int i = 0; invocationList != null && i < invocationList.Length; i++) {
				if (e.Handled) {
					break;
				}
				// Actually make the call
				invocationList[i].DynamicInvoke(this, e);
			}
		}

		/// <summary>
		/// Wrapper for the method RemoveEventHandlers
		/// in order to remove all handlers from this event.
		/// </summary>
		public void ClearOnCloseEventHandlers() {
			RemoveEventHandlers(OnClose, "OnClose");
		}

		public void RemoveEventHandlers(Delegate handler, string name) {
			if (handler == null) {
				return;
			}
			// The event is looked up by name through reflection; an unknown name makes the method
			// do nothing.
			System.Reflection.EventInfo evt = typeof(SketchConstructionLine).GetEvent(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			if (evt == null) {
				return;
			}

			Delegate[] invokeList = handler.GetInvocationList();
			for (int i = 0; invokeList != null && i < invokeList.Length; i++) {
				evt.RemoveEventHandler(this, invokeList[i]);
			}
		}

		private void PlacingLineOkButton_Click(object sender, RoutedEventArgs e) {
			Confirm();
		}


		/// <summary>
		/// Sends a confirming CloseEventArgs event notification.
		/// The tag value of the clicked button is contained within the ExtraButtonReturnCode field of the event arguments,
		/// so the receiver knows to which purpose the event has been requested.
		/// </summary>
		private void PlacingLineExtraButton_Click(object sender, RoutedEventArgs e) {
			var button = sender as Button;
			if (button != null) {
				// Cleanup runs before the event so handlers find the overlay and the preview
				// already cleared.
				CleanUpSketchArea();
				var returnArgs = new CloseEventArgs(true, _thumbA.CurrentPos.X, _thumbA.CurrentPos.Y, _thumbB.CurrentPos.X, _thumbB.CurrentPos.Y);
				returnArgs.ExtraButtonReturnCode = button.Tag as string;
				RaiseOnCloseEvent(returnArgs);
			}
		}

		// Modification controls
		public void Confirm() {
			CleanUpSketchArea();
			RaiseOnCloseEvent(new CloseEventArgs(true, _thumbA.CurrentPos.X, _thumbA.CurrentPos.Y, _thumbB.CurrentPos.X, _thumbB.CurrentPos.Y));
		}

		private void PlacingLineCancelButton_Click(object sender, RoutedEventArgs e) {
			Cancel();
		}

		public void Cancel() {
			CleanUpSketchArea();
			RaiseOnCloseEvent(new CloseEventArgs(false, _thumbA.CurrentPos.X, _thumbA.CurrentPos.Y, _thumbB.CurrentPos.X, _thumbB.CurrentPos.Y));
		}

		public void Break(Key hotkey) {
			CleanUpSketchArea();
			RaiseOnCloseEvent(new CloseEventArgs(false, _thumbA.CurrentPos.X, _thumbA.CurrentPos.Y, _thumbB.CurrentPos.X, _thumbB.CurrentPos.Y)
			{
				Hotkey = hotkey
			});
		}

		/// <summary>
		/// Stops any panel drag first so no mouse handlers stay attached to the sketch area after
		/// the panel is removed.
		/// </summary>
		private void CleanUpSketchArea() {
			StopActionPanelDragging();
			_sketchArea.Overlay.Children.Remove(_actionPanel);
			_sketchArea.Overlay.Visibility = System.Windows.Visibility.Hidden;
			// Clean up the preview in order to not corrupt following tasks
			_sketchArea.CleanPreview();
			_sketchArea.ClearAuxiliarySnapPoints();

			_isCleanedUp = true;
		}

		public bool IsCleanedUp { get => _isCleanedUp; }

		/// <summary>
		/// Guarded by the flag so repeated calls after Confirm, Cancel or Break clear nothing
		/// twice.
		/// </summary>
		public void CleanUp() {
			if (!_isCleanedUp) {
				CleanUpSketchArea();
			}
		}


		protected LineModificationAgent CreateLineModificationAgent(InteractiveSketchArea.SceneThumb thumb0, InteractiveSketchArea.SceneThumb thumb1) {
			return new LineModificationAgent(this, thumb0, thumb1);
		}

		/// <summary>
		/// Thumb content for a single stretch triangle; pos 0 rotates it to point toward the start
		/// and 1 toward the end.
		/// </summary>
		public class StretchTriangleContent : InteractiveSketchArea.ISceneThumbContent {
			static Brush _triangleBrush;
			public Brush TriangleBrush => _triangleBrush ?? (_triangleBrush = PublicResources.GetBrush("TriangleDrawingBrush"));
			static Brush _triangleLightenBrush;
			public Brush TriangleLightenBrush => _triangleLightenBrush ?? (_triangleLightenBrush = PublicResources.GetBrush("TriangleLightenDrawingBrush"));

			readonly Canvas _thumbContent;
			readonly Rectangle _triangle;
			public FrameworkElement Content { get { return _thumbContent; } }

			public StretchTriangleContent(int pos, double size) {
				_triangle = new Rectangle {
					Width = size, Height = size,
					Fill = TriangleBrush,
					RenderTransformOrigin = new Point(0.5, 0.5),
					RenderTransform = new RotateTransform(pos == 0 ? -90 : 90)
				};

				_thumbContent = new Canvas() { Width = size, Height = size };
				_thumbContent.Children.Add(_triangle);
			}

			public void Lighten(bool OnOff) {
				if (_triangle != null) {
					_triangle.Fill = OnOff ? TriangleLightenBrush : TriangleBrush;
				}
			}
		}

		/// <summary>
		/// Two stacked triangles for sideways moves: a canvas 1.6 times the triangle size wide and
		/// twice that high, with the lower triangle rotated 180 degrees.
		/// </summary>
		public class MoveLateralContent : InteractiveSketchArea.ISceneThumbContent {
			static Brush _triangleBrush;
			public Brush TriangleBrush => _triangleBrush ?? (_triangleBrush = PublicResources.GetBrush("TriangleDrawingBrush"));

			static Brush _triangleLightenBrush;
			public Brush TriangleLightenBrush => _triangleLightenBrush ?? (_triangleLightenBrush = PublicResources.GetBrush("TriangleLightenDrawingBrush"));

			readonly Canvas _thumbContent;
			readonly Rectangle _upTriangle, _downTriangle;
			public FrameworkElement Content { get { return _thumbContent; } }

			public MoveLateralContent(double triangleSize) {
				var ctSize = 1.6 * triangleSize;

				_upTriangle = new Rectangle {
					Fill = TriangleBrush,
					Width = triangleSize, Height = triangleSize
				};
				Canvas.SetLeft(_upTriangle, 0.5 * (ctSize - triangleSize));
				Canvas.SetTop(_upTriangle, 0);

				_downTriangle = new Rectangle {
					Fill = TriangleBrush,
					Width = triangleSize, Height = triangleSize,
					RenderTransformOrigin = new Point(0.5, 0.5),
					RenderTransform = new RotateTransform(180)
				};
				Canvas.SetLeft(_downTriangle, 0.5 * (ctSize - triangleSize));
				Canvas.SetBottom(_downTriangle, 0);

				_thumbContent = new Canvas() { Width = ctSize, Height = ctSize * 2 };
				_thumbContent.Children.Add(_upTriangle);
				_thumbContent.Children.Add(_downTriangle);
			}

			public void Lighten(bool OnOff) {
				if (_upTriangle != null) {
					_upTriangle.Fill = OnOff ? TriangleLightenBrush : TriangleBrush;
				}
				if (_downTriangle != null) {
					_downTriangle.Fill = OnOff ? TriangleLightenBrush : TriangleBrush;
				}
			}
		}

		public class ChangedEventArgs : EventArgs {
			public Line2D PlacingLine { get; private set; }
			public ChangedEventArgs(Point2D A, Point2D B) {
				PlacingLine = new Line2D(A, B);
			}
		}

		/// <summary>
		/// Contains information about the result of the line editing.
		/// One can use the ExtraButtonReturnCode field in order to indicate any behaviour.
		/// </summary>
		public class CloseEventArgs : EventArgs {
			public System.Windows.Input.Key Hotkey;
			public System.Windows.Input.Key KeyModifier;
			public string ExtraButtonReturnCode;
			/// <summary>
			/// OK if TRUE,
			/// Cancel if false.
			/// </summary>
			public bool OK { get; private set; }
			/// <summary>
			/// The current modified points.
			/// </summary>
			public Line2D PlacingLine { get; private set; }
			/// <summary>
			/// You can set "Handled" in the event handler(s) called in the InvocationList.
			/// This will terminate further invocations of the remaining handlers.
			/// </summary>
			public bool Handled { get; set; }

			public CloseEventArgs(bool ok_clicked, double xA, double yA, double xB, double yB) {
				OK = ok_clicked;
				PlacingLine = new Line2D(xA, yA, xB, yB);
			}

			public CloseEventArgs(bool ok_clicked, Point2D A, Point2D B) {
				OK = ok_clicked;
				PlacingLine = new Line2D(A, B);
			}
		}

		
		/// <summary>
		/// Turns thumb drags, clicks and typed values into stretch and lateral moves of the two
		/// point thumbs, and runs the inline numerical input.
		/// </summary>
		protected class LineModificationAgent {
			readonly SketchConstructionLine _parentLinePreview;
			readonly InteractiveSketchArea _sketchArea;
			readonly InteractiveSketchArea.SceneThumb _thumb0, _thumb1;

			class NumericalInput {
				public bool IsActive = false;
				public InteractiveSketchArea.SceneThumb NumericalInputThumb;
				public InteractiveSketchArea.SceneThumb AccordingThumb;
				public Label StretchLabel;
				public Label LateralMoveLabel;
				public SlidedNumBox NumericalInputCtrl;
				public Button FinishButton;

				public bool IsInitialized {
					get {
						return NumericalInputCtrl != null;
					}
				}
			}
			NumericalInput _numericalInput;

			const string startTag = "StartStretch", endTag = "EndStretch", midTag = "LateralMove";

			public LineModificationAgent(SketchConstructionLine placingLinePreview, InteractiveSketchArea.SceneThumb thumb0, InteractiveSketchArea.SceneThumb thumb1) {
				this._parentLinePreview = placingLinePreview;
				_sketchArea = placingLinePreview._sketchArea;
				_thumb0 = thumb0; _thumb1 = thumb1;

				_numericalInput = new NumericalInput();
			}

			/// <summary>
			/// The companion shares the same NumericalInput instance, so an open numerical panel
			/// and its state carry over to a new line preview with other thumbs.
			/// </summary>
			public LineModificationAgent CreateCompanion(SketchConstructionLine placingLinePreview, InteractiveSketchArea.SceneThumb thumb0, InteractiveSketchArea.SceneThumb thumb1) {
				var copy = new LineModificationAgent(placingLinePreview, thumb0, thumb1) {
					_numericalInput = this._numericalInput
				};

				return copy;
			}

			/// <summary>
			/// Adds a numerical input controller to the sketch area as UI element,
			/// so that the user can interact directly and inline with the sketch area editor.
			/// </summary>
			private void InitializeNumericalInput() {
				// Built only once per shared NumericalInput and reused afterwards by toggling
				// visibility.
				if (_numericalInput.IsInitialized) {
					return;
				}

				var numberInputPanel = new Grid() {
					HorizontalAlignment = HorizontalAlignment.Left,
					VerticalAlignment = VerticalAlignment.Top,
					Cursor = Cursors.Arrow
				};
				numberInputPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5) });
				// row height: size of all action buttons
				numberInputPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(SketchConstructionLine.ActionButtonSize) });

				var resizeBarBackgroundRect = new Rectangle {
					Height = 12,
					Fill = Brushes.DarkGray,
					IsHitTestVisible = false
				};
				numberInputPanel.Children.Add(resizeBarBackgroundRect);

				var moveParamsStack = new StackPanel() {
					Orientation = Orientation.Horizontal,
					Background = Brushes.LightYellow,
					HorizontalAlignment = HorizontalAlignment.Right,
					VerticalAlignment = VerticalAlignment.Top,
					Cursor = Cursors.Arrow
				};
				_numericalInput.StretchLabel = new Label() {
					Height = SketchConstructionLine.ActionButtonSize, Width = 20,
					Margin = new Thickness(0, -6, 0, 0),
					Padding = new Thickness(0),
					HorizontalContentAlignment = HorizontalAlignment.Center,
					SnapsToDevicePixels = true,
					Content = new Run() {
						// Symbol "U+2194 left right arrow"
						Text = "\u2194",
						FontFamily = SketchConstructionLine._symbolFont, FontSize = 14
					}
				};
				moveParamsStack.Children.Add(_numericalInput.StretchLabel);

				_numericalInput.LateralMoveLabel = new Label() {
					Height = SketchConstructionLine.ActionButtonSize, Width = 20,
					Margin = new Thickness(0, -6, 0, 0),
					Padding = new Thickness(0),
					HorizontalContentAlignment = HorizontalAlignment.Center,
					SnapsToDevicePixels = true,
					Content = new Run() {
						// Symbol "U+2195 up down arrow"
						Text = "\u2195",
						FontFamily = SketchConstructionLine._symbolFont,
						FontSize = 14,
						TextDecorations = TextDecorations.Strikethrough
					},
					Visibility = Visibility.Collapsed
				};
				moveParamsStack.Children.Add(_numericalInput.LateralMoveLabel);

				_numericalInput.NumericalInputCtrl = new SlidedNumBox() {
					// Dimension:
					TextBoxStyle = PublicResources.ResDictionary["TextBoxTypicalBehaviourStyle"] as Style,
					Width = 60,
					Margin = new Thickness(0, 0, 0, 0),
					Slider = false,
					// Parameters:
					CurrentValue = 0,
					StepValue = 0.005,
					SnapValue = 0.005,
					ValueConverter = new UnitValueConverter(),
					ValueFormat = "-ac["
				};
				moveParamsStack.Children.Add(_numericalInput.NumericalInputCtrl);

				var okHookRect = new Rectangle() {
					Style = SketchConstructionLine.ActionIconRectangleStyle,
					Fill = PublicResources.GetBrush("OkHookBrush"),
				};
				_numericalInput.FinishButton = new Button {
					Width = ActionButtonSize, Height = ActionButtonSize,
					Content = okHookRect
				};

				moveParamsStack.Children.Add(_numericalInput.FinishButton);
				// Row index 2 exceeds the two defined rows; WPF places the element in the last
				// row.
				Grid.SetRow(moveParamsStack, 2);
				numberInputPanel.Children.Add(moveParamsStack);

				var thumbx = _thumb0.CurrentPos.X + _sketchArea.TextPtUnitScaledX() * 60;
				var thumby = _thumb0.CurrentPos.Y + _sketchArea.TextPtUnitScaledY() * 30;
				_numericalInput.NumericalInputThumb = new InteractiveSketchArea.SceneThumb(numberInputPanel, thumbx, thumby, true, true);
				_numericalInput.NumericalInputThumb.SetCursor(Cursors.Arrow);
				// Snapping is turned off for the input thumb so the panel stays where it is
				// placed.
				_numericalInput.NumericalInputThumb.IgnoreSnapPoints = true; // Numeric input positions must be always finely on target.
				_sketchArea.AddSceneThumb(_numericalInput.NumericalInputThumb);
			}

			public event EventHandler<CloseEventArgs> OnNumericalModification;

			private void RaiseNumericalModificationEvent(CloseEventArgs eventArgs) {
				OnNumericalModification?.Invoke(this, eventArgs);
			}

			// Invoked when the stretch triangle of thumb0 is dragged
			public void OnStretchMoveStartedAtStart(object sender, InteractiveSketchArea.SceneThumbMoveEventArgs e) {
				TerminateNumericalInput();

				// Snap points are the intersections of the unbounded line with edges and help
				// lines, so a stretch can only snap to points that keep the line's direction.
				_parentLinePreview.CreateSnapPointsInLineDirection(
					new Line2D(_thumb0.CurrentPos, _thumb1.CurrentPos));
			}

			public void OnStretchMoveAtStart(object sender, InteractiveSketchArea.SceneThumbMoveEventArgs e) {
				Stretch(_thumb0, _thumb1, new Point2D(e.NewX, e.NewY), 0 /*start*/, final: false);
			}

			public void OnStretchMoveCompletedAtStart(object sender, InteractiveSketchArea.SceneThumbMoveEventArgs e) {
				// The completed drag uses the snapped object position, not the raw cursor, so the
				// end lands exactly on a snap point created at drag start.
				Stretch(_thumb0, _thumb1, new Point2D(e.SnappedObjectX, e.SnappedObjectY), 0 /*start*/, final: true);
			}

			// Invoked when the stretch triangle of thumb1 is dragged
			public void OnStretchMoveStartedAtEnd(object sender, InteractiveSketchArea.SceneThumbMoveEventArgs e) {
				TerminateNumericalInput();

				// The line is built from thumb1 to thumb0 here; an unbounded intersection gives
				// the same points either way, only the direction is reversed.
				_parentLinePreview.CreateSnapPointsInLineDirection(
					new Line2D(_thumb1.CurrentPos, _thumb0.CurrentPos));
			}

			public void OnStretchMoveAtEnd(object sender, InteractiveSketchArea.SceneThumbMoveEventArgs e) {
				Stretch(_thumb0, _thumb1, new Point2D(e.NewX, e.NewY), 1 /*end*/, final: false);
			}

			public void OnStretchMoveCompletedAtEnd(object sender, InteractiveSketchArea.SceneThumbMoveEventArgs e) {
				Stretch(_thumb0, _thumb1, new Point2D(e.SnappedObjectX, e.SnappedObjectY), 1 /*end*/, final: true);
			}

			public void OnStretchThumbClickAtStart(object sender, RoutedEventArgs e) {
				ThumbMoveClicked(sender as InteractiveSketchArea.SceneThumb, startTag);
			}
			public void OnStretchThumbClickAtEnd(object sender, RoutedEventArgs e) {
				ThumbMoveClicked(sender as InteractiveSketchArea.SceneThumb, endTag);
			}

			/// <summary>
			/// Lengthens/shortens the line from either end.
			/// </summary>
			protected void Stretch(InteractiveSketchArea.SceneThumb thumb0, InteractiveSketchArea.SceneThumb thumb1, Point2D p, int location, bool final = false) {
				var la = new Line2D(thumb0.CurrentPos, thumb1.CurrentPos);
				// Signed distance of p projected onto the line, measured from thumb0; negative
				// values lie behind the start, so dragging past the start extends the line
				// backwards.
				var distToLocation = p.DropPerpendicular(la);

				// Moves below 1e-5 are skipped while dragging to avoid needless redraws, but the
				// final call always applies so the snapped drop position is taken even when it
				// equals the current one.
				if ((System.Math.Abs(distToLocation) > 1e-5) || final) {
					var vec = la.Direction.Scaled(distToLocation);
					if (location == 0) {
						thumb0.CurrentPos = thumb0.CurrentPos.Moved(vec);
					}
					else {
						// The stretched end is placed from thumb0 along the direction, not from
						// thumb1, because the projection distance is measured from the line start;
						// e.g. thumb0 at (0,0), thumb1 at (4,0) and p at (6,1) give distance 6, so
						// thumb1 lands at (6,0).
						thumb1.CurrentPos = thumb0.CurrentPos.Moved(vec);
					}

					_sketchArea.DrawPreview(null);
				}
			}

			/// <summary>
			/// Normally called in the dragstart event handler
			/// </summary>
			public void OnAnyThumbDragStarted(object sender, InteractiveSketchArea.SceneThumbMoveEventArgs e) {
				TerminateNumericalInput();
			}

			public void OnLateralThumbMove(object sender, InteractiveSketchArea.SceneThumbMoveEventArgs e) {
				// Zero-delta moves are ignored so a click on the lateral thumb does not shift the
				// line before the click handler opens the numerical input.
				if (System.Math.Abs(e.DeltaX) < 1e-5 && System.Math.Abs(e.DeltaY) < 1e-5) {
					// prevent to invoke MoveLateral method in case the cursor corresponds to a zero delta movement.
					return;
				}
				MoveLateral(new Point2D(e.NewX, e.NewY), final: false);
			}
			public void OnLateralThumbDragCompleted(object sender, InteractiveSketchArea.SceneThumbMoveEventArgs e) {
				MoveLateral(new Point2D(e.SnappedObjectX, e.SnappedObjectY), final: true);
			}
			public void OnLateralThumbMoveClick(object sender, RoutedEventArgs e) {
				ThumbMoveClicked(sender as InteractiveSketchArea.SceneThumb, midTag);
			}

			/// <summary>
			/// Shows the numerical input for the clicked gadget thumb.
			/// </summary>
			protected void ThumbMoveClicked(InteractiveSketchArea.SceneThumb clickedThumb, string idTag) {
				if (clickedThumb is null) {
					return;
				}

				// Early checks and behavior dependent on whether numerical input already activated
				if (_numericalInput.IsActive) {
					// Clicking the same gadget again only moves the open panel; a different gadget
					// switches the tag and keeps the typed value, since CurrentValue is not reset
					// here.
					if (string.Compare(_numericalInput.NumericalInputCtrl.Tag as string, idTag) == 0) {
						// Panel already active, only update its position.
						UpdateNumericalInputPosition();
						return;
					}
					// Focusing the new thumb takes focus away from the input box; when it loses
					// focus the pending value is finalized under its old tag before the tag is
					// switched.
					clickedThumb.Focus();
				}
				if (!_numericalInput.IsInitialized) {
					InitializeNumericalInput();
				}
				else {
					// Reset from previous deactivation.
					_numericalInput.NumericalInputThumb.Visibility = Visibility.Visible;
				}

				// The action panel is hidden while numerical input is active; finalizing or
				// terminating the input shows it again.
				_parentLinePreview._actionPanel.Visibility = Visibility.Collapsed;
				_numericalInput.NumericalInputCtrl.Tag = idTag;
				_numericalInput.IsActive = true;
				_numericalInput.AccordingThumb = clickedThumb;

				// Show only the label that matches the clicked gadget.
				switch (idTag) {
					case midTag:
						_numericalInput.StretchLabel.Visibility = Visibility.Collapsed;
						_numericalInput.LateralMoveLabel.Visibility = Visibility.Visible;
						break;
					case startTag:
					case endTag:
						_numericalInput.StretchLabel.Visibility = Visibility.Visible;
						_numericalInput.LateralMoveLabel.Visibility = Visibility.Collapsed;
						break;
					default:
						break;
				}
				// Refresh 
				_numericalInput.NumericalInputCtrl.OnCurrentValueChanged -= OnNumericalInputCtrlValueChanged;
				_numericalInput.NumericalInputCtrl.OnCurrentValueChanged += OnNumericalInputCtrlValueChanged;
				_numericalInput.NumericalInputCtrl.LostFocus -= OnNumericalInputCtrlLostFocus;
				_numericalInput.NumericalInputCtrl.LostFocus += OnNumericalInputCtrlLostFocus;
				_numericalInput.FinishButton.Click -= OnFinalizeButtonClick;
				_numericalInput.FinishButton.Click += OnFinalizeButtonClick;

				// Focus the input's textbox so that the user can type directly.
				if (_numericalInput.NumericalInputCtrl.IsLoaded) {
					_numericalInput.NumericalInputCtrl.FocusTextBox();
				}
				else {
					_numericalInput.NumericalInputCtrl.Loaded += OnNumericalInputCtrl_Loaded;
				}
				UpdateNumericalInputPosition();
			}

			private void MoveLateral(Point2D p, bool final) {
				var line = new Line2D(_thumb0.CurrentPos, _thumb1.CurrentPos);
				var normDir = line.Direction.Orthogonal();
				// The lateral helper line starts at thumb0 and runs along the normal, so
				// projecting p onto it gives the signed sideways offset; e.g. a line along +X with
				// normal +Y and p at (3,2) gives an offset of 2.
				var lateral = new Line2D(_thumb0.CurrentPos.X, _thumb0.CurrentPos.Y, _thumb0.CurrentPos.X + normDir.X, _thumb0.CurrentPos.Y + normDir.Y);
				var distToLateral = p.DropPerpendicular(lateral);
				if ((System.Math.Abs(distToLateral) > 1e-5) || final) {
					var vec = lateral.Direction.Scaled(distToLateral);
					// Both thumbs move by the same vector, so length and direction stay unchanged
					// and only the sideways position shifts.
					_thumb0.CurrentPos = _thumb0.CurrentPos.Moved(vec);
					_thumb1.CurrentPos = _thumb1.CurrentPos.Moved(vec);
					_sketchArea.DrawPreview(null);
				}
			}

			private void OnNumericalInputCtrl_Loaded(object sender, RoutedEventArgs e) {
				_numericalInput.NumericalInputCtrl.FocusTextBox();
				_numericalInput.NumericalInputCtrl.Loaded -= OnNumericalInputCtrl_Loaded;
			}

			private void OnNumericalInputCtrlLostFocus(object sender, RoutedEventArgs e) {
				FinalizeNumericalInput();
			}

			private void OnFinalizeButtonClick(object sender, RoutedEventArgs e) {
				FinalizeNumericalInput();
			}

			private void FinalizeNumericalInput() {
				_numericalInput.NumericalInputThumb.Visibility = Visibility.Collapsed;
				_parentLinePreview._actionPanel.Visibility = Visibility.Visible;
				_numericalInput.IsActive = false;
				_numericalInput.AccordingThumb = null;

				var value = _numericalInput.NumericalInputCtrl.CurrentValue;
				// Values within 1e-5 of zero count as no change; the event is then still raised,
				// but with OK set to false.
				var distChanged = (System.Math.Abs(value) > 1e-5);
				if (distChanged) {
					var line = new Line2D(_thumb0.CurrentPos, _thumb1.CurrentPos);
					switch (_numericalInput.NumericalInputCtrl.Tag as string) {
						case midTag:
							var shift = line.Direction.Orthogonal().Scaled(value);
							// The target point is the start shifted by the value along the normal,
							// so MoveLateral moves the whole line exactly that distance sideways.
							MoveLateral(new Point2D(line.Start.X + shift.X, line.Start.Y + shift.Y), final: true);
							break;
						case startTag:
							// TrimStart with the negated value extends the start by a positive
							// value; e.g. a value of 0.5 moves the start 0.5 units away from the
							// end along the line.
							line.TrimStart(-value);
							Stretch(_thumb0, _thumb1, line.GetEndPoint(0), 0, final: true);
							break;
						case endTag:
							line.TrimEnd(-value);
							Stretch(_thumb0, _thumb1, line.GetEndPoint(1), 1, final: true);
							break;
					}
				}
				// The value is reset only after it has been applied, so the next opening of the
				// input starts again from zero.
				_numericalInput.NumericalInputCtrl.CurrentValue = 0;
				_numericalInput.NumericalInputCtrl.OnCurrentValueChanged -= OnNumericalInputCtrlValueChanged;
				_numericalInput.NumericalInputCtrl.LostFocus -= OnNumericalInputCtrlLostFocus;
				_numericalInput.FinishButton.Click -= OnFinalizeButtonClick;
				// The preview geometries are dropped so Draw does not recreate them after the
				// numerical edit has ended.
				_parentLinePreview._previewMovedLineGeometry = null;
				_parentLinePreview.PreviewSpotOff();
				_sketchArea.DrawPreview(null);

				// Raised last, after the thumbs have moved, so handlers see the final points; the
				// parent's handler blocks the UI thread for 150 ms.
				RaiseNumericalModificationEvent(new CloseEventArgs(distChanged, _thumb0.CurrentPos, _thumb1.CurrentPos));
			}

			private void OnNumericalInputCtrlValueChanged(object sender, SlidedNumBox.CurrentValueChanged e) {
				// update preview
				var line = new Line2D(_thumb0.CurrentPos, _thumb1.CurrentPos);
				var II_0 = line.GetEndPoint(0);
				var II_1 = line.GetEndPoint(1);
				var AbsDelta = e.NewValue;

				switch ((sender as SlidedNumBox).Tag as string) {
					case midTag:
						var shift = line.Direction.Orthogonal().Scaled(AbsDelta);
						II_0.X += shift.X; II_0.Y += shift.Y;
						II_1.X += shift.X; II_1.Y += shift.Y;
						_parentLinePreview.UpdatePreviewLine(II_0, II_1);
						break;
					case startTag:
						line.TrimStart(-AbsDelta);
						_parentLinePreview.UpdatePreviewSpot(line.Start);
						break;
					case endTag:
						// Growing the length keeps the start fixed and moves the end, which
						// matches TrimEnd(-value) applied on finalize.
						line.Length += AbsDelta;
						_parentLinePreview.UpdatePreviewSpot(line.GetEndPoint(1));
						break;
				}
			}

			public void UpdateNumericalInputPosition() {
				if (_numericalInput.IsActive && _numericalInput.AccordingThumb != null) {
					// Update position
					//
					// Calculate the size of the input panel we just informed is active.
					var panelWidth = _sketchArea.UIToModelDeltaX(_numericalInput.NumericalInputCtrl.ActualWidth) * 0.5;
					var panelHeight = _sketchArea.UIToModelDeltaX(_numericalInput.NumericalInputCtrl.ActualHeight) * 0.5;

					var thumbX = _numericalInput.AccordingThumb.CurrentPos.X;
					// The panel is placed below the thumb by three thumb heights plus half its own
					// height; the value is in model units, converted with the X scale.
					var thumbY = _numericalInput.AccordingThumb.CurrentPos.Y + _sketchArea.UIToModelDeltaX(3.0 * _thumb0.ActualHeight) + panelHeight;

					// Left / Right position according to thumb index
					switch (_numericalInput.NumericalInputCtrl.Tag) {
						case startTag:
							thumbX -= panelWidth;
							break;
						case endTag:
							thumbX += panelWidth;
							break;
						case midTag:
							thumbX -= 1.4 * panelWidth;
							break;
					}

					// Keep panel visible if thumb it lying in a wrong position
					if (thumbX - panelWidth < _sketchArea.RegionMinX) {
						thumbX = _sketchArea.RegionMinX + panelWidth;
					}
					else
				  if (thumbX + panelWidth > _sketchArea.RegionMaxX) {
						thumbX = _sketchArea.RegionMaxX - panelWidth;
					}

					if (thumbY - panelHeight < _sketchArea.RegionMinY) {
						thumbY = _sketchArea.RegionMinY + panelHeight;
					}
					else
				  if (thumbY + panelHeight > _sketchArea.RegionMaxY) {
						thumbY = _sketchArea.RegionMaxY - panelHeight;
					}

					_numericalInput.NumericalInputThumb.CurrentPos = new Point2D(thumbX, thumbY);
				}
			}

			/// <summary>
			/// Closes the input without applying its value, e.g. when a drag starts; does nothing
			/// when no input is open.
			/// </summary>
			public void TerminateNumericalInput() {
				if (!_numericalInput.IsActive) {
					return;
				}
				_numericalInput.IsActive = false;
				_numericalInput.NumericalInputThumb.Visibility = Visibility.Collapsed;
				_parentLinePreview._actionPanel.Visibility = Visibility.Visible;
				// cleanup for next time
				_numericalInput.AccordingThumb = null;
				_numericalInput.NumericalInputCtrl.OnCurrentValueChanged -= OnNumericalInputCtrlValueChanged;
				_numericalInput.NumericalInputCtrl.LostFocus -= OnNumericalInputCtrlLostFocus;
				_numericalInput.FinishButton.Click -= OnFinalizeButtonClick;
				_numericalInput.NumericalInputCtrl.CurrentValue = 0;
				// reset states
				_parentLinePreview._previewMovedLineGeometry = null;
				_parentLinePreview.PreviewSpotOff();
			}
		} // class LineModificationAgent.
	} // class SketchConstructionLine
} // namespace BrareRio.WPF.Sketch
