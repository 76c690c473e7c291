using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrareRio.Analysis.UI
{
    /// <summary>The values the cross-section edit dialog shows and hands back to its caller.</summary>
    public class CrossSectionEditDlgData
    {
        public string Designation { get; set; }
        public int MaterialId { get; set; }
        public int ReinforcementMaterialId { get; set; }
        public double YM { get; set; }
        public double ZM { get; set; }
        public bool WithTorsion { get; set; }
        public bool WithShearReinforcement { get; set; }
        public List<RebarPlacingSpecification> RebarPlacings { get; } = new List<RebarPlacingSpecification>();

        /// <summary>Hash of the edited values; the dialog compares it to tell whether the user changed anything.</summary>
        public override int GetHashCode()
        {
            // Multiplying by 31 wraps around on overflow in the default unchecked context.
            // Example: no designation, materials 2 and 3, torsion on, shear reinforcement off
            // gives 0, 2, 65, 2016, 62496.
            int h = Designation?.GetHashCode() ?? 0;
            h = h * 31 + MaterialId;
            h = h * 31 + ReinforcementMaterialId;
            h = h * 31 + (WithTorsion ? 1 : 0);
            h = h * 31 + (WithShearReinforcement ? 1 : 0);
            return h;
        }

    }

    public enum ClickActionMode
    {
        EditProperties,
        EditGeometry,
        ErasePlacement,
        SelectPlacement
    }

    public enum AreaSelectionState
    {
        None,
        Started,
        Running
    }

    public enum SelectionActionButtonIndex { EditProperties, EditGeometry, Erase }
    public enum CreateReinforcementButtonIndex { AddPoint, AddLine, AddBoundary }
    public enum AuxiliaryLinesButtonIndex { AddLines, Settings }

    /// <summary>A material offered in the dialog's material lists.</summary>
    public class MaterialInfoItem
    {
        public MaterialInfoItem(int matId, string name)
        {
            MatId = matId;
            Name = name;
        }

        public int MatId { get; }
        public string Name { get; }

        public override string ToString() => Name;
    }

    /// <summary>Marks the sketch as locked while an interactive input runs.</summary>
    public class SelectionLock
    {
    }

    /// <summary>The shapes drawn for one rebar placement.</summary>
    public class SceneObjects
    {
        public object Rebar { get; set; }
    }

    /// <summary>What the dialog remembers from one opening to the next.</summary>
    public class CrossSectionEditDlgSessionData
    {
        /// <summary>
        /// One instance per process, so the values survive closing and reopening the dialog.
        /// </summary>
        public static CrossSectionEditDlgSessionData Instance { get; } = new CrossSectionEditDlgSessionData();

        /// <summary>
        /// Width and Height are written only through Set, which also sets IsInitialized. Until then
        /// both are 0.
        /// </summary>
        public bool IsInitialized { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        public int LayerNumber { get; set; } = -1;
        public double BarDiameter { get; set; }
        public double BarSpacing { get; set; }
        public CdbLineReinforcementSpec.DistributionType DistributionType { get; set; }
        public CdbLineReinforcementSpec.FullDistributionConstraints FullDistributionConstraints { get; set; }

        public void Set(double width, double height)
        {
            Width = width;
            Height = height;
            IsInitialized = true;
        }
    }

    /// <summary>The dialog's state that its menus and buttons follow.</summary>
    public class DlgLogicData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A new DlgLogicData starts in geometry editing.
        /// </summary>
        private ClickActionMode _currentClickActionState = ClickActionMode.EditGeometry;
        private Action _lastAction;
        private int _traceReplicationCount;
        private bool _isInEditMode;

        public ClickActionMode CurrentClickActionState
        {
            get => _currentClickActionState;
            // Notifies on every set, even when the value is the same.
            set { _currentClickActionState = value; Notify(nameof(CurrentClickActionState)); }
        }

        public Action LastAction
        {
            get => _lastAction;
            set { _lastAction = value; Notify(nameof(LastAction)); }
        }

        public int TraceReplicationCount
        {
            get => _traceReplicationCount;
            // A negative value is stored as 0. The comparison uses the raw value, so setting -1
            // while at 0 still notifies.
            set { if (_traceReplicationCount != value) { _traceReplicationCount = Math.Max(0, value); Notify(nameof(TraceReplicationCount)); } }
        }

        public bool IsInEditMode
        {
            get => _isInEditMode;
            // Only BeginEditMode and EndEditMode change it.
            private set { _isInEditMode = value; Notify(nameof(IsInEditMode)); }
        }

        public bool ReinforcementAbility { get; set; } = true;
        public bool ShowAuxiliaryLinesPermanently { get; set; }
        public bool ShowBoundaryAuxiliaryLines { get; set; } = true;
        public bool ShowUserDefinedAuxiliaryLines { get; set; } = true;
        public bool SnapPointsAtRebars { get; set; }

        public void BeginEditMode() => IsInEditMode = true;

        public void EndEditMode() => IsInEditMode = false;

        /// <summary>
        /// No property of this class has this name. Listeners keyed on it re-read the reinforcement
        /// information.
        /// </summary>
        public void UpdateReinforcementInfo() => Notify("ReinforcementInfo");

        private void Notify(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
