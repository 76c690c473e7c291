/*
 * Edits a line reinforcement spec held in DataContext. It fills the diameter, distribution, layer
 * and placement-proposal selectors from the reinforcement policies and keeps them in step with the
 * spec. Once loaded inside an InteractiveSketchArea, it draws a dashed magenta preview of the
 * line, the rebar spots and an edge-distance symbol. It redraws on every spec PropertyChanged and
 * every sketch redraw event. With an EdgeDistanceAgent, a button cycles three ways of measuring
 * the gap to nearby edges (whole line, start point, end point), and typing a new gap moves or
 * trims the spec's Line. Handlers unhook themselves while they write to the spec or to a selector,
 * so their own writes do not call them back.
 */
using BrareRio.WPF;
using BrareRio.WPF.Math.Geo;
using BrareRio.WPF.Sketch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace BrareRio.Analysis.UI
{
    public partial class CdbLineReinforcementEditCtrl : UserControl
    {
        #region Members

        /// <summary>
        /// Null whenever DataContext is not a CdbLineReinforcementSpec, so the handlers check it
        /// before use; DistributionComboBox_SelectionChanged and the edge-distance code do the same
        /// cast themselves.
        /// </summary>
        private CdbLineReinforcementSpec LineReinforcementSpec => DataContext as CdbLineReinforcementSpec;
        /// <summary>
        /// Not null after the constructor: a null argument falls back to
        /// ReinforcementDefaultPolicy.Instance.
        /// </summary>
        private IReinforcementPolicies _policies;
        /// <summary>
        /// Optional. When it is null, the edge-distance box and button are collapsed and
        /// SetEdgeDistance and EdgeDistanceButton_Click do nothing.
        /// </summary>
        private EdgeDistanceAgent _edgeDistanceAgent;
        /// <summary>
        /// Found on the first Loaded by walking up the visual tree, then cached. If the control is
        /// not hosted in a sketch area it stays null and nothing is drawn.
        /// </summary>
        private InteractiveSketchArea _sketcharea;
        /// <summary>
        /// Proposals shown in AsComboBox. They are rebuilt from the spec when the current count and
        /// bar label match none of them.
        /// </summary>
        private List<RebarPlacementInfo> _placementProposals;
        /// <summary>
        /// True when the line's normalized direction angle exceeds 95 degrees in magnitude. The
        /// distribution entries 1 (omit start) and 2 (omit end) then swap meaning, and the edge
        /// button rotations flip sign.
        /// </summary>
        private bool _reverseLine;

        /// <summary>
        /// Edge measuring mode, kept in 0..2 by SetEdgeDistance: 0 measures from the whole line or
        /// its middle, 1 from the start point, 2 from the end point.
        /// </summary>
        private int _marginIndex;
        /// <summary>
        /// Segment from the reinforcement line to the measured edge; its length is the value shown
        /// in EdgeDistanceCtrl. Null when start or end mode found no edge, which switches the value
        /// handler to its other branch.
        /// </summary>
        private Line2D? _edgeDistanceLine;

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the same DPI factor that the preview stroke thickness is scaled by.
        /// </summary>
        public double OnePx => ResolutionAdapter.Instance.DpiFactor;

        #endregion

        #region Constructor

        /// <summary>
        /// Runs with no spec, default policies and no edge agent, so no distribution index is
        /// chosen and the edge controls are hidden.
        /// </summary>
        public CdbLineReinforcementEditCtrl()
            : this(null, null, null)
        {
        }

        private List<RebarPlacementInfo> _placementCombinations = new List<RebarPlacementInfo>();

        /// <summary>
        /// Fills every selector before Loaded and Unloaded are hooked. Drawing waits for Loaded,
        /// because the sketch area is only reachable through the visual tree once the control is
        /// attached.
        /// </summary>
        public CdbLineReinforcementEditCtrl(CdbLineReinforcementSpec spec, IReinforcementPolicies policies, EdgeDistanceAgent agent)
        {
            InitializeComponent();

            DataContext = spec;
            _policies = policies ?? ReinforcementDefaultPolicy.Instance;
            _edgeDistanceAgent = agent;

            // Diameter
            double minD = _policies.MinimalBarDiameter - 1e-5;
            // Only diameters above the policy minimum are offered; subtracting 1e-5 lets a
            // diameter exactly at the minimum pass despite rounding. SelectedIndex is bound
            // two-way to spec.Diameter through DiameterToIndex, so the index refers to positions
            // in this filtered label list.
            DiameterComboBox.ItemsSource = _policies
                .GetRebarSpecifications()
                .Where(r => r.Diameter > minD)
                .Select(r => r.Label)
                .ToArray();
            var binding = new Binding(nameof(CdbLineReinforcementSpec.Diameter))
            {
                Mode = BindingMode.TwoWay,
                Converter = new DiameterToIndex(_policies)
            };
            DiameterComboBox.SetBinding(Selector.SelectedIndexProperty, binding);

            #region Prepare distribution data

            // Combo entries, as the switch below uses them: 0 full, 1 omit start, 2 omit end, 3
            // omit both, 4 even.
            if (spec != null)
            {
            var line = spec.Line;
            // A direction angle of 180 degrees reverses the line; 90 degrees does not.
            var lc = line.Direction.Angle;
            lc = lc.Normalized();
            if (Math.Abs(lc.Deg) > 95)
            {
                _reverseLine = true;
            }

            if (spec.Distribution == CdbLineReinforcementSpec.DistributionType.Even)
            {
                DistributionComboBox.SelectedIndex = 4;
            }
            else if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.None)
            {
                DistributionComboBox.SelectedIndex = 0;
            }
            else if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.OmitStart)
            {
                // For a reversed line a stored OmitStart shows as entry 2, mirroring the index
                // swap in DistributionComboBox_SelectionChanged.
                DistributionComboBox.SelectedIndex = _reverseLine ? 2 : 1;
            }
            else if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.OmitEnd)
            {
                DistributionComboBox.SelectedIndex = _reverseLine ? 1 : 2;
            }
            else if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.OmitStartEnd)
            {
                DistributionComboBox.SelectedIndex = 3;
            }
            }

            #endregion

            NumberLayerComboBox.ItemsSource = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            // Clamps to the ten layer entries offered, so 12 becomes 9 and -1 becomes 0.
            if (spec != null) spec.LayerNumber = Math.Max(0, Math.Min(9, spec.LayerNumber)); // clip to valid area
            // With no spec, both the proposal list and AsComboBox stay empty.
            _placementProposals = spec?.GetLayoutProposals(_policies);
            AsComboBox.ItemsSource = _placementProposals;
            // Selects the proposal that matches the spec's current count and diameter.
            RebarAreaCombo_UpdateSelected();

            if (_edgeDistanceAgent != null)
            {
                // Starts in whole-line mode and measures the first edge distance.
                SetEdgeDistance(0);
            }
            else
            {
                this.EdgeDistanceCtrl.Visibility = Visibility.Collapsed;
                this.EdgeDistanceButton.Visibility = Visibility.Collapsed;
            }

            Loaded += CdbLineReinforcementEditCtrl_Loaded;
            Unloaded += CdbLineReinforcementEditCtrl_Unloaded;
        }

        #endregion

        #region Handlers from WPF

        private void CdbLineReinforcementEditCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // Looked up once; later loads reuse the cached area.
            if (_sketcharea == null)
            {
                _sketcharea = VisualHelper.GetVisualParent<InteractiveSketchArea>(this);
            }

            if (LineReinforcementSpec != null && _sketcharea != null)
            {
                // Each load zeroes Spacing, draws, then subscribes. Unloaded removes the same two
                // subscriptions, so repeated load and unload cycles do not stack handlers.
                LineReinforcementSpec.Spacing = 0;
                DrawLineReinforcementPlacing();
                _sketcharea.OnRedrawEvent += SketchArea_OnRedrawEvent;
                LineReinforcementSpec.PropertyChanged += CdbLineReinforcementEditCtrl_PropertyChanged;
            }
        }

        private void CdbLineReinforcementEditCtrl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (LineReinforcementSpec != null && _sketcharea != null)
            {
                LineReinforcementSpec.PropertyChanged -= CdbLineReinforcementEditCtrl_PropertyChanged;
                _sketcharea.OnRedrawEvent -= SketchArea_OnRedrawEvent;
            }
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            EditCtrlUtil.AdjustComboBoxContentMargin(sender as ComboBox);
        }

        private void AsComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            EditCtrlUtil.AdjustComboBoxContentMargin(sender as ComboBox);
            // The proposal popup is given a width of 180 on top of the shared margin adjustment.
            EditCtrlUtil.AdjustComboBoxPopupWidth(sender as ComboBox, 180);
        }

        /// <summary>
        /// Runs on any spec property change, and is also called directly with null arguments by the
        /// edge-distance handler; it reads neither argument. It unsubscribes around
        /// DrawLineReinforcementPlacing so that spec changes made while drawing do not re-enter it,
        /// then resyncs the proposal selection.
        /// </summary>
        private void CdbLineReinforcementEditCtrl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _sketcharea.DrawPreview();

            // force update sketch!
            LineReinforcementSpec.PropertyChanged -= CdbLineReinforcementEditCtrl_PropertyChanged;
            DrawLineReinforcementPlacing();
            LineReinforcementSpec.PropertyChanged += CdbLineReinforcementEditCtrl_PropertyChanged;
            RebarAreaCombo_UpdateSelected();
        }

        /// <summary>
        /// Draws the overlay again whenever the sketch area raises its redraw event.
        /// </summary>
        private void SketchArea_OnRedrawEvent(object sender, SketchArea.RedrawEventArgs e)
        {
            DrawLineReinforcementPlacing();
        }

        /// <summary>
        /// Draws three layers in order: the spec line as a dashed magenta preview, the rebar spots
        /// computed from the spec and policies, then the edge-distance symbol if a measured segment
        /// exists.
        /// </summary>
        private void DrawLineReinforcementPlacing()
        {
            if (_sketcharea != null && LineReinforcementSpec != null)
            {
                double d0 = 0, d1 = 0;

                var p0 = LineReinforcementSpec.Line.GetEndPoint(0);
                var p1 = LineReinforcementSpec.Line.GetEndPoint(1);

                _sketcharea.CurrentDrawingStrokeThickness = 1 * ResolutionAdapter.Instance.DpiFactor;
                _sketcharea.CurrentDrawingStroke = Brushes.Magenta;
                _sketcharea.CurrentDrawingStrokeDashArray =
                    SketchArea.GetStrokeDashArrayPreset(SketchArea.StrokeDashArrayPreset.WitdSpacesMedium);
                _sketcharea.DrawPreviewGeometry(
                    new LineGeometry(new Point(p0.X, p0.Y), new Point(p1.X, p1.Y)));

                // Clears the dash pattern so the rebar circles drawn next use solid strokes.
                _sketcharea.CurrentDrawingStrokeDashArray = null;

                ReinforcementEditCtrl.DrawPreviewRebarSpots(_sketcharea,
                    LineReinforcementSpec.CalculateRebarSpots(_policies));

                // d0 and d1 are still 0 here, so the symbol is always drawn with both offsets
                // zero.
                if ((_edgeDistanceLine != null))
                    EdgeDistanceAgent.DrawDistanceSymbol(_sketcharea,
                        _edgeDistanceLine.Value, d0, d1);
            }
        }

        /// <summary>
        /// Matches a proposal by count and bar label. If none matches, for example after the
        /// diameter changed through its own combo, it rebuilds the proposals and searches again. If
        /// p is still null, SelectedValue is set to null. The selection handler is detached so that
        /// this programmatic selection does not write back to the spec.
        /// </summary>
        private void RebarAreaCombo_UpdateSelected()
        {
            if (LineReinforcementSpec != null)
            {
                int c = LineReinforcementSpec.Count;
                var spec = _policies.GetRebarSpecification(LineReinforcementSpec.Diameter);
                string bar_label = spec?.Label ?? string.Empty;
                var p = _placementProposals?.FirstOrDefault(i => i.Count == c && i.Name == bar_label);
                if (p == null)
                {
                    _placementProposals = LineReinforcementSpec.GetLayoutProposals(_policies);
                    AsComboBox.ItemsSource = _placementProposals;
                    p = _placementProposals?.FirstOrDefault(i => i.Count == c && i.Name == bar_label);
                }
                AsComboBox.SelectionChanged -= PlacementAsCombo_SelectionChanged;
                AsComboBox.SelectedValue = p;
                AsComboBox.SelectionChanged += PlacementAsCombo_SelectionChanged;
            }
        }

        /// <summary>
        /// Applies a picked proposal: looks up the rebar specification by the proposal's name,
        /// writes Diameter and Count with the spec handler detached, then asks the sketch area to
        /// redraw explicitly.
        /// </summary>
        private void PlacementAsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = sender as ComboBox;
            if (combo?.SelectedValue is RebarPlacementInfo placement && LineReinforcementSpec != null)
            {
                var spec = _policies.GetRebarSpecification(placement.Name);
                LineReinforcementSpec.PropertyChanged -= CdbLineReinforcementEditCtrl_PropertyChanged;
                LineReinforcementSpec.Diameter = spec.Diameter;
                LineReinforcementSpec.Count = placement.Count;
                _sketcharea.Redraw();
                LineReinforcementSpec.PropertyChanged += CdbLineReinforcementEditCtrl_PropertyChanged;
            }
        }

        /// <summary>
        /// Maps the selected entry to Distribution and DistributionConstraints and adjusts Count. A
        /// full line with no omissions counts one bar more than one omitted end, two more than both
        /// omitted, and Even counts like one omitted end. Example: Full/None with 6 bars becomes 4
        /// on omit both, 5 on even, and 6 again on full.
        /// </summary>
        private void DistributionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cbx = sender as ComboBox;
            if (cbx != null)
            {
                var spec = DataContext as CdbLineReinforcementSpec;
                if (spec != null)
                {
                    int index = cbx.SelectedIndex;
                    // On a reversed line the visible start is the stored end, so entries 1 and 2
                    // are swapped before mapping.
                    if (_reverseLine)
                    {
                        // adjust to end-start
                        if (index == 1)
                            index = 2;
                        else if (index == 2)
                            index = 1;
                    }

                    switch (index)
                    {
                        // Re-selecting Full/None leaves Count unchanged; coming from Even adds one
                        // bar.
                        case 0: // full
                            if (spec.Distribution == CdbLineReinforcementSpec.DistributionType.Full)
                            {
                                if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.OmitStart || spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.OmitEnd)
                                {
                                    ++spec.Count;
                                }
                                if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.OmitStartEnd)
                                {
                                    spec.Count += 2;
                                }
                            }
                            else if (spec.Distribution == CdbLineReinforcementSpec.DistributionType.Even)
                            {
                                ++spec.Count;
                            }
                            spec.Distribution = CdbLineReinforcementSpec.DistributionType.Full;
                            spec.DistributionConstraints = CdbLineReinforcementSpec.FullDistributionConstraints.None;
                            break;
                        case 1: // omit start
                            // Switching between OmitStart and OmitEnd, or from Even, keeps the
                            // count.
                            if (spec.Distribution == CdbLineReinforcementSpec.DistributionType.Full)
                            {
                                if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.None)
                                {
                                    --spec.Count;
                                }
                                if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.OmitStartEnd)
                                {
                                    ++spec.Count;
                                }
                            }
                            spec.Distribution = CdbLineReinforcementSpec.DistributionType.Full;
                            spec.DistributionConstraints = CdbLineReinforcementSpec.FullDistributionConstraints.OmitStart;
                            break;
                        case 2: // omit end
                            if (spec.Distribution == CdbLineReinforcementSpec.DistributionType.Full)
                            {
                                if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.None)
                                {
                                    --spec.Count;
                                }
                                if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.OmitStartEnd)
                                {
                                    ++spec.Count;
                                }
                            }
                            spec.Distribution = CdbLineReinforcementSpec.DistributionType.Full;
                            spec.DistributionConstraints = CdbLineReinforcementSpec.FullDistributionConstraints.OmitEnd;
                            break;
                        case 3: // omit both
                            if (spec.Distribution == CdbLineReinforcementSpec.DistributionType.Full)
                            {
                                if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.None)
                                {
                                    spec.Count -= 2;
                                }
                                if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.OmitStart || spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.OmitEnd)
                                {
                                    --spec.Count;
                                }
                            }
                            else if (spec.Distribution == CdbLineReinforcementSpec.DistributionType.Even)
                            {
                                --spec.Count;
                            }
                            spec.Distribution = CdbLineReinforcementSpec.DistributionType.Full;
                            spec.DistributionConstraints = CdbLineReinforcementSpec.FullDistributionConstraints.OmitStartEnd;
                            break;
                        case 4: // even distribution
                            // From OmitStart or OmitEnd the count is kept, because Even counts
                            // like one omitted end.
                            if (spec.Distribution == CdbLineReinforcementSpec.DistributionType.Full)
                            {
                                if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.None)
                                {
                                    --spec.Count;
                                }
                                if (spec.DistributionConstraints == CdbLineReinforcementSpec.FullDistributionConstraints.OmitStartEnd)
                                {
                                    ++spec.Count;
                                }
                            }
                            spec.Distribution = CdbLineReinforcementSpec.DistributionType.Even;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies a new edge distance. With a measured segment, the line is shifted along that
        /// segment's direction by the change, or its start or end is trimmed by the change divided
        /// by the angle cosine. Without one, whole-line mode offsets the line sideways, and start
        /// or end mode trims by the change plus the agent's current gap, then measures again. Both
        /// paths end in a full redraw.
        /// </summary>
        private void EdgeDistanceCtrl_OnCurrentValueChanged(object sender, SlidedNumBox.CurrentValueChanged e)
        {
            var editingSpec = DataContext as CdbLineReinforcementSpec;
            if (editingSpec != null)
            {
                if (_edgeDistanceLine != null)
                {
                    var ed = _edgeDistanceLine.Value;
                    // The segment runs from the line towards the edge. A smaller value (lenDiff <
                    // 0) moves along it by the shortfall; a larger one moves the opposite way by
                    // the excess.
                    double lenDiff = e.NewValue - ed.Length;
                    var adjv = lenDiff < 0
                        ? ed.Direction.Scaled(Math.Abs(lenDiff))
                        : ed.Direction.Reversed().Scaled(lenDiff);
                    Angle a = new Angle();
                    if (_marginIndex == 0)
                    {
                        // Whole-line mode moves the line and the segment's start by the same
                        // vector, and the segment keeps its direction with the new length.
                        editingSpec.Line = editingSpec.Line.Moved(adjv);
                        _edgeDistanceLine = new Line2D(ed.Start.Moved(adjv), ed.Direction, e.NewValue);
                    }
                    else if (_marginIndex == 1)
                    {
                        // Cosine between the line direction and the reversed measuring direction.
                        // When the segment points straight back from the start, it is 1.
                        a.Cos = ed.Direction.Reversed().DotProduct(editingSpec.Line.Direction);
                        // Below 0.1 the measuring direction is nearly perpendicular to the line,
                        // and the trim length would grow without bound; returning skips the redraw
                        // and leaves the line unchanged.
                        if (Math.Abs(a.Cos) < 0.1) return;
                        // Example: cos 1, old distance 40, new 50, so lenDiff is 10 and c is 10
                        // passed to TrimmedAtStart. A new distance of 30 gives c = -10.
                        double c = adjv.Length / a.Cos * Math.Sign(lenDiff);
                        editingSpec.Line =
                            editingSpec.Line.TrimmedAtStart(c);
                        _edgeDistanceLine = new Line2D(editingSpec.Line.Start, ed.Direction, e.NewValue);
                    }
                    else if (_marginIndex == 2)
                    {
                        // Mirror of start mode, measured against the line's own direction at the
                        // end point.
                        a.Cos = ed.Direction.DotProduct(editingSpec.Line.Direction);
                        if (Math.Abs(a.Cos) < 0.1) return;
                        double c = adjv.Length / a.Cos * Math.Sign(lenDiff);
                        editingSpec.Line =
                            editingSpec.Line.TrimmedAtEnd(c);
                        _edgeDistanceLine = new Line2D(editingSpec.Line.GetEndPoint(1), ed.Direction, e.NewValue);
                    }
                }
                else
                {
                    var diff = e.NewValue - e.OldValue;
                    if (_marginIndex == 0)
                    {
                        // The offset is the line's orthogonal scaled by the size of the change,
                        // reversed for a negative change.
                        var dir = editingSpec.Line.Direction.Orthogonal().Scaled(Math.Abs(diff));
                        if (diff < 0) dir.Reverse();
                        editingSpec.Line =
                            editingSpec.Line.Moved(dir);
                    }
                    else if (_marginIndex == 1)
                    {
                        var p = _edgeDistanceAgent.GetClosestEdge(editingSpec.Line.Start,editingSpec.Line.Direction.Reversed());
                        diff += p.Item1.Length;
                        editingSpec.Line =
                            editingSpec.Line.TrimmedAtStart(diff);
                    }
                    else if (_marginIndex == 2)
                    {
                        var p = _edgeDistanceAgent.GetClosestEdge(editingSpec.Line.GetEndPoint(1), editingSpec.Line.Direction);
                        diff += p.Item1.Length;
                        editingSpec.Line =
                            editingSpec.Line.TrimmedAtEnd(diff);
                        }
                    
                    // Measures again so the shown value and any new segment follow the moved line.
                    SetEdgeDistance(_marginIndex);
                }
                // Redraws and resyncs proposals as if the spec had raised PropertyChanged.
                CdbLineReinforcementEditCtrl_PropertyChanged(null, null);
            }
        }

        /// <summary>
        /// Sets the measuring mode, with the index wrapped modulo 3 so 3 becomes 0. It computes the
        /// measured segment, rotates the button to point along the measured side, and shows the
        /// segment's length, or 0 if there is none.
        /// </summary>
        private void SetEdgeDistance(int marginIndex)
        {
            if (_edgeDistanceAgent != null && EdgeDistanceButton != null)
            {
                // Edge
                var editingSpec = DataContext as CdbLineReinforcementSpec;
                if (editingSpec != null)
                {
                    // Example: an index of 4 gives mode 1.
                    _marginIndex = marginIndex % 3;
                    if (_marginIndex == 1)
                    {
                        var start = editingSpec.Line.Start;
                        // Searches backwards from the start point. An edge gap below 1e-7 counts
                        // as none found, and the segment becomes null.
                        var edge = _edgeDistanceAgent.GetClosestEdge(start, editingSpec.Line.Direction.Reversed());
                        if (Math.Abs(edge.Item1.Length) > 1e-7)
                        {
                            // Segment from the start point to the foot of its perpendicular on the
                            // found edge line Item2.
                            double sp = start.DropPerpendicular(edge.Item2);
                            _edgeDistanceLine = new Line2D(start, edge.Item2.GetPoint(sp));
                        }
                        else
                        {
                            _edgeDistanceLine = null;
                        }
                        EdgeDistanceButton.LayoutTransform = _reverseLine ? new RotateTransform(90) : new RotateTransform(-90);
                    }
                    else if (_marginIndex == 2)
                    {
                        var end = editingSpec.Line.GetEndPoint(1);
                        // Same search forwards from the end point.
                        var edge = _edgeDistanceAgent.GetClosestEdge(end, editingSpec.Line.Direction);
                        if (Math.Abs(edge.Item1.Length) > 1e-7)
                        {
                            double sp = end.DropPerpendicular(edge.Item2);
                            _edgeDistanceLine = new Line2D(end, edge.Item2.GetPoint(sp));
                        }
                        else
                        {
                            _edgeDistanceLine = null;
                        }
                        EdgeDistanceButton.LayoutTransform = _reverseLine ? new RotateTransform(-90) : new RotateTransform(90);
                    }
                    else
                    {
                        _edgeDistanceLine = null;
                        // Whole-line mode first takes the closest edge to the line.
                        var edgeLine = _edgeDistanceAgent.GetClosestEdgeToLine(editingSpec.Line);
                        // Only when that result is longer than a quarter of the line (for example
                        // over 25 for a line of length 100) does it try measuring from the
                        // midpoint. A midpoint measurement is used only if the angle between the
                        // line and edgeLine.Item1 is under 45 or over 135 degrees.
                        if (edgeLine.Item1.Length > editingSpec.Line.Length * 0.25)
                        {
                            Angle looseAngle = new Angle();
                            looseAngle.Cos = editingSpec.Line.Direction.DotProduct(edgeLine.Item1.Direction);
                            looseAngle.Normalize();
                            if (Math.Abs(looseAngle.Deg) < 45 || Math.Abs(looseAngle.Deg) > 135)
                            {
                                var aMiddle = editingSpec.Line.GetPoint(editingSpec.Line.Length * 0.5);
                                // Searches along the line's orthogonal from the midpoint and drops
                                // a perpendicular onto the edge found.
                                var distLine = _edgeDistanceAgent.GetClosestEdge(aMiddle, editingSpec.Line.Direction.Orthogonal());
                                if (Math.Abs(distLine.Item1.Length) > 1e-7)
                                {
                                    double sp = aMiddle.DropPerpendicular(distLine.Item2);
                                    _edgeDistanceLine = new Line2D(aMiddle, distLine.Item2.GetPoint(sp));
                                }
                            }
                        }
                        // Falls back to the closest-edge result when the midpoint measurement did
                        // not apply or found no gap.
                        if (_edgeDistanceLine == null)
                        {
                            _edgeDistanceLine = edgeLine.Item1;
                        }
                        EdgeDistanceButton.LayoutTransform = new RotateTransform(0);
                    }

                    // Detaching keeps this programmatic update from running
                    // EdgeDistanceCtrl_OnCurrentValueChanged and moving the line.
                    EdgeDistanceCtrl.OnCurrentValueChanged -= EdgeDistanceCtrl_OnCurrentValueChanged;
                    double t = 0;
                    t = _edgeDistanceLine == null ? 0 : _edgeDistanceLine.Value.Length;
                    EdgeDistanceCtrl.CurrentValue = t;

                    // workaround for Bug in SlidedNumBox
                    EdgeDistanceCtrl.CurrentValue = t;
                    EdgeDistanceCtrl.OnCurrentValueChanged += EdgeDistanceCtrl_OnCurrentValueChanged;
                }
            }
        }

        private void EdgeDistanceButton_Click(object sender, RoutedEventArgs e)
        {
            if (_edgeDistanceAgent != null)
            {
                var button = sender as Button;
                if (button != null)
                {
                    var spec = DataContext as CdbLineReinforcementSpec;
                    if (spec != null)
                    {
                        // Advances the mode 0 to 1 to 2 and back to 0 through the modulo in
                        // SetEdgeDistance, then redraws the preview and overlay.
                        SetEdgeDistance(Math.Abs(_marginIndex + 1));
                        _sketcharea.DrawPreview();
                        DrawLineReinforcementPlacing();
                    }
                }
            }
        }

        #endregion

    }
}
