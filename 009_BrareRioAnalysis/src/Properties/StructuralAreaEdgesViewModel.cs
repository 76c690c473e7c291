using System;
using System.ComponentModel;

namespace BrareRio.Analysis.Properties
{
    /// <summary>
    /// One edge of an area in the edge dialog: its reference and its release, chosen in the
    /// combo as rigid (hinge condition 0), hinged (7), free (63) or custom (any other).
    /// </summary>
    public class StructuralAreaEdgesViewModel : INotifyPropertyChanged
    {
        private static readonly int[] s_comboHingeConditions = { 0, 7, 63 };

        public class ControlChangedEventArgs : EventArgs
        {
            public ControlChangedEventArgs(string controlName) { ControlName = controlName; }
            public string ControlName { get; }
        }

        public event EventHandler<ControlChangedEventArgs> ControlChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public StructuralAreaEdgesViewModel(string edgeReference, ESAreaEdgeProperties edge)
        {
            EdgeReference = edgeReference;
            HingeCondition = edge.HingeCondition;
            SpringCoefficient = edge.SpringCoefficientToArray();
        }

        public StructuralAreaEdgesViewModel(StructuralAreaEdgesViewModel other)
        {
            EdgeReference = other.EdgeReference;
            HingeCondition = other.HingeCondition;
            SpringCoefficient = (double[])other.SpringCoefficient.Clone();
        }

        public string EdgeReference { get; }

        public int HingeCondition { get; private set; }

        public double[] SpringCoefficient { get; }

        public int ComboSelectedIndex
        {
            get
            {
                int index = Array.IndexOf(s_comboHingeConditions, HingeCondition);
                return index < 0 ? s_comboHingeConditions.Length : index;
            }
            set
            {
                if (value == ComboSelectedIndex) return;
                SetComboSelectedIndex(value);
                ControlChanged?.Invoke(this, new ControlChangedEventArgs("comboBox_Release"));
            }
        }

        /// <summary>Sets the release without telling the dialog, which copies it to other rows.</summary>
        public void SetComboSelectedIndex(int index)
        {
            // custom keeps the edge's own condition
            if (index >= 0 && index < s_comboHingeConditions.Length)
                HingeCondition = s_comboHingeConditions[index];
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ComboSelectedIndex"));
        }

        public void update(ESAreaEdgeProperties edge)
        {
            edge.HingeCondition = HingeCondition;
            edge.SpringCoefficientFromArray(SpringCoefficient);
        }
    }
}
