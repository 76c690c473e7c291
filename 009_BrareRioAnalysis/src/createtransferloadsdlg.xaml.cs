/*
 * Holds the settings of the transfer loads dialog and keeps them in a Revit view's dictionary
 * under a fixed key, so they can be restored the next time the dialog opens. The caller loads the
 * data with DeserializeFromView, which returns null when nothing usable is stored, passes it to
 * the window as its DataContext, and stores it again with SerializeToView. The window's OK and
 * Cancel buttons only set DialogResult and close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Windows;

using Autodesk.Revit.DB;
using System.Diagnostics.CodeAnalysis;

using Math = System.Math;
using System.Runtime.Serialization;
using BrareRio.DBUtils;
using BrareRio.Analysis.UI;
using BrareRio.WPF;
using System.Windows.Markup;

namespace BrareRio.Analysis
{
    [Serializable]
    public class CreateTransferLoadsDlgData : INotifyPropertyChanged
    {
        #region Private Static members

        /// <summary>
        /// SerializeToView writes and DeserializeFromView reads under this same key, so changing it
        /// orphans settings already stored in views.
        /// </summary>
        private static readonly string _storageKey = "ELBENOR_CREATE_TRANSF_LOADS_DLG_SETTINGS";
        #endregion // Private Static Members

        #region Properties

        public string CurrentSubsystemName { get; set; } = string.Empty;

        public List<string> SourceSubsystems { get; set; } = new List<string>();

        public int SelectedSourceSubsystemIndex { get; set; }

        public string SelectedSourceSubsystem
        {
            get
            {
                if (SourceSubsystems == null || SourceSubsystems.Count == 0) { return string.Empty; }
                // A negative index, such as -1, falls back to the first subsystem.
                return SourceSubsystems[Math.Max(SelectedSourceSubsystemIndex, 0)];
            }
        }

        public bool DeleteExistingSubsystemLoads { get; set; } = true;

        public List<CreateTransferLoadDlgLoadNature> LoadNatures { get; set; } = new List<CreateTransferLoadDlgLoadNature>();
        #endregion //Properties

        /// <summary>
        /// Ensures LoadNatures is non-null and resets DeleteExistingSubsystemLoads to true,
        /// overriding any stored value.
        /// </summary>
        private void SetDefaults(StreamingContext sc)
        {
            if (LoadNatures == null) { LoadNatures = new List<CreateTransferLoadDlgLoadNature>(); }

            DeleteExistingSubsystemLoads = true;
        }

        /// <summary>
        /// Before storing, the load case number of every nature whose number input is disabled is
        /// set to 0, so no stale number is stored for it.
        /// </summary>
        public void SerializeToView(Autodesk.Revit.DB.View view)
        {
            foreach (var nature in LoadNatures)
            {
                if (!nature.IsLoadCaseNumberInputEnabled) { nature._loadCaseNumber = 0; }
            }
            var storage = new DBUtils.ElementDictionaryAccess(view);
            storage.serializeToDictionary<CreateTransferLoadsDlgData>(_storageKey, this);
        }

        public static CreateTransferLoadsDlgData DeserializeFromView(Autodesk.Revit.DB.View view)
        {
            CreateTransferLoadsDlgData data = null;
            var storage = new DBUtils.ElementDictionaryAccess(view);
            // Null is returned both when nothing is stored and when reading fails, so the caller
            // must supply its own defaults.
            if (storage.deserializeFromDictionary(_storageKey, out data) && data != null)
            {
                // Null lists are replaced by empty ones so callers can iterate without null
                // checks.
                if (data.SourceSubsystems == null)
                {
                    data.SourceSubsystems = new List<string>();
                }

                if (data.LoadNatures == null)
                {
                    data.LoadNatures = new List<CreateTransferLoadDlgLoadNature>();
                }

                return data;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The event is excluded from serialization, so subscribers are never stored with the
        /// settings.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }


    /// <summary>
    /// Interaction logic for CreateTransferLoadsDlg.xaml
    /// </summary>
    public partial class CreateTransferLoadsDlg : Window
    {
        /// <summary>
        /// The data is assigned before OverrideCulture.InitializeComponent loads the XAML, so
        /// bindings resolve against it as the controls are created.
        /// </summary>
        public CreateTransferLoadsDlg(CreateTransferLoadsDlgData data)
        {
            this.DataContext = data;
            OverrideCulture.InitializeComponent(this, InitializeComponent);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns true, and the caller reads the edited values from the same data
            // object it passed in.
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help page for the transfer loads command.
            HelpViewingUtil.ShowFEAX(@"cmdref/utilities/transfer_loads.html");
        }
    }
}
