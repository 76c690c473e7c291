/*
 * Draws the temporary previews of a cross-section editing dialog, checks its reinforcement on OK,
 * and runs the interactive placing of point and line reinforcement. The previews are a selection
 * rectangle and circles for rebar positions, and they are rebuilt when the sketch area's scale
 * changes. Placing runs as a chain of events. A Start method opens a SketchPreviewGeometry that
 * takes one or two clicks. Its OnClose handler replaces it with a construction point or line
 * preview, whose own OnClose handler builds a specification from LastSession defaults and opens an
 * EditPlacementThumb. Each handler first unsubscribes itself and clears the preview field. OK
 * confirms any pending thumb or preview, then checks materials, containment and overlaps before
 * copying _placements keys into Data.RebarPlacings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BrareRio.WPF;
using BrareRio.WPF.Math.Geo;
using BrareRio.WPF.Sketch;
using Point = System.Windows.Point;
using Path = System.Windows.Shapes.Path;

namespace BrareRio.Analysis.UI
{
    public partial class CrossSectionEditDlg
    {
        /// <summary>
        /// Keeps a single Rectangle for _selectionBox and resizes and moves the existing one
        /// instead of allocating a new one each redraw. The screen origin is taken from the model
        /// corner (MinX, MaxY), and Math.Abs keeps both sizes non-negative whatever sign the scaled
        /// deltas have.
        /// </summary>
        private void RedrawSelectionBoxPreview()
        {
            if (_selectionBox == null)
            {
                // With no box, only the cached shape reference is dropped, so the next box gets a
                // fresh rectangle.
                _selectionBoxPreview = null;
                return;
            }

            if (_selectionBoxPreview == null)
            {
                _selectionBoxPreview = new Rectangle
                {
                    Width = Math.Abs(CrossSectionSketchArea.ScaledDX(_selectionBox.Width)),
                    Height = Math.Abs(CrossSectionSketchArea.ScaledDY(_selectionBox.Height)),
                    UseLayoutRounding = true,
                    Fill = new SolidColorBrush(new Color { A = 40, R = 0, G = 173, B = 238 }),
                    Stroke = Brushes.Blue,
                    StrokeThickness = 1.0 * ResolutionAdapter.Instance.DpiFactor,
                    StrokeDashArray = SketchArea.GetStrokeDashArrayPreset(SketchArea.StrokeDashArrayPreset.DashDot),
                    RenderTransform = new TranslateTransform(CrossSectionSketchArea.ScaledX(_selectionBox.MinX), CrossSectionSketchArea.ScaledY(_selectionBox.MaxY)),
                };
            }
            else
            {
                _selectionBoxPreview.Width = Math.Abs(CrossSectionSketchArea.ScaledDX(_selectionBox.Width));
                _selectionBoxPreview.Height = Math.Abs(CrossSectionSketchArea.ScaledDY(_selectionBox.Height));
                _selectionBoxPreview.RenderTransform = new TranslateTransform(CrossSectionSketchArea.ScaledX(_selectionBox.MinX), CrossSectionSketchArea.ScaledY(_selectionBox.MaxY));
            }

            // Runs for both new and reused rectangles, so each call hands the current shape to the
            // sketch area.
            CrossSectionSketchArea.DrawPreviewShape(_selectionBoxPreview);
        }

        /// <summary>
        /// Clears the caller's list in place, so holders of the same list instance see the rebuilt
        /// content. Each rebar spot becomes a circle at its scaled centre with radius
        /// ScaledDX(d/2); for example, d = 0.012 gives a model radius of 0.006. Only the horizontal
        /// scale sizes the circle. The scale is recorded at the end so PreviewScaleChanged can tell
        /// when this geometry is stale.
        /// </summary>
        private void CreateRebarPreview(List<Path> geometryGroup, IEnumerable<RebarPlacingSpecification> placements)
        {
            geometryGroup.Clear();
            foreach (RebarPlacingSpecification pl in placements)
            {
                RebarSpot[] rebarSpots = pl.CalculateRebarSpots(ReinforcementPolicies);
                // Placements that yield no spots (null or empty) add nothing to the preview.
                if (rebarSpots == null || rebarSpots.Length == 0) continue;
                Color color = new Color { A = 40, R = 0, G = 173, B = 238 };
                double strokeThickness = 1.0 * ResolutionAdapter.Instance.DpiFactor;
                foreach (RebarSpot spot in rebarSpots)
                {
                    double ux = CrossSectionSketchArea.ScaledX(spot.x);
                    double uy = CrossSectionSketchArea.ScaledY(spot.y);
                    double ur = CrossSectionSketchArea.ScaledDX(spot.d * 0.5);
                    geometryGroup.Add(new Path
                    {
                        Data = new EllipseGeometry(new Point(ux, uy), ur, ur),
                        Fill = new SolidColorBrush(color),
                        Stroke = Brushes.Blue,
                        StrokeThickness = strokeThickness,
                    });
                }
            }
            // Snapshot of where model (0,0) lands on screen and how large one model unit is,
            // compared later by PreviewScaleChanged.
            _currentScaledOrigin = new Point(CrossSectionSketchArea.ScaledX(0.0), CrossSectionSketchArea.ScaledY(0.0));
            _currentScaledUnit = new Point(CrossSectionSketchArea.ScaledDX(1.0), CrossSectionSketchArea.ScaledDY(1.0));
        }

        /// <summary>
        /// Maps model origin and unit size again and compares them with the snapshot from the last
        /// CreateRebarPreview. A pan moves the origin and a zoom changes the unit, so either one
        /// returns true once any component differs by more than 1e-7.
        /// </summary>
        private bool PreviewScaleChanged()
        {
            Point og = new Point(CrossSectionSketchArea.ScaledX(0.0), CrossSectionSketchArea.ScaledY(0.0));
            Point un = new Point(CrossSectionSketchArea.ScaledDX(1.0), CrossSectionSketchArea.ScaledDY(1.0));
            return Math.Abs(og.X - _currentScaledOrigin.X) > 1e-7 || Math.Abs(og.Y - _currentScaledOrigin.Y) > 1e-7
                || Math.Abs(un.X - _currentScaledUnit.X) > 1e-7 || Math.Abs(un.Y - _currentScaledUnit.Y) > 1e-7;
        }

        /// <summary>
        /// Lazily builds the selected-rebar preview. The first access creates the paths and draws
        /// each of them. Later accesses rebuild the same list only when the view scale has moved
        /// since the last build.
        /// </summary>
        private List<Path> SelectedPreviewGeometry
        {
            get
            {
                if(_selectedPreviewGeometry == null)
                {
                    _selectedPreviewGeometry = new List<Path>();
                    CreateRebarPreview(_selectedPreviewGeometry, _selectedPlacements);
                    _selectedPreviewGeometry.ForEach(g => CrossSectionSketchArea.DrawPreviewShape(g));
                } 
                else
                {
                    if (PreviewScaleChanged()) CreateRebarPreview(_selectedPreviewGeometry, _selectedPlacements);
                }
                return _selectedPreviewGeometry;
            }
        } 

        /// <summary>
        /// Clearing the cache forces the getter down its first-build branch, so the preview
        /// reflects the current _selectedPlacements.
        /// </summary>
        private List<Path> CreatePreviewGeometryOfSelection()
        {
            _selectedPreviewGeometry = null;
            return SelectedPreviewGeometry;
        }

        /// <summary>
        /// The redraw event carries no position, so the current mouse position relative to the
        /// sketch area stands in as the moving corner.
        /// </summary>
        private void RedrawSelectionBox(object sender, SketchArea.RedrawEventArgs e)
        {
            DrawSelectionBox(Mouse.GetPosition(CrossSectionSketchArea));
        }

        /// <summary>
        /// Converts the screen point to model coordinates and spans the box from
        /// _areaSelectionStartPos to it. An existing RectangleGeometry is only updated. On first
        /// creation, the drawing style is set once: green for a right-to-left drag, blue otherwise.
        /// Any other non-null geometry in the field is left as it is.
        /// </summary>
        private void DrawSelectionBox(Point toPoint)
        {
            var toPos = CrossSectionSketchArea.UIToModelXY(toPoint);

            if (_selectionBoxGeometry is RectangleGeometry selectionBoxRect)
            {
                // Rect(Point, Point) builds the smallest rectangle holding both corners, so a drag
                // in any direction gives a non-negative width and height.
                selectionBoxRect.Rect = new System.Windows.Rect(_areaSelectionStartPos.ToPoint(), toPos.ToPoint());
            }
            else if (_selectionBoxGeometry == null)
            {
                _selectionBoxGeometry = new RectangleGeometry(new System.Windows.Rect(_areaSelectionStartPos.ToPoint(), toPos.ToPoint()));
                if (_isRightToLeftSelection)
                {
                    CrossSectionSketchArea.CurrentDrawingFill = new SolidColorBrush(new Color { A = 40, R = 0x22, G = 0x8b, B = 0x22 });
                    CrossSectionSketchArea.CurrentDrawingStroke = Brushes.Green;
                }
                else
                {
                    CrossSectionSketchArea.CurrentDrawingFill = new SolidColorBrush(new Color { A = 40, R = 0, G = 173, B = 238 });
                    CrossSectionSketchArea.CurrentDrawingStroke = Brushes.Blue;
                }
                CrossSectionSketchArea.CurrentDrawingStrokeThickness = 1.0 * ResolutionAdapter.Instance.DpiFactor;
                CrossSectionSketchArea.CurrentDrawingStrokeDashArray = SketchArea.GetStrokeDashArrayPreset(SketchArea.StrokeDashArrayPreset.DashDot);

                CrossSectionSketchArea.DrawPreviewGeometry(_selectionBoxGeometry);
            }
        }

        /// <summary>
        /// Sets the visible region to the cross-section bounding box plus a margin. The margin is
        /// half of the larger extent, capped at 0.3. For example, a 0.4 x 1.0 box gives 0.5, capped
        /// to 0.3, while a 0.2 x 0.3 box gives 0.15. With a null processor the region is left
        /// unchanged.
        /// </summary>
        private void FitCrossSectionToArea(CrossSectionDataProcessor csdp, SketchArea csSketchArea)
        {
            if (csdp != null)
            {
                var bb = csdp.GetBoundingBox();
                double sizeLimit = 0.5 * Math.Max(bb.MaxX - bb.MinX, bb.MaxY - bb.MinY);
                sizeLimit = Math.Min(sizeLimit, 0.3);

                bb.Extend(sizeLimit);
                csSketchArea.Region = new SketchArea.MinMaxValues(bb.MinX, bb.MinY, bb.MaxX, bb.MaxY);
            }
        }

        /// <summary>
        /// A pending thumb edit or placing preview is confirmed first, so its result is part of
        /// _placements before validation runs. An active thumb takes precedence over the line
        /// preview.
        /// </summary>
        private void OnDialogOKBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_editPlacementThumb != null && _editPlacementThumb.IsActive)
            {
                _editPlacementThumb.Confirm();
            }
            else if (_placingLinePreview != null)
            {
                _placingLinePreview.Confirm();
            }
            InvokeAction(null);

            PublicResources pr = PublicResources.Instance;
            LocalResources lr = LocalResources.Instance;

            CrossSectionEditDlgData data = DataContext as CrossSectionEditDlgData;
            if (data != null)
            {
                // Material ids must be positive. The reinforcement material is required only when
                // reinforcement is enabled. If DataContext is not CrossSectionEditDlgData, this
                // check is skipped entirely.
                bool valid = data.MaterialId > 0;
                if (DlgLogic.ReinforcementAbility)
                {
                    valid &= data.ReinforcementMaterialId > 0;
                }

                if (!valid)
                {
                    Window dlg = new WarningBox(pr.GetString("STR_ERROR"),
                        lr.GetString("ERROR_MATERIAL_NOT_DEFINED") + "\n" +
                        lr.GetString("ERROR_CROSS_SECTION_CANT_BE_STORED"), false);
                    dlg.Owner = this;
                    dlg.ShowDialog();
                    // Returning without setting DialogResult keeps the dialog open so the user can
                    // correct the data.
                    return;
                }
            }

            if (DlgLogic.ReinforcementAbility)
            {
                // Only bar centres are tested against the outline polygon, so a bar whose circle
                // crosses the edge still passes if its centre is inside. The first centre outside
                // stops validation with a warning.
                Polygon2D outline = Polygon2D.Create(_csdp.GetOutlinePoints());

                // Spots from every placement are gathered here, so the collision check below also
                // compares bars from different placements.
                var allbars = new List<RebarSpot>();
                foreach (RebarPlacingSpecification pl in _placements.Keys)
                {
                    RebarSpot[] rebarSpots = pl.CalculateRebarSpots(ReinforcementPolicies);
                    if (rebarSpots != null)
                    {
                        allbars.AddRange(rebarSpots);
                        foreach(RebarSpot spot in rebarSpots)
                        {
                            if (!outline.Encloses(new Point2D(spot.x, spot.y)))
                            {
                                Window dlg = new WarningBox(pr.GetString("STR_ERROR"),
                                    lr.GetString("ERROR_REBARS_OUTSIDE_CROSS_SECTION") + "\n"
                                    + lr.GetString("ERROR_CROSS_SECTION_CANT_BE_STORED"), false);
                                dlg.Owner = this;
                                dlg.ShowDialog();
                                return;
                            }
                        }
                    }
                }

                if (!CheckCollisions(allbars))
                {
                    Window dlg = new WarningBox(pr.GetString("STR_ERROR"),
                        lr.GetString("ERROR_COLLISIONS_BETWEEN_REBARS") + "\n" +
                        lr.GetString("ERROR_CROSS_SECTION_CANT_BE_STORED"), false);
                    dlg.Owner = this;
                    dlg.ShowDialog();
                    return;
                }
            }

            // The stored placings are replaced wholesale by the keys of _placements. Setting
            // DialogResult then closes the window when it was shown with ShowDialog.
            this.Data.RebarPlacings.Clear();
            this.Data.RebarPlacings.AddRange(_placements.Keys);
            _abortClosing = false;
            DialogResult = true;
        }

        /// <summary>
        /// AskCancelClose returning true means the user chose to stay. The event is then marked
        /// handled, and the dialog neither sets a result nor closes.
        /// </summary>
        private void OnDialogCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            InvokeAction(null);
            _abortClosing = AskCancelClose();
            if (_abortClosing == true)
            {
                e.Handled = true;
                return;
            }

            DialogResult = false;
            Close();
        }

        private void OnHelpBtn_Click(object sender, RoutedEventArgs e)
        {
            // With no help viewer registered, the null-conditional call does nothing.
            LocalResources.Instance.HelpPageViewer?.Invoke("cmdref/mapping/section_editor.html");
        }

        /// <summary>
        /// Marks the command handled before opening the same help page as the help button, so the
        /// routed command stops here.
        /// </summary>
        private void OnHelpCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            LocalResources.Instance.HelpPageViewer?.Invoke("cmdref/mapping/section_editor.html");
        }

        /// <summary>
        /// Pairwise test over all bars, O(n²). It returns false as soon as any two circles touch or
        /// overlap, measured as centre distance minus the mean of both diameters falling below
        /// 1e-5. For example, two 0.012 bars 0.012 apart give 0, a collision, while 0.02 apart
        /// gives 0.008, which is allowed. Zero or one bar returns true.
        /// </summary>
        private bool CheckCollisions(IEnumerable<RebarSpot> allbars)
        {
            var cnt = allbars.Count();
            if (cnt > 1)
            {
                RebarSpot[] all = allbars.ToArray();
                // The outer loop stops at the second-to-last bar because its inner loop starts at
                // i+1, so each unordered pair is compared once.
                for(int i = 0, j = cnt-1; i < j; i++)
                {
                    RebarSpot s1 = all[i];
                    for (int k = i+1; k < cnt; k++)
                    {
                        RebarSpot s2 = all[k];
                        double dx = s1.x - s2.x;
                        double dy = s1.y - s2.y;
                        double d = Math.Sqrt(dx*dx + dy*dy);

                        var check = d - (s1.d + s2.d) * 0.5;
                        if(check < 1e-5)
                        {
                            return false;
                        }
                    }
                }
            }
            
            return true;

        } 
        private Point3D ConvertDWGPointTo3D(Point p)
        {
            return _csdp.ConvertDWGPointTo3D(p);
        }

        /// <summary>
        /// Locks selection, prepares snap points and opens a one-click input.
        /// CreatePointReinforcement receives the result when that input closes.
        /// </summary>
        private void StartCreatePointReinforcement()
        {
            EditLock = new SelectionLock();
            CreateSnapPoints();
            CrossSectionSketchArea.DrawPreview();
            _placingPreviewGeometry = new SketchPreviewGeometry(
                CrossSectionSketchArea, _csdp.GetOutlineEdges(), _auxiliaryLines, null);

            _placingPreviewGeometry.OnClose += CreatePointReinforcement;
            _placingPreviewGeometry.AddPrompt(LocalResources.Instance.GetString("CS_DLG_POINT_REINF_POINT"));

            // 1 point to be confirmed
            _placingPreviewGeometry.StartInput(1);
        }

        /// <summary>
        /// The handler detaches and clears _placingPreviewGeometry before anything else, so a
        /// repeated close cannot reach it. A cancel or a wrong point count clears the auxiliary
        /// lines and ends the command.
        /// </summary>
        private void CreatePointReinforcement(object sender, SketchPreviewGeometry.CloseEventArgs e)
        {
            _placingPreviewGeometry.OnClose -= CreatePointReinforcement;
            _placingPreviewGeometry = null;
            if (!e.OK || e.DefintionPoints.Count != 1)
            {
                ClearAuxiliaryLines();
                InvokeAction(null);
                return;
            }

            CreateSnapPoints();
            // Stored in _placingLinePreview so the OK button can confirm it while the user is
            // still adjusting the point.
            _placingLinePreview = new SketchConstructionPoint(CrossSectionSketchArea, e.DefintionPoints[0], _csdp.GetOutlineEdges(), _auxiliaryLines);
            _placingLinePreview.OnClose += PointReinforcementPreview_OnCloseEvent;
            CrossSectionSketchArea.DrawPreview();
        }

        private void PointReinforcementPreview_OnCloseEvent(object sender, SketchConstructionLine.CloseEventArgs e)
        {
            // The point and a snapshot are read before the field is cleared. The snapshot lets
            // CreatePlacingPointPreview resume from the same construction state next time. A
            // preview that is not a SketchConstructionPoint yields the default point.
            Point2D placingPoint = (_placingLinePreview as SketchConstructionPoint)?.PlacingPoint ?? default;
            _lastSketchConstructionPoint = (_placingLinePreview as SketchConstructionPoint)?.CreateSnapshot();

            _placingLinePreview.OnClose -= PointReinforcementPreview_OnCloseEvent;
            _placingLinePreview = null;
            ClearAuxiliaryLines();

            if (e.OK)
            {
                // Layer falls back to 0 when LastSession holds a negative value, and diameter
                // falls back to 0.012 when LastSession holds 0.001 or less.
                CdbPointReinforcementSpec pointSpec = new CdbPointReinforcementSpec
                {
                    Location = placingPoint,
                    LayerNumber = LastSession.LayerNumber >= 0 ? LastSession.LayerNumber : 0,
                    Diameter = LastSession.BarDiameter > 0.001 ? LastSession.BarDiameter : 0.012,
                };

                // Edit mode starts and changes to the spec are observed before the thumb opens.
                // The generic OnClose handler receives the finished CdbPointReinforcementSpec.
                DlgLogic.BeginEditMode();
                pointSpec.PropertyChanged += WorkReinforcementSpecification_PropertyChanged;

                EditLock = new SelectionLock();
                _editPlacementThumb = new EditPlacementThumb(CrossSectionSketchArea,
                    new CdbPointReinforcementEditCtrl(pointSpec, ReinforcementPolicies, CreateEdgeAgent(_csdp)),
                    null);
                _editPlacementThumb.OnClose += CreatePlacing_OnClose<CdbPointReinforcementSpec>;
            }
            else
            {
                InvokeAction(null);
            }
        }

        /// <summary>
        /// Starts from the last remembered construction state when one exists; otherwise it starts
        /// at the default Point2D.
        /// </summary>
        private SketchConstructionPoint CreatePlacingPointPreview(InteractiveSketchArea sketchArea, CrossSectionDataProcessor csdp, IEnumerable<Line2D> helplines)
        {
            if (_lastSketchConstructionPoint != null)
            {
                return new SketchConstructionPoint(sketchArea, _lastSketchConstructionPoint,
                    csdp.GetOutlineEdges(), helplines);
            }
            else
            {
                return new SketchConstructionPoint(sketchArea, default(Point2D),
                    csdp.GetOutlineEdges(), helplines);
            }
        }

        /// <summary>
        /// When editing, the remembered construction state is reused only if it fits the given
        /// point. An identical point reuses the whole snapshot. A point that lies exactly on the
        /// remembered line, after projection and re-evaluation, gets a new snapshot whose distance
        /// is its length from the line start over the line length; for example, 0.5 along a 2.0
        /// line gives 0.25. Any other point starts fresh.
        /// </summary>
        private SketchConstructionPoint CreatePlacingPointPreviewForEdit(InteractiveSketchArea sketchArea, Point2D point, CrossSectionDataProcessor csdp, IEnumerable<Line2D> helplines)
        {
            if (_lastSketchConstructionPoint != null)
            {
                if (point == _lastSketchConstructionPoint.Point)
                {
                    return new SketchConstructionPoint(sketchArea, _lastSketchConstructionPoint,
                        csdp.GetOutlineEdges(), helplines);
                }
                else
                {
                    double lastRatio = point.DropPerpendicular(_lastSketchConstructionPoint.LineAB);
                    Point2D calculatedPoint = _lastSketchConstructionPoint.LineAB.GetPoint(lastRatio);
                    // Exact equality after projecting and re-evaluating decides whether the point
                    // lies on the remembered line.
                    if (point == calculatedPoint)
                    {
                        var v = new Vector2D(_lastSketchConstructionPoint.LineAB.Start, point);
                        double distance = v.Length / _lastSketchConstructionPoint.LineAB.Length;
                        var remembList = SketchConstructionPoint.PropertySnapShot.Create(point, _lastSketchConstructionPoint.LineAB,
                            _lastSketchConstructionPoint.IsConstructionLineMode, _lastSketchConstructionPoint.Ratio, distance);
                        return new SketchConstructionPoint(sketchArea, remembList,
                            csdp.GetOutlineEdges(), helplines);
                    }
                    return new SketchConstructionPoint(sketchArea, point,
                        csdp.GetOutlineEdges(), helplines);
                }
            }
            else
            {
                return new SketchConstructionPoint(sketchArea, point,
                    csdp.GetOutlineEdges(), helplines);
            }
        }

        #region étalon - using edge to place bars

        /// <summary>
        /// Same flow as point placing, but the input needs two clicks that define the base line for
        /// the bars.
        /// </summary>
        private void StartCreateLineReinforcement()
        {
            EditLock = new SelectionLock();
            CreateSnapPoints();
            CrossSectionSketchArea.DrawPreview();
            _placingPreviewGeometry = new SketchPreviewGeometry(
                CrossSectionSketchArea, _csdp.GetOutlineEdges(), _auxiliaryLines, null);

            _placingPreviewGeometry.OnClose += CreateLineReinforcement;
            _placingPreviewGeometry.AddPrompt(LocalResources.Instance.GetString("CS_DLG_PROMPT_LINE_REINF_POINTS"));

            // 2 points to be confirmed
            _placingPreviewGeometry.StartInput(2);
        }

        /// <summary>
        /// A cancel or anything other than exactly two points ends the command. Otherwise the two
        /// points become a SketchConstructionLine in _placingLineStyle, which the user can still
        /// adjust.
        /// </summary>
        private void CreateLineReinforcement(object sender, SketchPreviewGeometry.CloseEventArgs e)
        {
            _placingPreviewGeometry.OnClose -= CreateLineReinforcement;
            _placingPreviewGeometry = null;
            if (!e.OK || e.DefintionPoints.Count != 2)
            {
                ClearAuxiliaryLines();
                InvokeAction(null);
                return;
            }

            CreateSnapPoints();
            _placingLinePreview = new SketchConstructionLine(CrossSectionSketchArea,
                new Line2D(e.DefintionPoints[0], e.DefintionPoints[1]), _csdp.GetOutlineEdges(), _auxiliaryLines, _placingLineStyle);
            _placingLinePreview.OnClose += LineReinforcementPreview_OnCloseEvent;
            CrossSectionSketchArea.DrawPreview();
        }

        /// <summary>
        /// Turns the confirmed placing line into a line reinforcement spec, using the same diameter
        /// fallback as the point path.
        /// </summary>
        private void LineReinforcementPreview_OnCloseEvent(object sender, SketchConstructionLine.CloseEventArgs e)
        {
            _placingLinePreview.OnClose -= LineReinforcementPreview_OnCloseEvent;
            _placingLinePreview = null;
            ClearAuxiliaryLines();

            if (e.OK)
            {
                double dia = LastSession.BarDiameter > 0.001 ? LastSession.BarDiameter : 0.012;
                // Lines no longer than two bar diameters are dropped, and the command ends as on
                // cancel.
                if (e.PlacingLine.Length > 2.0 * dia)
                {
                    // The count assumes a 0.15 spacing with at least two bars. For example, a 1.0
                    // line gives (int)6.67 + 1 = 7 bars, and a 0.1 line gives 0 + 1, raised to 2.
                    // A line must already be longer than two diameters to get here.
                    CdbLineReinforcementSpec lineSpec = new CdbLineReinforcementSpec
                    {
                        Line = e.PlacingLine,
                        LayerNumber = LastSession.LayerNumber >= 0 ? LastSession.LayerNumber : 0,
                        Diameter = dia,
                        Count = Math.Max((int)(e.PlacingLine.Length / 0.15) + 1, 2),
                        Spacing = 0.0,
                        Distribution = LastSession.DistributionType,
                        DistributionConstraints = LastSession.FullDistributionConstraints,
                    };
                    // A remembered spacing replaces the default only when it exceeds two
                    // diameters. For example, spacing 0.2 on a 1.0 line gives 5 + 1 = 6 bars.
                    if (LastSession.BarSpacing > 2.0 * dia)
                    {
                        lineSpec.Count = Math.Max((int)(e.PlacingLine.Length / LastSession.BarSpacing) + 1, 2);
                    }

                    // As in the point path, the spec's changes are observed during edit mode, and
                    // the generic OnClose handler receives the CdbLineReinforcementSpec.
                    DlgLogic.BeginEditMode();
                    lineSpec.PropertyChanged += WorkReinforcementSpecification_PropertyChanged;

                    EditLock = new object();
                    _editPlacementThumb = new EditPlacementThumb(CrossSectionSketchArea,
                        new CdbLineReinforcementEditCtrl(lineSpec, ReinforcementPolicies, CreateEdgeAgent(_csdp)),
                        null);
                    _editPlacementThumb.OnClose += CreatePlacing_OnClose<CdbLineReinforcementSpec>;
                }
                else
                {
                    InvokeAction(null);
                }
            }
            else
            {
                InvokeAction(null);
            }
        }

        #endregion 
    }
}
