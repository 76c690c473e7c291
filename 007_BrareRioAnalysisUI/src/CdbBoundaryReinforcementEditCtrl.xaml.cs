/*
 * Edits a boundary reinforcement spec that serves as the control's DataContext and previews the
 * result live. The constructor fills the diameter, distribution and layer combo boxes from the
 * reinforcement policies and the spec, and loads the boundary distance box. While the control is
 * loaded, it finds its enclosing interactive sketch area. Spec property changes and sketch redraws
 * then both lead to DrawReinforcement, which draws the computed edges, the rebar spots and the
 * boundary distance symbols, and refreshes the total area text. A separate converter maps the
 * torsional contribution enum to a tri-state check box.
 */
namespace BrareRio.Analysis.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media;
    using BrareRio.WPF;
    using BrareRio.WPF.Sketch;
    using BrareRio.WPF.Math.Geo;


    /// <summary>
    /// Interaction logic for CdbBoundaryReinforcementEditCtrl.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "External Class")]
    public partial class CdbBoundaryReinforcementEditCtrl : UserControl
    {
        /// <summary>
        /// Falls back to ReinforcementDefaultPolicy.Instance when none is passed, so every later
        /// call can use it without a null check.
        /// </summary>
        IReinforcementPolicies _policies;

        /// <summary>
        /// Found lazily on the first Loaded by walking up the visual tree; stays null when the
        /// control is not hosted in an InteractiveSketchArea, and then nothing is drawn.
        /// </summary>
        InteractiveSketchArea _sketcharea;
        /// <summary>
        /// Longest boundary edge, computed once in the constructor; setRegulary uses it to cap the
        /// spacing.
        /// </summary>
        double _maxEdgeLength;
        /// <summary>
        /// Index of the boundary point whose per-edge distance the distance box shows and edits; it
        /// is range-checked against BoundaryPoints before each use.
        /// </summary>
        int _currentEdgeIndex;
        List<RebarPlacementInfo> _placementCombinations = new List<RebarPlacementInfo>();

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "external code")]
        CdbBoundaryReinforcementEditCtrl()
            : this(null, null)
        {
        }

        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Windows.Data.BindingExpressionBase.UpdateSource", Justification = "external code")]
        public CdbBoundaryReinforcementEditCtrl(CdbBoundaryReinforcementSpec spec, IReinforcementPolicies policies)
        {
            this.InitializeComponent();

            this.DataContext = spec;
            _policies = policies ?? ReinforcementDefaultPolicy.Instance;

            // The boundary points form a closed polygon; Enumerable.Max throws on an empty
            // sequence, so the spec needs boundary points that yield at least one segment.
            var edges = Polygon2D.Create(spec.BoundaryPoints.Select(p => p.Point)).ToSegments();
            _maxEdgeLength = edges.Max(e => e.Length);

            // combobox items is independent from spec
            var minD = _policies.MinimalBarDiameter - 1e-5; //@epsilon (before checking the single values should be rounded & compared with round to mm)
            // The epsilon keeps bars whose diameter equals the policy minimum despite floating
            // error; with a minimum of 8 the threshold is 7.99999, so 8 stays in the list.
            this.DiameterComboBox.ItemsSource = _policies.GetRebarSpecifications().Where(r => r.Diameter > minD).Select(r => r.Label).ToArray();

            // TwoWay, so picking an item writes the converted diameter back to spec.Diameter; the
            // converter maps between diameter and list index using the same policies.
            var diameterBinding = new Binding("Diameter")
            {
                Mode = BindingMode.TwoWay,
                Converter = new DiameterToIndex(_policies),
            };
            this.DiameterComboBox.SetBinding(Selector.SelectedIndexProperty, diameterBinding);

            // Encodes the spec into the index order handled in
            // DistributionComboBox_SelectionChanged: dropped intermediate rebars give 2, Even
            // gives 1, anything else gives 0 (Full).
            this.DistributionComboBox.SelectedIndex = spec.DropIntermediateRebars ? 2 :
                          spec.Distribution == CdbBoundaryReinforcementSpec.DistributionType.Even ? 1 : 0;
            if ((spec.IsBoundaryDistancePerEdge)
                && (_currentEdgeIndex >= 0)
                && (_currentEdgeIndex < spec.BoundaryPoints.Length))
            {
                // Rounded to three decimals, matching the rounding used when the value is written
                // back in BoundaryDistanceCtrl_OnCurrentValueChanged.
                BoundaryDistanceCtrl.CurrentValue = Math.Round(spec.BoundaryPoints[_currentEdgeIndex].BoundaryDistance, 3);
            }
            else
            {
                BoundaryDistanceCtrl.CurrentValue = Math.Round(spec.BoundaryDistance, 3);
            }

            this.NumberLayerComboBox.ItemsSource = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            // Clamped so the stored layer always matches one of the ten items; 12 becomes 9 and -1
            // becomes 0.
            spec.LayerNumber = Math.Max(0, Math.Min(9, spec.LayerNumber));

            this.Loaded += CdbBoundaryReinforcementEditCtrl_Loaded;
            this.Unloaded += CdbBoundaryReinforcementEditCtrl_Unloaded;
        }

        /// <summary>
        /// The handlers are attached only when both a spec and a sketch area exist; Unloaded checks
        /// the same conditions, so each Loaded/Unloaded pair adds and removes exactly one
        /// subscription.
        /// </summary>
        void CdbBoundaryReinforcementEditCtrl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_sketcharea == null)
            {
                _sketcharea = VisualHelper.GetVisualParent<InteractiveSketchArea>(this);
            }

            var spec = this.DataContext as RebarPlacingSpecification;
            if (spec != null && _sketcharea != null)
            {
                DrawReinforcement();
                _sketcharea.OnRedrawEvent += this.SketchArea_OnRedrawEvent;
                spec.PropertyChanged += OnPropertyChanged;
            }
        }

        void CdbBoundaryReinforcementEditCtrl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var spec = this.DataContext as RebarPlacingSpecification;
            if (spec != null && _sketcharea != null)
            {
                spec.PropertyChanged -= OnPropertyChanged;
                _sketcharea.OnRedrawEvent -= this.SketchArea_OnRedrawEvent;
            }
        }

        void ComboBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            EditCtrlUtil.AdjustComboBoxContentMargin(sender as ComboBox);
        }
 
        void AsComboBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            EditCtrlUtil.AdjustComboBoxContentMargin(sender as ComboBox);
            EditCtrlUtil.AdjustComboBoxPopupWidth(sender as ComboBox, 180.0);
        }

        /// <summary>
        /// Only subscribed after _sketcharea was found, so it is non-null here. The handler
        /// detaches itself while drawing, so any PropertyChanged raised during DrawReinforcement
        /// does not re-enter it, and then reattaches.
        /// </summary>
        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _sketcharea.DrawPreview();
            var spec = this.DataContext as RebarPlacingSpecification;
            if (spec != null)
            {
                spec.PropertyChanged -= OnPropertyChanged;
                DrawReinforcement();
                spec.PropertyChanged += OnPropertyChanged;
            }
        }

        void SketchArea_OnRedrawEvent(object sender, SketchArea.RedrawEventArgs e)
        {
            DrawReinforcement();
        }

        /// <summary>
        /// CalculateRebarSpots returns the spots and, through the out parameter, the edges to draw.
        /// Edges are drawn dotted in magenta, with the line thickness scaled by the DPI factor.
        /// Resetting the dash array afterwards makes the spots and symbols drawn next solid.
        /// </summary>
        void DrawReinforcement()
        {
            if (_sketcharea != null)
            {
                var spec = this.DataContext as CdbBoundaryReinforcementSpec;
                if (spec != null)
                {
                    double totalAs = 0;
                    IEnumerable<Line2D> edges;
                    RebarSpot[] spots = spec.CalculateRebarSpots(_policies, out edges);

                    if (edges != null)
                    {
                        _sketcharea.CurrentDrawingStrokeThickness = 1.0 * ResolutionAdapter.Instance.DpiFactor;
                        _sketcharea.CurrentDrawingStroke = System.Windows.Media.Brushes.Magenta;
                        _sketcharea.CurrentDrawingStrokeDashArray = SketchArea.GetStrokeDashArrayPreset(SketchArea.StrokeDashArrayPreset.Dotted);
                        foreach (var e in edges)
                        {
                            _sketcharea.DrawPreviewGeometry(new LineGeometry(e.GetEndPoint(0).ToPoint(), e.GetEndPoint(1).ToPoint()));
                        }
                        _sketcharea.CurrentDrawingStrokeDashArray = null;
                    }

                    ReinforcementEditCtrl.DrawPreviewRebarSpots(_sketcharea, spots);
                    totalAs = spec.GetRebarTotalArea(_policies);

                    // draw boundary distance symbols
                    DrawBoundaryDistanceSymbols();

                    // update TextBox
                    if (AsTextBox != null)
                    {
                        // The total area is scaled by 1e-4 before formatting; for example, 2500
                        // becomes 0.25.
                        AsTextBox.Text = UnitHelper.Instance.ValueStringProvider(totalAs * 1e-4, "aa[");
                    }
                }
            }
        }

        void DistributionComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var c = sender as ComboBox;
            if (c != null)
            {
                var spec = this.DataContext as CdbBoundaryReinforcementSpec;
                if (spec != null)
                {
                    // Indexes 0 and 1 select a regular distribution and show the spacing input.
                    // Index 2 keeps Full but drops the intermediate rebars and swaps the spacing
                    // input for its hidden placeholder.
                    switch (c.SelectedIndex)
                    {
                        case 0: setRegulary(CdbBoundaryReinforcementSpec.DistributionType.Full); break;
                        case 1: setRegulary(CdbBoundaryReinforcementSpec.DistributionType.Even); break;
                        case 2:
                            {
                                spec.Distribution = CdbBoundaryReinforcementSpec.DistributionType.Full;
                                spec.DropIntermediateRebars = true;
                                DistanceInputBox.Visibility = System.Windows.Visibility.Hidden;
                                DistanceHideBox.Visibility = System.Windows.Visibility.Visible;
                            }
                            break;
                    }
                }

                // Local function that captures spec. A spacing longer than the longest edge is
                // replaced by half of the longest edge minus the boundary distance; with a longest
                // edge of 4.0, a spacing of 5.0 and a boundary distance of 0.04, the spacing
                // becomes 1.98.
                void setRegulary(CdbBoundaryReinforcementSpec.DistributionType dtype)
                {
                    spec.Distribution = dtype;
                    if(spec.Spacing > this._maxEdgeLength)
                    {
                        spec.Spacing = (0.5 * (this._maxEdgeLength - spec.BoundaryDistance));
                    }
                    spec.DropIntermediateRebars = false;
                    DistanceHideBox.Visibility = System.Windows.Visibility.Hidden;
                    DistanceInputBox.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        private void BoundaryDistanceCtrl_OnCurrentValueChanged(object sender, SlidedNumBox.CurrentValueChanged e)
        {
            var spec = this.DataContext as CdbBoundaryReinforcementSpec;
            if (spec != null)
            {
                var ctrl = sender as SlidedNumBox;
                if (ctrl != null)
                {
                    // In per-edge mode, the value goes into the current boundary point. Because
                    // that is not a property set on the spec itself, the redraw is started
                    // directly through OnPropertyChanged. In global mode, setting
                    // spec.BoundaryDistance goes through the spec instead.
                    if((spec.IsBoundaryDistancePerEdge)
                            && (_currentEdgeIndex < spec.BoundaryPoints.Length))
                    {
                        spec.BoundaryPoints[_currentEdgeIndex].BoundaryDistance = Math.Round(ctrl.CurrentValue, 3);
                        OnPropertyChanged(null, null);
                    }
                    else 
                    {
                        spec.BoundaryDistance = Math.Round(ctrl.CurrentValue, 3);
                    }
                }
            }
        }

        void DrawBoundaryDistanceSymbols()
        {
            var spec = this.DataContext as CdbBoundaryReinforcementSpec;
            if ((spec != null) && (_sketcharea != null))
            {
                // Model length equal to 20 DPI-scaled screen units; edges shorter than this get no
                // symbol, so symbols do not crowd small edges at the current zoom.
                var symbolLenFar = _sketcharea.UIToModelDeltaX(1.0) * ResolutionAdapter.Instance.DpiFactor;
                symbolLenFar *= 20.0;

                var edges = Polygon2D.Create(spec.BoundaryPoints.Select(p => p.Point)).ToSegments();
                if (spec.IsBoundaryDistancePerEdge)
                {
                    // Distances are paired with edges in order. The enumerator advances before the
                    // length check, so skipped edges do not shift the pairing. Once the points run
                    // out, the global BoundaryDistance is used.
                    var it = spec.BoundaryPoints.Select(p => p.BoundaryDistance).GetEnumerator();
                    foreach (var e in edges)
                    {
                        var dist = it.MoveNext() ? it.Current : spec.BoundaryDistance;
                        if (e.Length < symbolLenFar)
                        {
                            continue;
                        }

                        // Each symbol starts at the edge midpoint and runs along the edge normal
                        // for the distance, flipped when ReverseBoundary is set; the line is
                        // passed Reverted to the drawing helper.
                        var pm = e.GetPoint(e.Length * 0.5);
                        var dm = e.Direction;
                        var dv = dm.Orthogonal();
                        if (spec.ReverseBoundary)
                        {
                            dv.Reverse();
                        }

                        var distLine = new Line2D(pm, dv, dist).Reverted();
                        EdgeDistanceAgent.DrawDistanceSymbol(_sketcharea, distLine, 0.0, 0.0);
                    }
                }
                else
                {
                    foreach (var e in edges)
                    {
                        if (e.Length < symbolLenFar)
                        {
                            continue;
                        }

                        var pm = e.GetPoint(e.Length * 0.5);
                        var dm = e.Direction;
                        var dv = dm.Orthogonal();
                        if (spec.ReverseBoundary)
                        {
                            dv.Reverse();
                        }
                        // Same construction as in the per-edge branch, but every edge uses the
                        // single global distance.
                        var distLine = new Line2D(pm, dv, spec.BoundaryDistance).Reverted();
                        EdgeDistanceAgent.DrawDistanceSymbol(_sketcharea, distLine, 0.0, 0.0);
                    }
                }


            }

        }
    }

    [System.Windows.Localizability(System.Windows.LocalizationCategory.NeverLocalize)]
    [ValueConversion(typeof(RebarLinePlacingSpec.TorsionalContributionType), typeof(bool?))]
    public sealed class TorsionalContributionToCheckBoxAdapter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Full maps to a checked box, Partially to the indeterminate state (null), and None to
        /// unchecked. Any other value, including one that is not this enum, shows as unchecked.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is RebarLinePlacingSpec.TorsionalContributionType)
            {
                switch ((RebarLinePlacingSpec.TorsionalContributionType)value)
                {
                    case RebarLinePlacingSpec.TorsionalContributionType.Full: return true;
                    case RebarLinePlacingSpec.TorsionalContributionType.Partially: return null;
                    case RebarLinePlacingSpec.TorsionalContributionType.None: return false;
                    default: break;
                }
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A boxed bool also matches bool?, while null stands for the indeterminate state and
            // maps back to Partially. True gives Full and false gives None; any other input type
            // falls through to None.
            if (value == null || value is bool?)
            {
                if(!(value as bool?).HasValue)
                {
                    return RebarLinePlacingSpec.TorsionalContributionType.Partially;
                }
                return (bool)(value as bool?) ? RebarLinePlacingSpec.TorsionalContributionType.Full : RebarLinePlacingSpec.TorsionalContributionType.None;                
            }
            return RebarLinePlacingSpec.TorsionalContributionType.None;
        }
    }
}
