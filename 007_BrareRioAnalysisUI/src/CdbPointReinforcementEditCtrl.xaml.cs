/*
 * Binds one bar's specification to the control. The diameter list offers the labels of the bar
 * sizes at or above the policies' minimal diameter, and its selected index is bound both ways to
 * Diameter through DiameterToIndex. The layer list offers 0 to 9.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace BrareRio.Analysis.UI
{
    /// <summary>Edits the diameter and layer of a single bar.</summary>
    public partial class CdbPointReinforcementEditCtrl : UserControl
    {
        private readonly IReinforcementPolicies _policies;

        public CdbPointReinforcementEditCtrl(CdbPointReinforcementSpec spec, IReinforcementPolicies policies, EdgeDistanceAgent agent)
        {
            InitializeComponent();

            DataContext = spec;
            // Without policies the default policy instance supplies the bar sizes and the minimal
            // diameter.
            _policies = policies ?? ReinforcementDefaultPolicy.Instance;

            // Subtracting 1e-5 keeps a size exactly equal to the minimal diameter despite rounding
            // in doubles.
            double minD = _policies.MinimalBarDiameter - 1e-5;
            DiameterComboBox.ItemsSource = _policies
                .GetRebarSpecifications()
                .Where(r => r.Diameter > minD)
                .Select(r => r.Label)
                .ToArray();
            DiameterComboBox.SetBinding(Selector.SelectedIndexProperty, new Binding(nameof(CdbPointReinforcementSpec.Diameter))
            {
                Mode = BindingMode.TwoWay,
                Converter = new DiameterToIndex(_policies)
            });

            NumberLayerComboBox.ItemsSource = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            // Clamps the layer into the offered range, e.g. 12 becomes 9 and -1 becomes 0, so the
            // selection always matches an entry.
            spec.LayerNumber = Math.Max(0, Math.Min(9, spec.LayerNumber));
        }
    }
}
