/*
 * Keeps the rebar placements of a cross-section sketch and runs the interactive work on them. A
 * dictionary maps each placement to its drawn scene objects, and UpdatePreview rebuilds the whole
 * back scene from that dictionary. Snap points and auxiliary lines are built lazily and guarded by
 * dirty flags, which the add, remove and option handlers set. Each edit, move, rotate or option
 * flow follows the same pattern: it sets EditLock, opens a thumb or preview geometry, and
 * subscribes a close handler. That handler unsubscribes itself, releases the lock, re-adds only
 * the placements that validate, redraws and calls InvokeAction(null). A placement being edited or
 * moved is taken out of the dictionary first and is added back only when its close handler runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BrareRio.WPF;
using BrareRio.WPF.Math.Geo;
using BrareRio.WPF.Sketch;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// The members the other parts of the cross-section edit dialog call: placements and their
    /// drawing, snap points, the sidebar styles, mouse and key input, and the move, rotate and
    /// edit actions.
    /// </summary>
    public partial class CrossSectionEditDlg
    {
        /// <summary>Set while an interactive input owns the sketch; clicks then do not pick placements.</summary>
        public object EditLock { get; set; }

        #region Styles
        /// <summary>
        /// The width is computed on the first access and then kept in a static cache, so it
        /// reflects the DPI factor at that moment; with a factor of 1.5 it is 36.
        /// </summary>
        private static double SideBarButtonWidth => _sideBarButtonWidth ?? (_sideBarButtonWidth = 24.0 * ResolutionAdapter.Instance.DpiFactor).Value;

        /// <summary>
        /// The square is 4 smaller than the sidebar button, so a 24-wide button holds a 20 by 20
        /// rectangle.
        /// </summary>
        private static Style ActionBtnRectangleStyle => _actionBtnRectangleStyle ?? (_actionBtnRectangleStyle = RectangleStyle(SideBarButtonWidth - 4.0));

        /// <summary>
        /// The rectangle is the construction-line action button size less 4 pixels scaled by DPI,
        /// so the icon keeps a margin inside the button.
        /// </summary>
        private static Style BtnRectangleStyle => _btnRectangleStyle ?? (_btnRectangleStyle = RectangleStyle(SketchConstructionLine.ActionButtonSize - 4.0 * ResolutionAdapter.Instance.DpiFactor));

        /// <summary>
        /// Built once and shared, this style gives buttons a square size equal to the
        /// construction-line action button size.
        /// </summary>
        private static Style ExtraButtonStyle
        {
            get
            {
                if (_extraButtonStyle == null)
                {
                    _extraButtonStyle = new Style(typeof(Button));
                    _extraButtonStyle.Setters.Add(new Setter(FrameworkElement.WidthProperty, SketchConstructionLine.ActionButtonSize));
                    _extraButtonStyle.Setters.Add(new Setter(FrameworkElement.HeightProperty, SketchConstructionLine.ActionButtonSize));
                }
                return _extraButtonStyle;
            }
        }

        /// <summary>
        /// Gives sidebar header labels bold text, left alignment and 2 units of horizontal padding,
        /// built on first use.
        /// </summary>
        private static Style ActionMenuHeaderLabelStyle
        {
            get
            {
                if (_actionMenuHeaderLabelStyle == null)
                {
                    _actionMenuHeaderLabelStyle = new Style(typeof(Label));
                    _actionMenuHeaderLabelStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(2, 0, 2, 0)));
                    _actionMenuHeaderLabelStyle.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
                    _actionMenuHeaderLabelStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left));
                }
                return _actionMenuHeaderLabelStyle;
            }
        }

        /// <summary>
        /// Gives the header expand button a flat look: right aligned, with no padding or border and
        /// a transparent background.
        /// </summary>
        private static Style ActionMenuHeaderExpandButtonStyle
        {
            get
            {
                if (_actionMenuHeaderExpandButtonStyle == null)
                {
                    _actionMenuHeaderExpandButtonStyle = new Style(typeof(Button));
                    _actionMenuHeaderExpandButtonStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right));
                    _actionMenuHeaderExpandButtonStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
                    _actionMenuHeaderExpandButtonStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
                    _actionMenuHeaderExpandButtonStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
                }
                return _actionMenuHeaderExpandButtonStyle;
            }
        }

        /// <summary>
        /// Each call creates a new square style, and Stretch.Uniform keeps the fill's aspect ratio
        /// inside the square.
        /// </summary>
        private static Style RectangleStyle(double size)
        {
            var style = new Style(typeof(Rectangle));
            style.Setters.Add(new Setter(FrameworkElement.WidthProperty, size));
            style.Setters.Add(new Setter(FrameworkElement.HeightProperty, size));
            style.Setters.Add(new Setter(Shape.StretchProperty, Stretch.Uniform));
            return style;
        }
        #endregion

        #region Placements
        /// <summary>
        /// The dictionary is cleared first, so no placement from earlier data survives;
        /// UpdatePreview then draws everything once.
        /// </summary>
        private void InitPlacements(CrossSectionEditDlgData data)
        {
            _placements.Clear();
            foreach (var placement in data.RebarPlacings)
            {
                _placements[placement] = CreateSceneObjects(placement);
            }
            UpdatePreview();
        }

        /// <summary>
        /// Each bar spot becomes a circle of radius d/2 at (x, y); a spot at (0.1, 0.2) with d =
        /// 0.016 gives a circle of radius 0.008. A null spot list draws nothing.
        /// </summary>
        private SceneObjects CreateSceneObjects(RebarPlacingSpecification placement)
        {
            var group = new GeometryGroup();
            foreach (var spot in placement.CalculateRebarSpots(ReinforcementPolicies) ?? new RebarSpot[0])
            {
                group.Children.Add(new EllipseGeometry(new Point(spot.x, spot.y), 0.5 * spot.d, 0.5 * spot.d));
            }
            return new SceneObjects { Rebar = CrossSectionSketch.CreateRebarSpotsDrawing(group) };
        }

        /// <summary>
        /// Assigning through the indexer replaces an entry that is already present instead of
        /// throwing. It does not redraw, so callers call UpdatePreview afterwards.
        /// </summary>
        private void AddNewPlacement(RebarPlacingSpecification placement)
        {
            _placements[placement] = CreateSceneObjects(placement);
            _isSnapPointsPoolDirty = true;
        }

        /// <summary>
        /// Iterates a snapshot of the sequence and redraws nothing; the caller decides when to call
        /// UpdatePreview.
        /// </summary>
        private void AddNewPlacements(IEnumerable<RebarPlacingSpecification> placements)
        {
            foreach (var placement in placements.ToList())
            {
                AddNewPlacement(placement);
            }
        }

        /// <summary>
        /// Removing a placement that is not present does nothing, but the method still marks the
        /// snap pool dirty and redraws.
        /// </summary>
        private void RemovePlacement(RebarPlacingSpecification placement)
        {
            _placements.Remove(placement);
            _isSnapPointsPoolDirty = true;
            UpdatePreview();
        }

        /// <summary>The list given is left as it is, so callers can add the same placements back.</summary>
        private void RemovePlacements(IEnumerable<RebarPlacingSpecification> placements)
        {
            // The dirty flag and the redraw happen once after the loop, not once per placement.
            foreach (var placement in placements.ToList())
            {
                _placements.Remove(placement);
            }
            _isSnapPointsPoolDirty = true;
            UpdatePreview();
        }

        /// <summary>Redraws the section with one drawing per placement.</summary>
        private void UpdatePreview()
        {
            // Each redraw starts from a fresh outline drawing, so a placement that has left the
            // dictionary disappears from the picture.
            var scene = CrossSectionSketch.CreateCrossSectionDrawing(_csdp, null, _csDrawingOptions);
            foreach (var placement in _placements)
            {
                // Each placement's drawing is rebuilt from its current spots, so property changes
                // show up without a separate refresh step.
                placement.Value.Rebar = CreateSceneObjects(placement.Key).Rebar;
                scene.Add(placement.Value.Rebar as SketchArea.SceneElement);
            }
            CrossSectionSketchArea.BackScene = scene;
            CrossSectionSketchArea.DrawPreview();
            // The reinforcement info is refreshed on every redraw, so it follows each add, remove
            // and edit.
            DlgLogic.UpdateReinforcementInfo();
        }

        /// <summary>The placement with a bar at p (within the bar or a few pixels of it), or null.</summary>
        private RebarPlacingSpecification HitPlacement(Point2D p)
        {
            // Converts 4 pixels, scaled by DPI, into model units. Abs keeps the tolerance positive
            // whatever sign the conversion returns.
            double tolerance = Math.Abs(CrossSectionSketchArea.UIToModelDeltaX(4.0 * ResolutionAdapter.Instance.DpiFactor));
            foreach (var placement in _placements.Keys)
            {
                foreach (var spot in placement.CalculateRebarSpots(ReinforcementPolicies) ?? new RebarSpot[0])
                {
                    // A click hits if it lies within the larger of the bar radius and the
                    // tolerance. A bar with d = 0.02 is hit within 0.01 when the tolerance is
                    // 0.004. Thin bars are still hit within the tolerance. Where placements
                    // overlap, the first one in dictionary order wins.
                    if (Math.Sqrt((spot.x - p.X) * (spot.x - p.X) + (spot.y - p.Y) * (spot.y - p.Y)) <= Math.Max(0.5 * spot.d, tolerance))
                    {
                        return placement;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A new agent is built from the current outline edges on every call.
        /// </summary>
        private static EdgeDistanceAgent CreateEdgeAgent(CrossSectionDataProcessor csdp) => new EdgeDistanceAgent(csdp.GetOutlineEdges());

        private UserControl CreateEditControl(RebarPlacingSpecification placement)
        {
            // Chooses the editor by runtime type: point and line placements get an edge-distance
            // agent, boundary placements do not. Any other type yields null, which
            // EditSelectedPlacements treats as not editable.
            switch (placement)
            {
                case CdbPointReinforcementSpec point: return new CdbPointReinforcementEditCtrl(point, ReinforcementPolicies, CreateEdgeAgent(_csdp));
                case CdbLineReinforcementSpec line: return new CdbLineReinforcementEditCtrl(line, ReinforcementPolicies, CreateEdgeAgent(_csdp));
                case CdbBoundaryReinforcementSpec boundary: return new CdbBoundaryReinforcementEditCtrl(boundary, ReinforcementPolicies);
            }
            return null;
        }
        #endregion

        #region Snap points and auxiliary lines
        /// <summary>
        /// Builds the auxiliary lines (outline edges and user lines, as the options say) and the snap
        /// points (outline corners, line ends and, if chosen, the bars) and hands them to the sketch.
        /// </summary>
        private void CreateSnapPoints()
        {
            // The lines list is reused and refilled only when it is marked dirty or has never been
            // built.
            if (_isAuxiliaryLinesDirty || _auxiliaryLines == null)
            {
                _auxiliaryLines = _auxiliaryLines ?? new List<Line2D>();
                _auxiliaryLines.Clear();
                if (DlgLogic.ShowBoundaryAuxiliaryLines)
                {
                    _auxiliaryLines.AddRange(_csdp.GetOutlineEdges());
                }
                if (DlgLogic.ShowUserDefinedAuxiliaryLines && _userDefiniedAuxiliaryLines != null)
                {
                    _auxiliaryLines.AddRange(_userDefiniedAuxiliaryLines);
                }
                _isAuxiliaryLinesDirty = false;
                // Auxiliary line ends are snap points, so a change to the lines forces the pool to
                // be rebuilt as well.
                _isSnapPointsPoolDirty = true;
            }
            if (_isSnapPointsPoolDirty || _snapPointsPool == null)
            {
                // The bounding box is computed on the first build, extended by 1.0, and reused on
                // every later build.
                var pool = new SnapPointPool(_baseBoundingBox ?? (_baseBoundingBox = _csdp.GetBoundingBox().Extended(1.0)));
                foreach (var p in _csdp.GetOutlinePoints())
                {
                    // Outline corners and line ends carry a text tag; rebar points carry their
                    // placement, whose ToString becomes the label further down.
                    pool.Add(p, "outline");
                }
                foreach (var line in _auxiliaryLines)
                {
                    pool.Add(line.GetEndPoint(0), "auxiliary line");
                    pool.Add(line.GetEndPoint(1), "auxiliary line");
                }
                if (DlgLogic.SnapPointsAtRebars)
                {
                    foreach (var placement in _placements.Keys)
                    {
                        foreach (var spot in placement.CalculateRebarSpots(ReinforcementPolicies) ?? new RebarSpot[0])
                        {
                            pool.Add(spot.x, spot.y, placement);
                        }
                    }
                }
                // The pool is stored as a list, so later calls with no dirty flag set replay it
                // without rebuilding.
                _snapPointsPool = pool.ToList();
                _isSnapPointsPoolDirty = false;
            }
            // The sketch's snap points are replaced on every call, even when the cached pool is
            // reused.
            CrossSectionSketchArea.ClearSnapPoints();
            foreach (var sp in _snapPointsPool)
            {
                CrossSectionSketchArea.AddAuxiliarySnapPoint(sp.Point, sp.Object?.ToString());
            }
        }

        /// <summary>
        /// Runs when the two-point line input closes. It unsubscribes first so the finished preview
        /// no longer calls back.
        /// </summary>
        private void CreateUserDefinedAuxiliaryLine(object sender, SketchPreviewGeometry.CloseEventArgs e)
        {
            _placingPreviewGeometry.OnClose -= CreateUserDefinedAuxiliaryLine;
            _placingPreviewGeometry = null;
            // Only a confirmed input with exactly two points creates a line; anything else is
            // discarded. InvokeAction(null) runs in every case.
            if (e.OK && e.DefintionPoints.Count == 2)
            {
                _userDefiniedAuxiliaryLines = _userDefiniedAuxiliaryLines ?? new List<Line2D>();
                _userDefiniedAuxiliaryLines.Add(new Line2D(e.DefintionPoints[0], e.DefintionPoints[1]));
                // The dirty flag makes the next CreateSnapPoints rebuild the lines and then the
                // snap pool.
                _isAuxiliaryLinesDirty = true;
            }
            InvokeAction(null);
        }

        /// <summary>Shows the auxiliary line options in a panel on the sketch.</summary>
        private void EditConstructiveHelpLineProperties()
        {
            // Each of the four check boxes is bound to one DlgLogicData option, so ticking a box
            // changes the option directly.
            var panel = new StackPanel { Orientation = Orientation.Vertical, Background = Brushes.White };
            panel.Children.Add(OptionCheckBox("CS_DLG_SHOW_AUX_LINES_ALWAYS_TT", nameof(DlgLogicData.ShowAuxiliaryLinesPermanently)));
            panel.Children.Add(OptionCheckBox("CS_DLG_STR_BOUNDARY", nameof(DlgLogicData.ShowBoundaryAuxiliaryLines)));
            panel.Children.Add(OptionCheckBox("CS_DLG_SHOW_USER_DEFINED_AUX_LINES_TT", nameof(DlgLogicData.ShowUserDefinedAuxiliaryLines)));
            panel.Children.Add(OptionCheckBox("CS_DLG_SHOW_REBAR_SPOT_AUX_LINES_TT", nameof(DlgLogicData.SnapPointsAtRebars)));
            // The lock stops clicks from picking placements while the panel is open;
            // CloseEditThumb releases it.
            EditLock = new SelectionLock();
            // The payload is null because there is nothing to restore when these options close.
            _editPlacementThumb = new EditPlacementThumb(CrossSectionSketchArea, new UserControl { Content = panel }, null);
            _editPlacementThumb.OnClose += AuxiliaryLineOptions_OnClose;
        }

        private CheckBox OptionCheckBox(string textKey, string property)
        {
            // The check box's DataContext is DlgLogic, so the binding path names a property on it.
            var box = new CheckBox { Content = LocalResources.Instance.GetString(textKey), DataContext = DlgLogic };
            // A two-way binding writes each tick back to DlgLogic, not only reads it.
            box.SetBinding(ToggleButtonIsChecked, new Binding(property) { Mode = BindingMode.TwoWay });
            return box;
        }

        private static DependencyProperty ToggleButtonIsChecked => System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;

        /// <summary>
        /// Both flags are set because any of the options may change the lines or the rebar snap
        /// points.
        /// </summary>
        private void AuxiliaryLineOptions_OnClose(object sender, EditPlacementThumb.CloseEventArgs e)
        {
            _editPlacementThumb.OnClose -= AuxiliaryLineOptions_OnClose;
            CloseEditThumb();
            _isAuxiliaryLinesDirty = true;
            _isSnapPointsPoolDirty = true;
            InvokeAction(null);
        }
        #endregion

        #region Editing placements
        /// <summary>
        /// Clears the thumb scene, releases mouse capture and the lock, ends edit mode and redraws.
        /// Every close handler calls it before re-adding placements.
        /// </summary>
        private void CloseEditThumb()
        {
            _editPlacementThumb = null;
            CrossSectionSketchArea.ThumbScene.Clear();
            CrossSectionSketchArea.IsLeftMouseButtonCaptured = false;
            EditLock = null;
            DlgLogic.EndEditMode();
            CrossSectionSketchArea.DrawPreview();
        }

        /// <summary>
        /// While a placement is being edited, each property change refreshes the info and calls
        /// DrawPreview, without rebuilding the back scene through UpdatePreview.
        /// </summary>
        private void WorkReinforcementSpecification_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DlgLogic.UpdateReinforcementInfo();
            CrossSectionSketchArea.DrawPreview();
        }

        /// <summary>A new placement is kept when confirmed and valid; its bar values are remembered for the next one.</summary>
        private void CreatePlacing_OnClose<T>(object sender, EditPlacementThumb.CloseEventArgs e) where T : RebarPlacingSpecification
        {
            _editPlacementThumb.OnClose -= CreatePlacing_OnClose<T>;
            var spec = (e.EditControl as FrameworkElement)?.DataContext as T;
            if (spec != null)
            {
                spec.PropertyChanged -= WorkReinforcementSpecification_PropertyChanged;
            }
            CloseEditThumb();
            // A cancelled input or a spec that fails validation is dropped. Only a kept placement
            // updates the remembered session values.
            if (e.OK && spec != null && spec.ValidateProperties(ReinforcementPolicies))
            {
                RememberSession(spec);
                AddNewPlacement(spec);
                UpdatePreview();
            }
            InvokeAction(null);
        }

        /// <summary>
        /// Stores the diameter and layer for every kind of placement. Distribution and spacing are
        /// stored only for line placements.
        /// </summary>
        private void RememberSession(RebarPlacingSpecification spec)
        {
            LastSession.BarDiameter = spec.Diameter;
            LastSession.LayerNumber = spec.LayerNumber;
            if (spec is CdbLineReinforcementSpec line)
            {
                LastSession.DistributionType = line.Distribution;
                LastSession.FullDistributionConstraints = line.DistributionConstraints;
                if (line.Count > 1)
                {
                    // Spacing is the line length over the number of gaps: 5 bars on a line of 0.6
                    // give 0.6 / 4 = 0.15. The Count > 1 guard keeps the divisor from being zero.
                    LastSession.BarSpacing = line.Line.Length / (line.Count - 1);
                }
            }
        }

        /// <summary>
        /// Edits the properties of the first selected placement; confirmed, its diameter and layer
        /// go to the other selected ones too. All valid ones are then added to the section.
        /// </summary>
        private void EditSelectedPlacements()
        {
            // Only the first selected placement gets an editor. With no selection or an
            // unsupported type, the selected placements are put back unchanged and the selection
            // is cleared.
            var first = _selectedPlacements.FirstOrDefault();
            var ctrl = first == null ? null : CreateEditControl(first);
            if (ctrl == null)
            {
                AddNewPlacements(_selectedPlacements);
                _selectedPlacements.Clear();
                EditLock = null;
                UpdatePreview();
                return;
            }
            DlgLogic.BeginEditMode();
            // The subscription gives a live preview while editing. The clone passed as payload is
            // the backup that EditSelectedPlacements_OnClose restores on cancel.
            first.PropertyChanged += WorkReinforcementSpecification_PropertyChanged;
            EditLock = new SelectionLock();
            _editPlacementThumb = new EditPlacementThumb(CrossSectionSketchArea, ctrl, first.Clone());
            _editPlacementThumb.OnClose += EditSelectedPlacements_OnClose;
        }

        /// <summary>
        /// On cancel the first placement is restored from the clone. On OK its diameter and layer
        /// are copied to the other selected placements.
        /// </summary>
        private void EditSelectedPlacements_OnClose(object sender, EditPlacementThumb.CloseEventArgs e)
        {
            _editPlacementThumb.OnClose -= EditSelectedPlacements_OnClose;
            var first = _selectedPlacements.FirstOrDefault();
            if (first != null)
            {
                first.PropertyChanged -= WorkReinforcementSpecification_PropertyChanged;
                if (!e.OK && e.Payload is RebarPlacingSpecification backup)
                {
                    first.CopyFrom(backup);
                }
                else if (e.OK)
                {
                    RememberSession(first);
                    foreach (var other in _selectedPlacements.Skip(1))
                    {
                        other.Diameter = first.Diameter;
                        other.LayerNumber = first.LayerNumber;
                    }
                }
            }
            CloseEditThumb();
            // Whether confirmed or cancelled, each selected placement that validates is added
            // back; one that fails validation is not.
            foreach (var placement in _selectedPlacements)
            {
                if (placement.ValidateProperties(ReinforcementPolicies))
                {
                    AddNewPlacement(placement);
                }
            }
            _selectedPlacements.Clear();
            UpdatePreview();
            InvokeAction(null);
        }

        /// <summary>
        /// The placement is taken out before editing, so the close handler can add it back once it
        /// validates. The selection becomes this placement alone.
        /// </summary>
        private void EditPlacement(RebarPlacingSpecification placement)
        {
            RemovePlacement(placement);
            _selectedPlacements.Clear();
            _selectedPlacements.Add(placement);
            EditSelectedPlacements();
        }

        private void CreateBoundaryReinforcement()
        {
            // Defaults come from the last session when usable. The diameter is used if above
            // 0.001, otherwise 0.012. The cover is 0.03 plus half the diameter, so 0.036 for
            // 0.012. Spacing is used if above twice the diameter, otherwise 0.15. The layer is
            // used if not negative, otherwise 0. Every outline point gets the same cover.
            double dia = LastSession.BarDiameter > 0.001 ? LastSession.BarDiameter : 0.012;
            double cover = 0.03 + 0.5 * dia;
            var spec = new CdbBoundaryReinforcementSpec
            {
                LayerNumber = LastSession.LayerNumber >= 0 ? LastSession.LayerNumber : 0,
                Diameter = dia,
                Spacing = LastSession.BarSpacing > 2.0 * dia ? LastSession.BarSpacing : 0.15,
                BoundaryDistance = cover,
                BoundaryPoints = _csdp.GetOutlinePoints().Select(p => new CdbBoundaryReinforcementSpec.BoundaryPoint { Point = p, BoundaryDistance = cover }).ToArray(),
            };
            DlgLogic.BeginEditMode();
            spec.PropertyChanged += WorkReinforcementSpecification_PropertyChanged;
            EditLock = new SelectionLock();
            // The payload is null because a new placement has no backup. CreatePlacing_OnClose
            // adds the placement only if it is confirmed and valid.
            _editPlacementThumb = new EditPlacementThumb(CrossSectionSketchArea, new CdbBoundaryReinforcementEditCtrl(spec, ReinforcementPolicies), null);
            _editPlacementThumb.OnClose += CreatePlacing_OnClose<CdbBoundaryReinforcementSpec>;
        }

        /// <summary>
        /// In this mode a left click on a bar removes its placement, as handled in
        /// CrossSectionSketchArea_MouseLeftButtonDown.
        /// </summary>
        private void StartWipeDeleteMode()
        {
            SetClickAction(ClickActionMode.ErasePlacement);
        }
        #endregion

        #region Move and rotate
        private void StartMoveSelected()
        {
            // DefineMoveVector reads this flag to decide whether to move the selection or add
            // shifted clones of it.
            _isCopyMode = false;
            StartMovePreview();
        }

        private void StartCopyMoveSelected()
        {
            _isCopyMode = true;
            StartMovePreview();
        }

        /// <summary>
        /// A pending construction preview is confirmed and dropped before new input starts. Snap
        /// points are refreshed first so the two requested points can snap to current geometry.
        /// </summary>
        private void StartMovePreview()
        {
            if (_placingLinePreview != null)
                _placingLinePreview.Confirm();
            _placingLinePreview = null;
            EditLock = new SelectionLock();
            CreateSnapPoints();
            CrossSectionSketchArea.DrawPreview();
            _placingPreviewGeometry = new SketchPreviewGeometry(CrossSectionSketchArea, _csdp.GetOutlineEdges(), _auxiliaryLines);
            _placingPreviewGeometry.AddPrompt(LocalResources.Instance.GetString(_isCopyMode ? "CS_DLG_PROMPT_MOVE_COPY_FROM_POINT" : "CS_DLG_PROMPT_MOVE_FROM_POINT"));
            _placingPreviewGeometry.OnClose += DefineMoveVector;
            _placingPreviewGeometry.StartInput(2);
        }

        /// <summary>Moves the selection, or copies of it, by the vector between the two points.</summary>
        private void DefineMoveVector(object sender, SketchPreviewGeometry.CloseEventArgs e)
        {
            _placingPreviewGeometry.OnClose -= DefineMoveVector;
            _placingPreviewGeometry = null;
            EditLock = null;
            if (e.OK && e.DefintionPoints.Count == 2)
            {
                _moveStartPoint = e.DefintionPoints[0];
                double dx = e.DefintionPoints[1].X - _moveStartPoint.X, dy = e.DefintionPoints[1].Y - _moveStartPoint.Y;
                // In move mode this is the selection list itself. RemovePlacements works on a
                // snapshot and leaves the list intact, so the loop below still sees every selected
                // placement.
                var moved = _isCopyMode
                    ? _selectedPlacements.Select(spec => spec.Clone() as RebarPlacingSpecification).ToList()
                    : _selectedPlacements;
                if (!_isCopyMode)
                    RemovePlacements(_selectedPlacements);
                // In copy mode the originals stay in place. In move mode a shifted placement that
                // fails validation is not added back.
                foreach (var placement in moved)
                {
                    placement.Move(dx, dy);
                    if (placement.ValidateProperties(ReinforcementPolicies))
                        AddNewPlacement(placement);
                }
            }
            // The selection is cleared whether or not the input was confirmed.
            _selectedPlacements.Clear();
            UpdatePreview();
            InvokeAction(null);
        }

        private void StartRotateSelected()
        {
            _isCopyMode = false;
            StartRotatePreview();
        }

        private void StartCopyRotateSelected()
        {
            _isCopyMode = true;
            StartRotatePreview();
        }

        /// <summary>The rotation turns about the gravity centre; the user gives the start and the end direction.</summary>
        private void StartRotatePreview()
        {
            if (_placingLinePreview != null)
                _placingLinePreview.Confirm();
            EditLock = new SelectionLock();
            CreateSnapPoints();
            _rotationFixPoint = _csdp.GravityCenter;
            var sp = new SketchConstructionPoint(CrossSectionSketchArea, _rotationFixPoint, _csdp.GetOutlineEdges(), _auxiliaryLines);
            sp.AddPrompt(LocalResources.Instance.GetString("CS_DLG_PROMPT_ROTATION_START"));
            sp.OnPointMove += PreviewRotationBaseLine;
            sp.OnClose += OnCloseRotationStartPoint;
            _placingLinePreview = sp;
            StartPreviewRotationBaseLine();
            CrossSectionSketchArea.DrawPreview();
        }

        /// <summary>
        /// The grid is 2 smaller than the action button and holds a pointer-brush rectangle with
        /// the shared button style.
        /// </summary>
        private Panel CreateEditPropertiesButtonContent()
        {
            var grid = new Grid { Width = SketchConstructionLine.ActionButtonSize - 2, Height = SketchConstructionLine.ActionButtonSize - 2, ToolTip = LocalResources.Instance.GetString("CS_DLG_EDIT_PLACEMENT_BTN_TT") };
            grid.Children.Add(new Rectangle { Style = BtnRectangleStyle, Fill = LocalResources.GetBrush("PointerBrush") });
            return grid;
        }

        /// <summary>A field for the number of copies laid between the original and the final place.</summary>
        private Panel CreateMultiCopyCountPanel()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new Label { Content = LocalResources.Instance.GetString("CS_DLG_REPLICATE_ACTION_GROUP") });
            var box = new TextBox { MinWidth = 30, DataContext = DlgLogic };
            box.SetBinding(TextBox.TextProperty, new Binding(nameof(DlgLogicData.TraceReplicationCount)) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            panel.Children.Add(box);
            return panel;
        }

        /// <summary>
        /// Ignores the sender; it drops any area selection and then ends the selection for the
        /// action.
        /// </summary>
        private void ChangeSelectedAreaAction(object sender)
        {
            _areaSelectionCurrentState = AreaSelectionState.None;
            EndSelectionForAction();
        }
        #endregion

        #region Compact sidebar
        /// <summary>
        /// The panel is built once and cached; later calls only attach it again to the cleared
        /// grid. Because of this, the DlgLogic PropertyChanged handler is subscribed a single time.
        /// </summary>
        private void CreateCompactActionSidebar()
        {
            ActionMenuGrid.Children.Clear();
            if (_compactActionMenuPanel == null)
            {
                _compactActionMenuPanel = new StackPanel { Orientation = Orientation.Vertical, Margin = new Thickness(0, 5, 3, 5), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
                var expandBtn = new Button { Style = ActionMenuHeaderExpandButtonStyle, Content = "«" };
                expandBtn.Click += ExpandCompactActionSidebar_Click;
                _compactActionMenuPanel.Children.Add(expandBtn);

                _selectionActionButtons = new FlyoutActionButton();
                // The selection items call the click handlers with null arguments.
                _selectionActionButtons.Items.Add(new FlyoutActionButtonItem(LocalResources.Instance.GetString("CS_DLG_EDIT_PLACEMENT_BTN_TT"), () => EditPropertiesButton_Click(null, null), LocalResources.GetBrush("PointerBrush")));
                _selectionActionButtons.Items.Add(new FlyoutActionButtonItem(LocalResources.Instance.GetString("CS_DLG_EDIT_PLACEMENT_AND_GEO_BTN_TT"), () => EditGeometryButton_Click(null, null), LocalResources.GetBrush("PointerOutlineBrush")));
                _selectionActionButtons.Items.Add(new FlyoutActionButtonItem(LocalResources.Instance.GetString("CS_DLG_DELETE_PLACEMENT_BTN_TT"), () => ErasePlacementButton_Click(null, null), LocalResources.GetBrush("RubberBrush")));
                _compactActionMenuPanel.Children.Add(_selectionActionButtons);

                _createReinforcementButtons = new FlyoutActionButton();
                // The creation items go through InvokeAction rather than calling the start methods
                // directly.
                _createReinforcementButtons.Items.Add(new FlyoutActionButtonItem(LocalResources.Instance.GetString("CS_DLG_CREATE_POINT_REINF_BTN_TT"), () => InvokeAction(StartCreatePointReinforcement), LocalResources.GetBrush("PointReinforcementDrawingBrush")));
                _createReinforcementButtons.Items.Add(new FlyoutActionButtonItem(LocalResources.Instance.GetString("CS_DLG_CREATE_LINE_REINF_BTN_TT"), () => InvokeAction(StartCreateLineReinforcement), LocalResources.GetBrush("LineReinforcementDrawingBrush")));
                _createReinforcementButtons.Items.Add(new FlyoutActionButtonItem(LocalResources.Instance.GetString("CS_DLG_CREATE_BOUNDARY_REINF_BTN_TT"), () => InvokeAction(CreateBoundaryReinforcement), LocalResources.GetBrush("BoundaryReinforcementDrawingBrush")));
                _compactActionMenuPanel.Children.Add(_createReinforcementButtons);

                var selectionActions = new FlyoutActionButton();
                // Indices 0, 1 and 2 tell ProcessSelectionAction to move, rotate or mirror.
                selectionActions.Items.Add(new FlyoutActionButtonItem(LocalResources.Instance.GetString("CS_DLG_MOVE_ACTION_TT"), () => ProcessSelectionAction(0), LocalResources.GetBrush("MoveBrush")));
                selectionActions.Items.Add(new FlyoutActionButtonItem(LocalResources.Instance.GetString("CS_DLG_ROTATE_ACTION_TT"), () => ProcessSelectionAction(1), LocalResources.GetBrush("RotationBrush")));
                selectionActions.Items.Add(new FlyoutActionButtonItem(LocalResources.Instance.GetString("CS_DLG_MIRROR_ACTION_TT"), () => ProcessSelectionAction(2), LocalResources.GetBrush("MirrorBrush")));
                _compactActionMenuPanel.Children.Add(selectionActions);

                _auxiliaryLinesButtons = new FlyoutActionButton();
                _auxiliaryLinesButtons.Items.Add(new FlyoutActionButtonItem(LocalResources.Instance.GetString("CS_DLG_CREATE_HELP_CONSTR_LINES_BTN_TT"), () => InvokeAction(StartCreateUserDefinedConstructiveHelpLine), LocalResources.GetBrush("CreateConstructionLineDrawingBrush")));
                _auxiliaryLinesButtons.Items.Add(new FlyoutActionButtonItem(LocalResources.Instance.GetString("CS_DLG_HELP_CONSTR_OPTIONS_BTN_TT"), () => InvokeAction(EditConstructiveHelpLineProperties), LocalResources.GetBrush("ConstructionLineEditPropertiesDrawingBrush")));
                _compactActionMenuPanel.Children.Add(_auxiliaryLinesButtons);

                DlgLogic.PropertyChanged += CompactMenuCurrentClickActionState_PropertyChanged;
            }
            ActionMenuGrid.Children.Add(_compactActionMenuPanel);
            AdjustToLastActions();
        }
        #endregion

        #region Mouse and keys
        /// <summary>
        /// Clicks are ignored while the sketch has the mouse captured or an input holds EditLock.
        /// </summary>
        private void CrossSectionSketchArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CrossSectionSketchArea.IsLeftMouseButtonCaptured || EditLock != null)
                return;
            _leftMouseButtonDownTimestamp = e.Timestamp;
            _leftMouseButtonDownPos = e.GetPosition(CrossSectionSketchArea);
            var p = CrossSectionSketchArea.UIToModelXY(_leftMouseButtonDownPos);
            var hit = HitPlacement(p);
            switch (DlgLogic.CurrentClickActionState)
            {
                case ClickActionMode.SelectPlacement:
                    if (hit != null)
                    {
                        // A click on a placement toggles its selection: if Remove finds nothing,
                        // the placement is added.
                        if (!_selectedPlacements.Remove(hit))
                            _selectedPlacements.Add(hit);
                        UpdatePreview();
                        HighlightPlacements(_selectedPlacements);
                    }
                    else
                    {
                        // A click on empty space starts an area selection at that model point; the
                        // box only appears once the mouse moves.
                        _areaSelectionStartPos = p;
                        _areaSelectionCurrentState = AreaSelectionState.Started;
                        _selectionBoxGeometry = null;
                    }
                    break;
                case ClickActionMode.ErasePlacement:
                    if (hit != null)
                        RemovePlacement(hit);
                    break;
                case ClickActionMode.EditProperties:
                case ClickActionMode.EditGeometry:
                    if (hit != null)
                        EditPlacement(hit);
                    break;
            }
        }

        /// <summary>
        /// Runs only during an area selection with the left button held. The first move turns
        /// Started into Running, which is what MouseLeftButtonUp checks for.
        /// </summary>
        private void CrossSectionSketchArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (_areaSelectionCurrentState == AreaSelectionState.None || e.LeftButton != MouseButtonState.Pressed)
                return;
            var pos = e.GetPosition(CrossSectionSketchArea);
            var p = CrossSectionSketchArea.UIToModelXY(pos);
            // Dragging toward a smaller X than the start point gives a right-to-left selection.
            _isRightToLeftSelection = p.X < _areaSelectionStartPos.X;
            _selectionBox = new BoundingBox2D(_areaSelectionStartPos, p);
            _selectionBoxGeometry = null;
            _areaSelectionCurrentState = AreaSelectionState.Running;
            CrossSectionSketchArea.DrawPreview();
            DrawSelectionBox(pos);
        }

        /// <summary>
        /// Ends an area selection: left to right takes the placements wholly inside the box, right to
        /// left those touching it. A selection in select mode then starts the waiting action.
        /// </summary>
        private void CrossSectionSketchArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_areaSelectionCurrentState == AreaSelectionState.Running && _selectionBox != null)
            {
                var box = _selectionBox;
                // The box test includes its edges.
                bool inside(RebarSpot s) => s.x >= box.MinX && s.x <= box.MaxX && s.y >= box.MinY && s.y <= box.MaxY;
                foreach (var placement in _placements.Keys)
                {
                    var spots = placement.CalculateRebarSpots(ReinforcementPolicies) ?? new RebarSpot[0];
                    // A placement without spots is never taken. For three bars with two inside the
                    // box, a right-to-left drag takes the placement and a left-to-right drag does
                    // not.
                    bool take = spots.Length > 0 && (_isRightToLeftSelection ? spots.Any(inside) : spots.All(inside));
                    if (take && !_selectedPlacements.Contains(placement))
                        _selectedPlacements.Add(placement);
                }
            }
            EndAreaSelection();
            // A waiting action runs only in select mode with something selected. It is cleared
            // before it runs, so it runs once.
            if (DlgLogic.CurrentClickActionState == ClickActionMode.SelectPlacement && _selectedPlacements.Count > 0 && _actionAfterSelection != null)
            {
                var action = _actionAfterSelection;
                _actionAfterSelection = null;
                ResetClickAction();
                InvokeAction(action);
            }
        }

        private void CrossSectionSketchArea_MouseLeave(object sender, MouseEventArgs e)
        {
            EndAreaSelection();
        }

        /// <summary>
        /// Does nothing when no area selection is active. Otherwise it resets the box, redraws and
        /// highlights the current selection again.
        /// </summary>
        private void EndAreaSelection()
        {
            if (_areaSelectionCurrentState == AreaSelectionState.None)
                return;
            _areaSelectionCurrentState = AreaSelectionState.None;
            _selectionBox = null;
            _selectionBoxGeometry = null;
            RedrawSelectionBoxPreview();
            CrossSectionSketchArea.DrawPreview();
            HighlightPlacements(_selectedPlacements);
        }

        /// <summary>
        /// Only Escape, Enter and Delete are handled; other keys are ignored.
        /// </summary>
        private void CrossSectionSketchArea_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape: ProcessEscSignal(); break;
                case Key.Enter: ProcessEnterSignal(); break;
                case Key.Delete: ProcessDelSignal(); break;
            }
        }

        private void CrossSectionSketchArea_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus forgets the hot selectables.
            _hotSelectables.Clear();
        }
        #endregion
    }
}
