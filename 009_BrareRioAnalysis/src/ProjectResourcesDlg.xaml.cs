/*
 * Runs a modal WPF dialog that edits a project's materials, prestressing systems, cross sections,
 * actions, design result presets, project parameter choices and common settings, and can start a
 * purge. The constructor makes ProjectResourcesDlgData the DataContext and stores optional
 * management interfaces; a null interface makes its handlers return early, and some related
 * controls are hidden. List handlers pass create, edit, import and delete straight to the matching
 * interface, then patch or rebuild the bound collection in the dialog data, often revalidating so
 * each item's Complaint text matches the backend. Design result presets load the first time their
 * tab becomes visible and are written back only by OK. Purge closes the dialog with DialogResult
 * true and sets DoPurgeJob for the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;
using System.ComponentModel;

using Math = System.Math;

using BrareRio.DB;
using BrareRio.WPF;

namespace BrareRio.Analysis
{
    public partial class ProjectResourcesDlg : Window, INotifyPropertyChanged
    {
        #region CTORS

        /// <summary>
        /// Only data is required; each other argument may be null. Named controls are touched only
        /// after the InitializeComponent call below, so new control access must stay after it.
        /// </summary>
        public ProjectResourcesDlg(ProjectResourcesDlgData data,
                                   FeaxProjectCommonSettings prjData = null,
                                   ProjectParameterChoice pData = null,
                                   ICDBaseSystemAgent cdbSystemAgent = null,
                                   IMaterialsManagement matManagement = null,
                                   ICrossSectionsManagment csManagement = null,
                                   IActionsManagement actManagemenent = null,
                                   IPrestressingSystemManagment pssManagement = null,
                                   IDesignResultPresetManagement desResManagement = null)
        {
            // The exception carries no parameter name.
            if (data == null)
                throw new ArgumentNullException();
            _cdbSystemAgent = cdbSystemAgent;
            _matManagement = matManagement;
            _csManagement = csManagement;
            _actManagement = actManagemenent;
            _pssManagement = pssManagement;
            _desResManagement = desResManagement;

            // ProjectData and most handlers read the dialog data back by casting DataContext, so
            // replacing it with another type turns those handlers into no-ops.
            DataContext = data;

            OverrideCulture.InitializeComponent(this, InitializeComponent);

            // These two controls get prjData as a local DataContext instead of inheriting the
            // dialog data; a null prjData leaves them bound to nothing. The path button handlers
            // do nothing unless their DataContext is a FeaxProjectCommonSettings.
            Part_WorkingDirectoryOverride.DataContext = prjData;
            CoordiateSystemTypeCB.DataContext = prjData;

            // Hidden both when IsRxa is set and when no agent was passed.
            if (Application.Instance.IsRxa || _cdbSystemAgent == null)
                StartBigSystemDialogBtn.Visibility = Visibility.Collapsed;

            // The design echo set controls call back into these methods, each of which returns
            // false when _desResManagement is null.
            ColumnDesignEchoSetCtrl.EditAction = EditColumnDesignEchoSet;
            BeamDesignEchoSetCtrl.EditAction = EditBeamDesignEchoSet;
            SlabDesignEchoSetCtrl.EditAction = EditSlabDesignEchoSet;

            // Enabled only when at least one purge item has DoIt set; PurgeItemCheckBox_Checked
            // recomputes the same test later.
            PurgeStartBtn.IsEnabled = data.PurgeList.Where(i => i.DoIt).Count() > 0;

            // Without parameter choices the whole project parameter tab is collapsed.
            if (pData != null)
            {
                ProjectParameterTab.DataContext = pData;
                // The leading underscore turns the first character into the WPF access key. For
                // example, a format "Group {0}" with parameter name "PG" yields content "_Group
                // PG", shown as "Group PG" with G as the access key.
                PrimaryGroup_CB.Content = '_' + string.Format(LocalResources.Instance.GetString("PP_DLG_PARAM_PRIMARY_GROUP"), pData.PrimaryGroupParameterName);
                BrarerioLevel_CB.Content = '_' + string.Format(LocalResources.Instance.GetString("PP_DLG_PARAM_BRARERIO_LEVEL"), pData.BrarerioLevelParameterName);
                LoadDistributionArea_CB.Content = '_' + string.Format(LocalResources.Instance.GetString("PP_DLG_PARAM_LOAD_DISTRIBUTION"), pData.LoadDistributionAreaParameterName);
                UseExcentricity_CB.Content = '_' + string.Format(LocalResources.Instance.GetString("PP_DLG_PARAM_USE_EXCENTRICITY"), pData.UseExcentricityParameterName);
                EffectiveWidthOfTBeam_CB.Content = '_' + string.Format(LocalResources.Instance.GetString("PP_DLG_PARAM_EFFECTIVE_WIDTH_OF_T_BEAM"), pData.EffectiveWidthOfTBeamParameterName);
                ElementName_CB.Content = '_' + string.Format(LocalResources.Instance.GetString("PP_DLG_PARAM_ELEMENT_NAME"), pData.ElementNameParameterName);
                // A non-blank subsystem path parameter selects the three-placeholder text;
                // otherwise the plain subsystem text gets the name and load-take-down parameters
                // appended in parentheses.
                if (!String.IsNullOrWhiteSpace(pData.SubsystemPathParameterName))
                    SubsystemProperties_CB.Content = '_' + string.Format(LocalResources.Instance.GetString("PP_DLG_PARAM_SUBSYSTEM_NAME_PATH"), pData.SubsystemNameParameterName, pData.SubsystemPathParameterName, pData.UseForLoadTakeDownParameterName);
                else
                    SubsystemProperties_CB.Content = '_' + string.Format(LocalResources.Instance.GetString("PP_DLG_PARAM_SUBSYSTEM") + " ({0}, {1})", pData.SubsystemNameParameterName, pData.UseForLoadTakeDownParameterName);
                // The " ({0})" suffix is appended here, so this resource string needs no
                // placeholder of its own.
                ColumnDesignParameters_CB.Content = '_' + string.Format(LocalResources.Instance.GetString("PP_DLG_PARAM_COLUMN_DESIGN_RESULTS") + " ({0})", pData.UseColumnDesignParametersName);
                MeshDensity_CB.Content = '_' + string.Format(LocalResources.Instance.GetString("PP_DLG_PARAM_MESH_DENSITY"), pData.MeshDensityParameterName);
                SoilProfile_CB.Content = '_' + string.Format(LocalResources.Instance.GetString("PP_DLG_PARAM_SOIL_PROFILE"), pData.SoilProfileParameterName);
                DesignElementParameters_CB.Content = '_' + string.Format(LocalResources.Instance.GetString("PP_DLG_PARAM_WALL_DES_ELEMENTS"), pData.UseDesignElementParametersName);
            }
            else
                ProjectParameterTab.Visibility = Visibility.Collapsed;

            // Stays null unless the design code setting exists and reports a known country code.
            if (data.DesignCodeSetting != null && data.DesignCodeSetting.IsCountryCodeKnown)
                _currentCountryCode = data.DesignCodeSetting.SelectedCountryCode;

            // Both flags start from the same agent query and are false without an agent;
            // afterwards only AdvancedButton_Click and ApplyDesignCodeButton_Click change them,
            // and only to true.
            IsDesignCodeLocked = _cdbSystemAgent?.IsDesignCodeInitialized() ?? false;
            IsCdbSystemInitialized = _cdbSystemAgent?.IsDesignCodeInitialized() ?? false;
        }

        /// <summary>
        /// Analysis-settings-only mode: materials and all other management interfaces are null, so
        /// their tabs' handlers do nothing. The chained constructor runs first, so the null check
        /// here happens after full initialization.
        /// </summary>
        public ProjectResourcesDlg(ProjectResourcesDlgData data, FeaxProjectCommonSettings prjData, ICDBaseSystemAgent cdbManagement) :
            this(data, prjData, null, cdbManagement, null)
        {
            if (data == null || prjData == null || cdbManagement == null)
                throw new ArgumentNullException();
            ShowAnalysisSettingsOnly = true;
            ApplyDesignCodeButton.Visibility = Visibility.Collapsed;
        }
        #endregion CTORS

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The default empty name is the WPF convention for "all properties changed".
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Null if DataContext holds anything other than ProjectResourcesDlgData.
        /// </summary>
        public ProjectResourcesDlgData ProjectData => DataContext as ProjectResourcesDlgData;

        #region DisplayDetails
        private bool _showAnalysisSettingsOnly;
        /// <summary>
        /// Set to true only by the three-argument constructor; never reset.
        /// </summary>
        public bool ShowAnalysisSettingsOnly
        {
            get => _showAnalysisSettingsOnly;
            private set
            {
                if (value == _showAnalysisSettingsOnly)
                    return;
                _showAnalysisSettingsOnly = value;
                NotifyPropertyChanged(nameof(ShowAnalysisSettingsOnly));
            }
        }

        private bool _isDesignCodeLocked;
        /// <summary>
        /// Once true, ApplyDesignCodeButton_Click refuses to initialize the agent again.
        /// </summary>
        public bool IsDesignCodeLocked
        {
            get => _isDesignCodeLocked;
            private set
            {
                if (value == _isDesignCodeLocked)
                    return;
                _isDesignCodeLocked = value;
                NotifyPropertyChanged(nameof(IsDesignCodeLocked));
            }
        }

        private bool _isCdbSystemInitialized;
        public bool IsCdbSystemInitialized
        {
            get => _isCdbSystemInitialized;
            private set
            {
                if (value == _isCdbSystemInitialized)
                    return;
                _isCdbSystemInitialized = value;
                NotifyPropertyChanged(nameof(IsCdbSystemInitialized));
            }
        }

        /// <summary>
        /// Assigned only in the constructor, from a known design code.
        /// </summary>
        private DesignCodeCountry? _currentCountryCode;

        private string _workingDirectoryStandardPath;
        /// <summary>
        /// Public setter with change notification; nothing in this class assigns it.
        /// </summary>
        public string WorkingDirectoryStandardPath
        {
            get => _workingDirectoryStandardPath;
            set
            {
                if (value == _workingDirectoryStandardPath)
                    return;
                _workingDirectoryStandardPath = value;
                NotifyPropertyChanged(nameof(WorkingDirectoryStandardPath));
            }
        }
        #endregion
        #endregion

        #region PRIVATE - Button Callbacks

        /// <summary>
        /// Any of these may be null; every handler that calls one checks it first or uses a
        /// null-conditional call.
        /// </summary>
        private ICDBaseSystemAgent _cdbSystemAgent;
        private IMaterialsManagement _matManagement;
        private IPrestressingSystemManagment _pssManagement;
        private ICrossSectionsManagment _csManagement;
        private IActionsManagement _actManagement;
        private IDesignResultPresetManagement _desResManagement;

        /// <summary>
        /// Clearing the override string is how the working-directory override is reset.
        /// </summary>
        private void ResetPathButton_Click(object sender, RoutedEventArgs e)
        {
            var settings = (sender as Button)?.DataContext as FeaxProjectCommonSettings;
            if (settings != null)
                settings.BrarerioWorkingDirectoryOverride = String.Empty;
        }

        /// <summary>
        /// The folder browser starts at the current override when one is active, otherwise at the
        /// user's Personal (Documents) folder. Cancel or a blank selection leaves the setting
        /// unchanged.
        /// </summary>
        private void BrowsePathButton_Click(object sender, RoutedEventArgs e)
        {
            var settings = (sender as Button)?.DataContext as FeaxProjectCommonSettings;
            if (settings != null)
            {
                var dlg = new System.Windows.Forms.FolderBrowserDialog
                {
                    Description = LocalResources.Instance.GetString("PP_DLG_COMMON_PATH_SELECTION_PROMPT"), 
                    ShowNewFolderButton = true
                };

                if (settings.IsBrarerioWorkingDirectoryOverride)
                    dlg.SelectedPath = settings.BrarerioWorkingDirectoryOverride;
                else
                    dlg.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && !String.IsNullOrWhiteSpace(dlg.SelectedPath))
                    settings.BrarerioWorkingDirectoryOverride = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Pushes the current title, Z-axis direction and group divisor to the agent before opening
        /// its dialog, so the dialog starts from what the user sees. The values and the design code
        /// are read back only when the agent reports a change, which also locks the design code.
        /// </summary>
        private void AdvancedButton_Click(object sender, RoutedEventArgs e)
        {
            if (_cdbSystemAgent == null)
                return;

            if (DataContext is ProjectResourcesDlgData pData)
            {
                _cdbSystemAgent.Write(pData.DirectionOfZAxis, pData.ProjectTitle, pData.GroupDivisor);

                // EnsureHandle creates the native window handle if it does not exist yet, so the
                // agent always receives a valid owner handle.
                var hwnd = new WindowInteropHelper(this).EnsureHandle();
                var wasChanged = _cdbSystemAgent.StartAdvancedDialog(hwnd);

                if (wasChanged)
                {
                    int directionOfZAxis;
                    string projectTitle;
                    int groupDivisor;
                    _cdbSystemAgent.Read(out directionOfZAxis, out projectTitle, out groupDivisor);

                    pData.DirectionOfZAxis = directionOfZAxis;
                    pData.ProjectTitle = projectTitle;
                    pData.GroupDivisor = groupDivisor;

                    pData.DesignCodeSetting.SelectedCountryCode = _cdbSystemAgent.ReadDesignCode();

                    IsDesignCodeLocked = true;
                    IsCdbSystemInitialized = true;
                }
            }
        }

        /// <summary>
        /// Initializes the agent at most once: only while neither flag is set and only for a
        /// concrete country code, meaning neither "other" nor undefined. Setting both flags
        /// afterwards makes further clicks do nothing.
        /// </summary>
        private void ApplyDesignCodeButton_Click(object sender, RoutedEventArgs e)
        {
            if (_cdbSystemAgent == null)
                return;

            if (DataContext is ProjectResourcesDlgData pData)
            {
                if (!IsCdbSystemInitialized && 
                    !IsDesignCodeLocked &&
                    !pData.DesignCodeSetting.IsOtherCountryCode &&
                    !pData.DesignCodeSetting.IsCountryCodeUndefined)
                {
                    _cdbSystemAgent.Initialize(pData.DesignCodeSetting.SelectedCountryCode,
                        pData.DirectionOfZAxis, pData.ProjectTitle, pData.GroupDivisor);

                    IsDesignCodeLocked = true;
                    IsCdbSystemInitialized = true;
                }

            }
        }


        /// <summary>
        /// Replacing the interface after construction redirects every material handler to the new
        /// instance.
        /// </summary>
        public IMaterialsManagement MaterialManagement
        {
            get => _matManagement;
            set
            {
                if (ReferenceEquals(value, _matManagement))
                    return;
                _matManagement = value;
                NotifyPropertyChanged(nameof(MaterialManagement));
            }
        }
        /// <summary>
        /// The name is passed by ref so the backend can rename the material; the list item changes
        /// only on success. The Complaint is not refreshed here, only when the materials tab
        /// becomes visible or a material import succeeds.
        /// </summary>
        private void EditMat(MaterialListItem item)
        {
            if (item == null)
                return;
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _matManagement == null)
                return;

            var newName = item.Name;
            var editSucceeded = _matManagement.EditMaterial(item.Number, ref newName);
            if (editSucceeded)
            {
                item.Name = newName;
            }
        }

        private void EditMatBtn_Click(object sender, RoutedEventArgs e)
        {
            EditMat(MaterialsList.SelectedItem as MaterialListItem);
        }

        /// <summary>
        /// The new item is appended without validation, so its Complaint stays empty until
        /// CheckMaterials next runs.
        /// </summary>
        private void NewMatBtn_Click(object sender, RoutedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _matManagement == null)
                return;

            var success = _matManagement.CreateMaterial(out var newNumber, out var newName);
            if (success)
            {
                pData.Materials.Add(new MaterialListItem
                {
                    Name = newName,
                    Number = newNumber
                });
            }
        }

        /// <summary>
        /// An import can change the set of materials, so the list is rebuilt entirely from the
        /// backend and then revalidated.
        /// </summary>
        private void ImportMatBtn_Click(object sender, RoutedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _matManagement == null)
                return;

            var success = _matManagement.ImportMaterial();
            if (success)
            {
                pData.Materials.Clear();
                _matManagement.ListMaterials().ForEach(s => pData.Materials.Add(new MaterialListItem { Name = s.Name, Number = s.Number }));
                CheckMaterials();
            }
        }

        /// <summary>
        /// The selection is copied into a separate list first, because removing items from
        /// Materials changes SelectedItems while it would be enumerated. Without a management
        /// interface the items are still removed from the displayed list.
        /// </summary>
        private void RemoveMatBtn_Click(object sender, RoutedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null)
                return;
            int selectCount = MaterialsList.SelectedItems.Count;
            if (selectCount == 0)
                return;
            var selectedIndex = MaterialsList.SelectedIndex;
            var itmList = new List<MaterialListItem>(selectCount);
            var en = MaterialsList.SelectedItems.GetEnumerator();
            while (en.MoveNext())
            {
                if (en.Current is MaterialListItem item)
                {
                    itmList.Add(item);
                }
            }
            _matManagement?.DeleteMaterials(itmList.Select(i => i.Number).ToArray());
            foreach (var item in itmList)
            {
                pData.Materials.Remove(item);
            }

            // SelectedIndex is the first selected row. With five items, first selected index 4 and
            // two removed, Min(4, 2) selects the new last row; removing everything gives -1 and
            // clears the selection.
            MaterialsList.SelectedIndex = Math.Min(selectedIndex, pData.Materials.Count - 1);
        }
        private void MaterialItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditMat(MaterialsList.SelectedItem as MaterialListItem);
        }

        /// <summary>
        /// Only becoming visible triggers validation and focus; hiding does nothing.
        /// </summary>
        private void MaterialsTab_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue)
            {
                CheckMaterials();
                MaterialsList.Focus();
            }
        }

        /// <summary>
        /// Numbers are sorted ascending and msgs[i] is taken to belong to numbers[i], so the
        /// backend must answer in that order. With duplicate numbers, First always finds the same
        /// item: numbers [3, 3] assign msgs[0] and then msgs[1] to the first item, and the second
        /// keeps its old Complaint.
        /// </summary>
        private void CheckMaterials()
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _matManagement == null || pData.Materials.Count == 0)
                return;

            var numbers = (from m in pData.Materials orderby m.Number select m.Number).ToArray();
            _matManagement.ValidateMaterials(numbers, out var msgs);
            for (int i = 0, n = numbers.Length; i < n; ++i)
            {
                pData.Materials.First(m => m.Number == numbers[i]).Complaint = msgs[i];
            }
        }

        /// <summary>
        /// Same replace-and-notify pattern as MaterialManagement.
        /// </summary>
        public IPrestressingSystemManagment PrestressingSystemManagement
        {
            get => _pssManagement;
            set
            {
                if (ReferenceEquals(value, _pssManagement))
                    return;
                _pssManagement = value;
                NotifyPropertyChanged(nameof(PrestressingSystemManagement));
            }
        }

        /// <summary>
        /// After a successful edit only this item is revalidated, through the single-item check.
        /// The material list is then rebuilt from the backend without Complaint texts, and stays
        /// empty when no material interface is set.
        /// </summary>
        private void EditPSS(PrestressingSystemListItem item)
        {
            if (item == null)
                return;
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _pssManagement == null)
                return;

            var newName = item.Name;
            var editSucceeded = _pssManagement.EditPrestressingSystem(item.Number, ref newName);
            if (editSucceeded)
            {
                item.Name = newName;
                item.Complaint = _pssManagement.ValidatePrestressingSystem(item.Number);

                // Update Materials
                pData.Materials.Clear();
                _matManagement?.ListMaterials()
                        .ForEach(s => pData.Materials.Add(new MaterialListItem { Name = s.Name, Number = s.Number }));
            }
        }

        private void EditPSSBtn_Click(object sender, RoutedEventArgs e)
        {
            EditPSS(PrestressingSystemsList.SelectedItem as PrestressingSystemListItem);
        }

        /// <summary>
        /// New systems are appended without a Complaint; validation happens on edit or import.
        /// </summary>
        private void NewPSSBtn_Click(object sender, RoutedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _pssManagement == null)
                return;

            var success = _pssManagement.CreatePrestressingSystem(out var newNumber, out var newName);
            if (success)
                pData.PrestressingSystems.Add(new PrestressingSystemListItem() { Name = newName, Number = newNumber});

        }

        /// <summary>
        /// The list is rebuilt after import, and each system is validated one at a time while its
        /// item is created.
        /// </summary>
        private void ImportPSSBtn_Click(object sender, RoutedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _pssManagement == null)
                return;

            var success = _pssManagement.ImportPrestressingSystem();
            if (success)
            {
                pData.PrestressingSystems.Clear();
                _pssManagement.ListPrestressingSystems()
                              .ForEach(s => pData.PrestressingSystems.Add(
                                  new PrestressingSystemListItem { Name = s.Name, Number = s.Number, Complaint = _pssManagement.ValidatePrestressingSystem(s.Number) }));
            }
        }

        /// <summary>
        /// Same copy-then-remove and selection-clamping steps as RemoveMatBtn_Click; the backend
        /// call is skipped when no interface is set.
        /// </summary>
        private void RemovePSSBtn_Click(object sender, RoutedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null)
                return;
            int selectCount = PrestressingSystemsList.SelectedItems.Count;
            if (selectCount == 0)
                return;
            var selectedIndex = PrestressingSystemsList.SelectedIndex;
            var itmList = new List<PrestressingSystemListItem>(selectCount);
            var en = PrestressingSystemsList.SelectedItems.GetEnumerator();
            while (en.MoveNext())
            {
                if (en.Current is PrestressingSystemListItem item)
                {
                    itmList.Add(item);
                }
            }
            _pssManagement?.DeletePrestressingSystems(itmList.Select(i => i.Number).ToArray());
            foreach (var item in itmList)
            {
                pData.PrestressingSystems.Remove(item);
            }

            PrestressingSystemsList.SelectedIndex = Math.Min(selectedIndex, pData.PrestressingSystems.Count - 1);
        }

        /// <summary>
        /// Focuses the list on every visibility change, whether the tab is shown or hidden.
        /// </summary>
        private void PrestressingSystemsTab_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PrestressingSystemsList.Focus();
        }
        private void PrestressingSystemItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditPSS(PrestressingSystemsList.SelectedItem as PrestressingSystemListItem);
        }


        public ICrossSectionsManagment CrossSectionManagement
        {
            get => _csManagement;
            set
            {
                if (ReferenceEquals(value, _csManagement))
                    return;
                _csManagement = value;
                NotifyPropertyChanged(nameof(CrossSectionManagement));
            }
        }

        /// <summary>
        /// Raising a change for Number without assigning it makes any binding to Number re-read the
        /// item before the new name is set. The whole list is then revalidated, not just this item.
        /// </summary>
        private void EditCS(CrossSectionListItem item)
        {
            if (item == null)
                return;
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _csManagement == null)
                return;

            var newName = item.Name;
            var editSucceeded = _csManagement.EditCrossSection(item.Number, ref newName);
            if (editSucceeded)
            {
                item.NotifyPropertyChanged(nameof(CrossSectionListItem.Number));
                item.Name = newName;

                CheckCrossSections();
            }
        }

        private void EditCSBtn_Click(object sender, RoutedEventArgs e)
        {
            EditCS(CrossSectionsList.SelectedItem as CrossSectionListItem);
        }

        /// <summary>
        /// The new cross section is appended without validation.
        /// </summary>
        private void NewCSBtn_Click(object sender, RoutedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _csManagement == null)
                return;

            var success = _csManagement.CreateCrossSection(out var newNumber, out var newName);
            if (success)
            {
                pData.CrossSections.Add(new CrossSectionListItem { Number = newNumber, Name = newName });
            }
        }

        /// <summary>
        /// Copies SelectedItem, the first selected row; CrossSectionsList_SelectionChanged enables
        /// the copy button only when exactly one row is selected. On success the list is rebuilt
        /// from the backend so the copy appears in backend order, then revalidated.
        /// </summary>
        private void CopyCSBtn_Click(object sender, RoutedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _csManagement == null)
                return;

            int selectCount = CrossSectionsList.SelectedItems.Count;
            if (selectCount == 0)
                return;

            var success = _csManagement.CopyCrossSection((CrossSectionsList.SelectedItem as CrossSectionListItem).Number, out var newNumber, out var newName);
            if (success)
            {
                pData.CrossSections.Clear();
                _csManagement.ListCrossSections().ForEach(s => pData.CrossSections.Add(new CrossSectionListItem { Name = s.Name, Number = s.Number }));
                CheckCrossSections();
            }
        }

        /// <summary>
        /// After a successful import both the cross section list and the material list are rebuilt;
        /// only cross sections are revalidated.
        /// </summary>
        private void ImportCSBtn_Click(object sender, RoutedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _csManagement == null)
                return;

            var success = _csManagement.ImportCrossSection();
            if (success)
            {
                pData.CrossSections.Clear();
                _csManagement.ListCrossSections().ForEach(s => pData.CrossSections.Add(new CrossSectionListItem { Name = s.Name, Number = s.Number }));

                pData.Materials.Clear();
                _matManagement?.ListMaterials().ForEach(s => pData.Materials.Add(new MaterialListItem { Name = s.Name, Number = s.Number }));
                CheckCrossSections();
            }
        }

        /// <summary>
        /// Unlike the material and prestressing removal, this returns early when no management
        /// interface is set, so rows are never removed from the display alone.
        /// </summary>
        private void RemoveCSBtn_Click(object sender, RoutedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _csManagement == null)
                return;
            int selectCount = CrossSectionsList.SelectedItems.Count;
            if (selectCount == 0)
                return;
            var selectedIndex = CrossSectionsList.SelectedIndex;
            var en = CrossSectionsList.SelectedItems.GetEnumerator();
            var itmList = new List<CrossSectionListItem>(selectCount);
            while (en.MoveNext())
            {
                if (en.Current is CrossSectionListItem item)
                {
                    itmList.Add(item);
                }
            }

            _csManagement.DeleteCrossSections(itmList.Select(i => i.Number).ToArray());
            foreach (var item in itmList)
            {
                pData.CrossSections.Remove(item);
            }

            CrossSectionsList.SelectedIndex = Math.Min(selectedIndex, pData.CrossSections.Count - 1);
        }

        private void CrossSectionItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditCS(CrossSectionsList.SelectedItem as CrossSectionListItem);
        }

        /// <summary>
        /// Each time the tab is shown the list is rebuilt from the backend. An empty list returns
        /// before validation and also skips the Focus call; hiding the tab only focuses the list.
        /// </summary>
        private void CrossSectionsTab_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _csManagement == null)
                return;

            if ((bool)e.NewValue)
            {
                pData.CrossSections.Clear();
                _csManagement.ListCrossSections()
                            .ForEach(s => pData.CrossSections.Add(new CrossSectionListItem { Name = s.Name, Number = s.Number }));

                if (pData.CrossSections.Count == 0)
                    return;

                CheckCrossSections();
            }
            CrossSectionsList.Focus();
        }

        /// <summary>
        /// Public so other code can request revalidation. Messages and infos are parallel arrays
        /// indexed like the ascending number array, with the same duplicate-number caveat as
        /// CheckMaterials.
        /// </summary>
        public void CheckCrossSections()
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _csManagement == null)
                return;

            var numbers = (from m in pData.CrossSections orderby m.Number select m.Number).ToArray();
            _csManagement.ValidateCrossSections(numbers, out var msgs);
            _csManagement.GetCrossSectionInfos(numbers, out var infos);
            for (int i = 0, n = numbers.Length; i < n; ++i)
            {
                var itm = pData.CrossSections.First(m => m.Number == numbers[i]);
                itm.Info = infos[i];
                itm.Complaint = msgs[i];
            }
        }


        public IActionsManagement ActionsManagement
        {
            get => _actManagement;
            set
            {
                if (ReferenceEquals(value, _actManagement))
                    return;
                _actManagement = value;
                NotifyPropertyChanged(nameof(ActionsManagement));
            }
        }

        /// <summary>
        /// Each action's Name becomes the item's Id and its Comment becomes the displayed Name. The
        /// list is reloaded every time the tab is shown; focus is set on show and on hide.
        /// </summary>
        private void ActionsTab_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _actManagement == null)
                return;

            if ((bool)e.NewValue && ActionsTab != null)
            {
                var al = _actManagement.ListActions();
                pData.Actions.Clear();
                al.ToList().ForEach(a => pData.Actions.Add(new ActionListItem { Id = a.Name, Name = a.Comment }));
            }
            ActionsListBox.Focus();
        }

        /// <summary>
        /// EditActions opens one editor for all actions and returns no result, so the list is
        /// always reloaded afterwards.
        /// </summary>
        private void EditAction()
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null || _actManagement == null)
                return;

            _actManagement.EditActions();

            var al = _actManagement.ListActions();
            pData.Actions.Clear();
            al.ToList().ForEach(a => pData.Actions.Add(new ActionListItem { Id = a.Name, Name = a.Comment }));

        }

        private void EditActionBtn_Click(object sender, RoutedEventArgs e)
        {
            EditAction();
        }

        private void ActionItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditAction();
        }

        /// <summary>
        /// Unlike the other management properties, assignment raises no PropertyChanged.
        /// </summary>
        public IDesignResultPresetManagement DesignResultPresetManagement
        {
            get => _desResManagement;
            set
            {
                if (ReferenceEquals(value, _desResManagement))
                    return;
                _desResManagement = value;
            }
        }
        /// <summary>
        /// Presets are read only once per dialog: the null check on _columnDesignEchoSets skips
        /// reloading on later visits, so edits made in the control survive tab switches until OK
        /// writes them back.
        /// </summary>
        private void ColumnDesignResultPresetTab_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_desResManagement == null)
                return;

            if ((bool)e.NewValue && ColumnDesignResultPresetTab != null && _columnDesignEchoSets == null)
            {
                _columnDesignEchoSets = new ObservableCollection<IDesignEchoSet>(_desResManagement.ListColumnDesignResultPresets());
                ColumnDesignEchoSetCtrl.ListItems = _columnDesignEchoSets;
            }
        }

        /// <summary>
        /// Same load-once rule as the column presets, for beam presets.
        /// </summary>
        private void BeamDesignResultPresetTab_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_desResManagement == null)
                return;

            if ((bool)e.NewValue && BeamDesignResultPresetTab != null && _beamDesignEchoSets == null)
            {
                _beamDesignEchoSets = new ObservableCollection<IDesignEchoSet>(_desResManagement.ListBeamDesignResultPresets());
                BeamDesignEchoSetCtrl.ListItems = _beamDesignEchoSets;
            }
        }

        /// <summary>
        /// Same load-once rule, for slab presets.
        /// </summary>
        private void SlabDesignResultPresetTab_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_desResManagement == null)
                return;

            if ((bool)e.NewValue && SlabDesignResultPresetTab != null && _slabDesignEchoSets == null)
            {
                _slabDesignEchoSets = new ObservableCollection<IDesignEchoSet>(_desResManagement.ListSlabDesignResultPresets());
                SlabDesignEchoSetCtrl.ListItems = _slabDesignEchoSets;
            }
        }

        /// <summary>
        /// Each collection stays null until its tab has been shown once, and OkButton_Click passes
        /// it to the update call even then.
        /// </summary>
        private ObservableCollection<IDesignEchoSet> _columnDesignEchoSets;
        private ObservableCollection<IDesignEchoSet> _beamDesignEchoSets;
        private ObservableCollection<IDesignEchoSet> _slabDesignEchoSets;

        /// <summary>
        /// Handed to the column echo set control as its edit callback; the result comes from the
        /// management interface.
        /// </summary>
        private bool EditColumnDesignEchoSet(IDesignEchoSet echoSet)
        {
            if (_desResManagement == null)
                return false;

            return _desResManagement.EditColumnDesignEchoSet(echoSet);
        }

        private bool EditBeamDesignEchoSet(IDesignEchoSet echoSet)
        {
            if (_desResManagement == null)
                return false;

            return _desResManagement.EditBeamDesignEchoSet(echoSet);
        }

        private bool EditSlabDesignEchoSet(IDesignEchoSet echoSet)
        {
            if (_desResManagement == null)
                return false;

            return _desResManagement.EditSlabDesignEchoSet(echoSet);
        }

        /// <summary>
        /// Works only when the button's DataContext is a ProjectParameterChoice; otherwise the
        /// click is ignored.
        /// </summary>
        private void SelectAllPrjParamsBtn_Click(object sender, RoutedEventArgs e)
        {
            var pData = (sender as Button)?.DataContext as ProjectParameterChoice;
            if (pData == null)
                return;
            SetAllPrjParams(pData, true);
        }

        private void DeselectAllPrjParamsBtn_Click(object sender, RoutedEventArgs e)
        {
            var pData = (sender as Button)?.DataContext as ProjectParameterChoice;
            if (pData == null)
                return;
            SetAllPrjParams(pData, false);
        }

        /// <summary>
        /// Sets all eleven Use flags, one per parameter label filled in the constructor; a new
        /// parameter needs a line here as well as its label there.
        /// </summary>
        private void SetAllPrjParams(ProjectParameterChoice pData, bool onoff)
        {
            pData.UsePrimaryGroup = onoff;
            pData.UseBrarerioLevel = onoff;
            pData.UseLoadDistributionArea = onoff;
            pData.UseExcentricity = onoff;
            pData.UseEffectiveWidthOfTBeam = onoff;
            pData.UseElementName = onoff;
            pData.UseSubsystemProperties = onoff;
            pData.UseColumnDesignParameters = onoff;
            pData.UseMeshDensity = onoff;
            pData.UseSoilProfile = onoff;
            pData.UseDesignElementParameters = onoff;
        }

        /// <summary>
        /// While the purge tab is visible OK is hidden, with its layout space kept, so that tab
        /// ends only through the purge start button or Cancel.
        /// </summary>
        private void PurgeTab_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Ok_Btn.Visibility = Visibility.Hidden;
            }
            else
            {
                Ok_Btn.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Recomputes the same at-least-one-DoIt test the constructor uses to enable the purge
        /// start button.
        /// </summary>
        private void PurgeItemCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null)
                return;

            PurgeStartBtn.IsEnabled = pData.PurgeList.Where(i => i.DoIt).Count() > 0;
        }

        /// <summary>
        /// Marks every purge item; the start button's enabled state is not recomputed here.
        /// </summary>
        private void PurgeAllBtn_Click(object sender, RoutedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null)
                return;

            pData.PurgeList.ForEach(i => i.DoIt = true);
        }
        /// <summary>
        /// Does nothing unless at least one item is marked. DoPurgeJob lets the caller tell a purge
        /// apart from OK, since both close with DialogResult true; preset collections are not
        /// written back on this path.
        /// </summary>
        private void StartPurgeButton_Click(object sender, RoutedEventArgs e)
        {
            var pData = DataContext as ProjectResourcesDlgData;
            if (pData == null)
                return;

            if (pData.PurgeList.Where(i => i.DoIt).Count() == 0)
                return;

            pData.DoPurgeJob = true;
            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// The materials list gets the initial keyboard focus.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MaterialsList.Focus();
        }

        /// <summary>
        /// Prevent ToolTips from appearing on control items whose value is empty.
        /// </summary>
        private void Complaint_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // A ToolTip that is not a string, or is null, also counts as empty, because the as
            // cast yields null.
            if (sender is Control control && string.IsNullOrWhiteSpace(control.ToolTip as string))
                e.Handled = true;
        }

        /// <summary>
        /// Writes the preset collections back through the interface before closing; material,
        /// prestressing, cross section and action changes were already sent to their interfaces
        /// when made.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            _desResManagement?.UpdateColumnDesignEchoSets(_columnDesignEchoSets);
            _desResManagement?.UpdateBeamDesignEchoSets(_beamDesignEchoSets);
            _desResManagement?.UpdateSlabDesignEchoSets(_slabDesignEchoSets);

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Only the preset write-back is skipped; backend changes made by other handlers while the
        /// dialog was open stay in place.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Opens the help page for data management.
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpViewingUtil.ShowFEAX("cmdref/manage/data_management.html");
        }

        /// <summary>
        /// Set by an item's preview mouse-down and read and cleared by the owning list's mouse-up,
        /// so each click is judged on its own.
        /// </summary>
        private bool itemhit = false;
        private void ListBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // If you click inside a ListBox but not on any item, or if it too close, those items will be unselected
            var lb = sender as ListBox;

            if (lb != null)
            {
                // A single click that hit no item clears the selection; a double click keeps it.
                if (e.ClickCount == 1 && !itemhit)
                {
                    lb.SelectedIndex = -1;
                }
                itemhit = false;
            }
        }

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            itemhit = true;
        }

        /// <summary>
        /// Copy works on one cross section, so the button is enabled only for exactly one selected
        /// row. The null check covers a selection change arriving before the button field is
        /// assigned.
        /// </summary>
        private void CrossSectionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;

            if (lb != null && CopyCrossSectionBtn != null)
                CopyCrossSectionBtn.IsEnabled = lb.SelectedItems?.Count == 1;
        }

        /// <summary>
        /// Clicking a purge row toggles its DoIt flag and clears the selection, so the same row can
        /// be clicked again. UnselectAll raises this event again with no added items, and the
        /// AddedItems check stops that second event from toggling back.
        /// </summary>
        private void PurgeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox lb && e.AddedItems.Count > 0)
            {
                // DoIt is toggled here without recomputing the purge start button's enabled state.
                if (lb.SelectedItem is PurgeListItem item)
                {
                    item.DoIt = !item.DoIt;
                }

                lb.UnselectAll();
            }
        }
        #endregion
    }
}
