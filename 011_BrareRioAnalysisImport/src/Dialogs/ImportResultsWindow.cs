/*
 * Drives a Revit import dialog built on a ReinforcementConfigWindow, with a lateral menu on the
 * left and a scrolled settings panel on the right that shows one of three tabs: element selection,
 * analysis import or design import. Settings are kept per import type in m_data, and every tab
 * switch first saves the visible control into m_data before the next control is rebuilt from it.
 * The selection tab chooses between two SelectionManager instances: everything in the active view,
 * or a selection the user renews. Callers read the window through Window, collect the final
 * settings with getData and validate them with checkData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using BrareRio.Revit;
using BrareRio.Revit.Dialogs;
using BrareRio.Revit.Reinforcement;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.ResultsBuilder;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Windows.Controls;
using System.Threading;
using Grid = System.Windows.Controls.Grid;



namespace BrareRio.Analysis.Import.Dialogs
{
    /// <summary>
    /// Owns the dialog's state and event handlers; Dispose must be called to restore the UI culture
    /// and close the underlying window.
    /// </summary>
    public class ImportResultsWindow: IDisposable
    {
        public enum ImportErrorCode
        {
            NoError,
            Parameters,
            NoSelection,
            NoResults,
            PartialResults
        }

        public enum ImportType
        {
            Analysis,
            Design
        }

        public enum SelectionMode
        {
            All,
            SelectionSet
        }

        /// <summary>
        /// Underlying dialog that provides the title, icon, MainPanel grid and culture handling.
        /// </summary>
        private ReinforcementConfigWindow m_base;

        protected ResourceProvider m_rp;

        /// <summary>
        /// Import settings keyed by import type; both keys are filled in the constructor and read
        /// by every tab builder and save method.
        /// </summary>
        private Dictionary<ImportType, ImportConfigData> m_data;

        private Document m_revitDocument;
        private ScrolledControl m_mainControl;
        private MenuControl m_lateralMenu;

        /// <summary>
        /// Localized tab names; they serve both as menu item labels and as the keys that
        /// switchTabOnClick and deactivateOnClick compare against. They are static, so each new
        /// window overwrites them.
        /// </summary>
        private static string m_generalSettings;
        private static string m_reinforcementSettings;
        private static string m_AnalysisSettings;

        private CdbSelectionManager m_cdbManager;
        /// <summary>
        /// One SelectionManager per mode, so switching modes does not discard the other mode's
        /// items.
        /// </summary>
        private Dictionary<SelectionMode, SelectionManager> m_selection;

        private SelectionMode m_selectionMode;

        private Autodesk.Revit.DB.Units m_units;

        /// <summary>
        /// Deferred LINQ projection over the package list, enumerated again each time an analysis
        /// or design control is built.
        /// </summary>
        private IEnumerable<string> m_resPacksNames;

        public ImportResultsWindow(ExternalCommandData revit)
        {
            // The add-in identifier cast is passed through unchanged; the same value is used for
            // the resource provider below.
            m_base = new ReinforcementConfigWindow((ResourceProvider.RevitAddin)3);

            m_revitDocument = revit.Application.ActiveUIDocument.Document;

            m_data = new Dictionary<ImportType, ImportConfigData>();
            // Both entries are created up front so later m_data[type] lookups never miss.
            m_data[ImportType.Design] = new ImportConfigData(ImportType.Design);
            m_data[ImportType.Analysis] = new ImportConfigData(ImportType.Analysis);            

            //prepare for cdb link to main system
            m_cdbManager = new CdbSelectionManager(m_revitDocument);

            //prepare selection settings
            m_selectionMode = SelectionMode.All;
            m_selection = new Dictionary<SelectionMode, SelectionManager>();
            // Both managers use DirectAll: the SelectionSet one only gets a filtering call here,
            // while the All one is filled immediately from the active view.
            m_selection[SelectionMode.SelectionSet] = new SelectionManager(revit, SelectionManager.SelectionSetType.DirectAll);
            m_selection[SelectionMode.SelectionSet].filterSelection(false);
            m_selection[SelectionMode.All] = new SelectionManager(revit, SelectionManager.SelectionSetType.DirectAll);
            m_selection[SelectionMode.All].selectAllInActiveView(null, 1);

            m_units = m_revitDocument.GetUnits();

            List<ResultsPackage> rPs = ResultsPackageCreator.getResultsPackages(m_revitDocument);
            m_resPacksNames = rPs.Select(pack => pack.AnalysisName);


            //create resourceprovider for import plugin

            m_rp = ResourceProvider.create("BrareRio.Analysis.Import.Properties.Resources", this.GetType().Assembly, (ResourceProvider.RevitAddin)3);

            m_base.Title = m_rp.GetString("SAI_DLG_WINDOW_TITLE");

            System.Windows.Media.ImageSource icon = ResourceHelper.GetEmbeddedPng(this.GetType().Assembly, "BrareRio.Analysis.Import.Images.brarerio_16.png");
            m_base.Icon = icon;

            // These strings must be set before addLateralMenu, which uses them as item names.
            m_generalSettings = m_rp.GetString("SAI_DLG_MENU_SELECTION");
            m_reinforcementSettings = m_rp.GetString("SAI_DLG_MENU_DESIGN");
            m_AnalysisSettings = m_rp.GetString("SAI_DLG_MENU_ANALYSIS");

            // Order matters: addLateralMenu runs while m_mainControl is still null, so any early
            // menu event is ignored by the null guards in the handlers, and setSelectionSettings
            // needs the scrolled panel that addContent creates.
            addLateralMenu();
            addContent();

            setSelectionSettings();
        }

        public ReinforcementConfigWindow Window
        {
            get { return m_base; }
            private set { m_base = value; }
        }

        /// <summary>
        /// Puts the thread's UI culture back to the one the base window recorded, if any, and then
        /// closes the window.
        /// </summary>
        public void Dispose()
        {
            if (m_base.CurrentRevitCulture != null)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = m_base.CurrentRevitCulture;
            }

            m_base.Close();
        }

        /// <summary>
        /// Returns the manager for the current mode; the caller gets the All or SelectionSet items
        /// depending on the last saved radio choice.
        /// </summary>
        public SelectionManager Selection
        {
            get { return m_selection[m_selectionMode]; }
        }

        /// <summary>
        /// Places the scrolled panel in row 0, column 1 of MainPanel, next to the lateral menu in
        /// column 0.
        /// </summary>
        private void addContent()
        {
            m_mainControl = new ScrolledControl("MainScrollControl");
            m_mainControl.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            m_base.MainPanel.Children.Add(m_mainControl);

            Grid.SetRow(m_mainControl, 0);
            Grid.SetColumn(m_mainControl, 1);

        }

        /// <summary>
        /// Rebuilds the selection tab. The settings control spans columns 0–1, and column 2 shows
        /// either a 3D preview of the current items or a placeholder image when there are none.
        /// </summary>
        private void setSelectionSettings()
        {
            m_mainControl.scrolledPanel.Children.Clear();

            SelectionControl generalControl = createGeneralSettingsControl(m_generalSettings);
            m_mainControl.scrolledPanel.Children.Add(generalControl);

            Grid.SetColumn(generalControl, 0);
            Grid.SetColumnSpan(generalControl, 2);

            if (m_selection[m_selectionMode].HasLinearItems || m_selection[m_selectionMode].HasSurfaceItems)
            {
                ViewControl viewControl = new ViewControl();
                // Surface items are drawn first, followed by linear items.
                viewControl.drawGeometry(m_selection[m_selectionMode].SurfaceItems.Concat(m_selection[m_selectionMode].LinearItems));

                m_mainControl.scrolledPanel.Children.Add(viewControl);

                Grid.SetColumn(viewControl, 2);
            }
            else
            {
                System.Windows.Media.ImageSource image = ResourceHelper.GetEmbeddedPng(this.GetType().Assembly, "BrareRio.Analysis.Import.Images.rcg_Create_NoElements_250x350.png");
                ImageControl imageControl = new ImageControl("Gen_pic", image);
                m_mainControl.scrolledPanel.Children.Add(imageControl);

                Grid.SetColumn(imageControl, 2);
            }
        }

        /// <summary>
        /// Sets the radio buttons from the current mode (RadioButton3 for SelectionSet,
        /// RadioButton4 for All) and wires the selection and mode events back to this window.
        /// </summary>
        private SelectionControl createGeneralSettingsControl(string name)
        {
            SelectionControl generalControl = new SelectionControl(name);

            if (m_selectionMode == SelectionMode.SelectionSet)
            {
                generalControl.RadioButton3.IsChecked = true;
                generalControl.RadioButton4.IsChecked = false;
            }
            else
            {
                generalControl.RadioButton4.IsChecked = true;
                generalControl.RadioButton3.IsChecked = false;
            }
                
            generalControl.setSelectionEvent += new SelectionControl.setSelectionOnClick(setSelectionOnClick);
            generalControl.setSelectionModeEvent += new SelectionControl.setSelectionModeChanged(setSelectionModeChanged);

            return generalControl;
        }

        /// <summary>
        /// Rebuilds the design tab with a static image in column 2; the image is loaded from a
        /// different resource namespace than the selection tab's placeholder.
        /// </summary>
        private void setReinforcementSettings()
        {
            m_mainControl.scrolledPanel.Children.Clear();

            ReinforcementControl reinforceControl = createReinforcementControl(m_reinforcementSettings);
            m_mainControl.scrolledPanel.Children.Add(reinforceControl);

            Grid.SetColumn(reinforceControl, 0);
            Grid.SetColumnSpan(reinforceControl, 2);

            System.Windows.Media.ImageSource image = ResourceHelper.GetEmbeddedPng(this.GetType().Assembly, "BrareRio.Reinforcement3D.Images.rcg_Create_NoElements_250x350.png");
            ImageControl imageControl = new ImageControl("settings_pic", image);
            m_mainControl.scrolledPanel.Children.Add(imageControl);

            Grid.SetColumn(imageControl, 2);
        }

        /// <summary>
        /// Builds the design control and restores saved values. The source combo box lists the
        /// related systems, plus the saved source file when it exists on disk and is not already
        /// listed. If nothing matches the saved source, the first entry is selected, and it is
        /// stored as the source only when none was saved. For example, with related systems [A, B]
        /// and an empty saved source, A is selected and stored.
        /// </summary>
        private ReinforcementControl createReinforcementControl(string name)
        {
            List<string> relCDB = m_cdbManager.getRelatedSystems();

            string suggestion = m_data[ImportType.Design].m_target;
            if (string.IsNullOrEmpty(suggestion))
                suggestion = "BrareRio_Reinforcement_" + Path.GetFileNameWithoutExtension(m_revitDocument.PathName);

            // The default target name is "BrareRio_Reinforcement_" plus the model file name
            // without extension. For example, a model saved as Tower.rvt gives
            // BrareRio_Reinforcement_Tower.
            ReinforcementControl reinforceControl = new ReinforcementControl(name, suggestion, relCDB.Count > 0, m_resPacksNames, m_revitDocument.PathName);

            // (re)store settings (if possible)
            if (relCDB.Count > 0 || File.Exists(m_data[ImportType.Design].m_sourceName))
            {
                bool found = false;

                foreach (string cdb in relCDB)
                {
                    ComboBoxItem cdbItem = generateComboBoxItemForString(cdb, cdb == m_data[ImportType.Design].m_sourceName);
                    reinforceControl.ComboBox_01.Items.Add(cdbItem);
                    found |= cdb == m_data[ImportType.Design].m_sourceName;
                }
                // A saved source that is a file outside the related list is added and selected, so
                // a previous choice survives a reopen.
                if (!relCDB.Contains(m_data[ImportType.Design].m_sourceName) && File.Exists(m_data[ImportType.Design].m_sourceName))
                {
                    ComboBoxItem cdbItem = generateComboBoxItemForString(m_data[ImportType.Design].m_sourceName, true);
                    reinforceControl.ComboBox_01.Items.Add(cdbItem);
                    found = true;
                }
                if (!found)
                {
                    // When nothing matched, index 0 is selected. A non-blank saved source that
                    // matches nothing stays in m_data unchanged while the combo box shows the
                    // first entry.
                    reinforceControl.ComboBox_01.SelectedIndex = 0;

                    if (string.IsNullOrWhiteSpace(m_data[ImportType.Design].m_sourceName))
                    {
                        m_data[ImportType.Design].m_sourceName = (reinforceControl.ComboBox_01.SelectedItem as ComboBoxItem).Content.ToString();
                    }

                }

                string cdbname = (reinforceControl.ComboBox_01.SelectedItem as ComboBoxItem).Content.ToString();
                m_data[ImportType.Design].m_typeCdb = m_cdbManager.defineSystemType(cdbname);

                // The first saved load case is passed as the preselection, or 0 when none is
                // saved.
                reinforceControl.setDesignCasesCDB(cdbname, m_cdbManager, m_data[ImportType.Design].m_lc.Count > 0 ? m_data[ImportType.Design].m_lc.First() : 0);

                // Import is enabled only when it was requested and at least one load case is
                // stored; m_create is then forced to match, so a request without load cases is
                // switched off here.
                reinforceControl.ImportItem.IsEnable = m_data[ImportType.Design].m_create && m_data[ImportType.Design].m_lc.Count > 0;
                if (m_data[ImportType.Design].m_create != reinforceControl.ImportItem.IsEnable)
                {
                    m_data[ImportType.Design].m_create = reinforceControl.ImportItem.IsEnable;
                }
                
            }
            else
            {

                // With no source available, the controls only mirror the saved create flag.
                reinforceControl.ImportItem.IsEnable = m_data[ImportType.Design].m_create;
                reinforceControl.CheckBox01.IsEnabled = m_data[ImportType.Design].m_create;
            }

            // adding events to controls
            reinforceControl.setImageEvent += new ReinforcementControl.setImageImport(setImageImport);
            
            return reinforceControl;
        }

        /// <summary>
        /// Rebuilds the analysis tab in the same layout as the design tab.
        /// </summary>
        private void setAnalysisSettings()
        {
            m_mainControl.scrolledPanel.Children.Clear();

            AnalysisControl reinforceControl = createAnalysisControl(m_AnalysisSettings);
            m_mainControl.scrolledPanel.Children.Add(reinforceControl);

            Grid.SetColumn(reinforceControl, 0);
            Grid.SetColumnSpan(reinforceControl, 2);

            System.Windows.Media.ImageSource image = ResourceHelper.GetEmbeddedPng(this.GetType().Assembly, "BrareRio.Reinforcement3D.Images.rcg_Create_NoElements_250x350.png");
            ImageControl imageControl = new ImageControl("settings_pic", image);
            m_mainControl.scrolledPanel.Children.Add(imageControl);

            Grid.SetColumn(imageControl, 2);
        }

        /// <summary>
        /// Same restore logic as createReinforcementControl, with two differences: the saved code
        /// is passed to the control, and the whole load-case list (or null when it is empty) is
        /// handed over for preselection.
        /// </summary>
        private AnalysisControl createAnalysisControl(string name)
        {
            List<string> relCDB = m_cdbManager.getRelatedSystems();

            string suggestion = m_data[ImportType.Analysis].m_target;
            if (string.IsNullOrEmpty(suggestion))
                suggestion = "BrareRio_FEA_" + Path.GetFileNameWithoutExtension(m_revitDocument.PathName);

            AnalysisControl analysisControl = new AnalysisControl(name, suggestion, relCDB.Count > 0, m_data[ImportType.Analysis].m_code, 
                m_resPacksNames, m_revitDocument.PathName);
            
            // (re)store settings (if possible)
            if (relCDB.Count > 0 || File.Exists(m_data[ImportType.Analysis].m_sourceName))
            {
                bool found = false;

                foreach (string cdb in relCDB)
                {
                    ComboBoxItem cdbItem = generateComboBoxItemForString(cdb, cdb == m_data[ImportType.Analysis].m_sourceName);
                    analysisControl.ComboBox_01.Items.Add(cdbItem);
                    found |= cdb == m_data[ImportType.Analysis].m_sourceName;
                }
                if (!relCDB.Contains(m_data[ImportType.Analysis].m_sourceName) && File.Exists(m_data[ImportType.Analysis].m_sourceName))
                {
                    ComboBoxItem cdbItem = generateComboBoxItemForString(m_data[ImportType.Analysis].m_sourceName, true);
                    analysisControl.ComboBox_01.Items.Add(cdbItem);
                    found = true;
                }
                if (!found)
                {
                    analysisControl.ComboBox_01.SelectedIndex = 0;

                    if (string.IsNullOrWhiteSpace(m_data[ImportType.Analysis].m_sourceName))
                    {
                        m_data[ImportType.Analysis].m_sourceName = (analysisControl.ComboBox_01.SelectedItem as ComboBoxItem).Content.ToString();
                    }

                }

                string cdbname = (analysisControl.ComboBox_01.SelectedItem as ComboBoxItem).Content.ToString();
                m_data[ImportType.Analysis].m_typeCdb = m_cdbManager.defineSystemType(cdbname);

                List<int> dataLCs;
                if (m_data[ImportType.Analysis].m_lc.Count > 0)
                    dataLCs = m_data[ImportType.Analysis].m_lc;
                else
                    dataLCs = null;

                analysisControl.setLoadCasesCDB(cdbname, m_cdbManager, dataLCs);
                // Unlike the design tab, m_create is not tied to having load cases here; getData
                // applies that rule later.
                analysisControl.ImportItem.IsEnable = m_data[ImportType.Analysis].m_create;
            }
            else
            {
                analysisControl.ImportItem.IsEnable = m_data[ImportType.Analysis].m_create;
                analysisControl.CheckBox01.IsEnabled = m_data[ImportType.Analysis].m_create;
            }

            // adding events to controls
            analysisControl.setImageEvent += new AnalysisControl.setImageImport(setImageImport);
            
            return analysisControl;
        }

        /// <summary>
        /// Saves whichever known settings control comes first in the panel and returns that save's
        /// result. It returns false when no known control is found, and switchTabOnClick then
        /// leaves the current tab in place.
        /// </summary>
        private bool saveRfcData()
        {
            foreach (object o in m_mainControl.scrolledPanel.Children)
            {
                
                if (o.GetType() == typeof(SelectionControl))
                    return saveSelectionSettings(o as SelectionControl);
                if (o.GetType() == typeof(AnalysisControl))
                    return saveAnalysisSettings(o as AnalysisControl);
                if (o.GetType() == typeof(ReinforcementControl))
                    return saveReinforcementSettings(o as ReinforcementControl);
            }
            return false;
        }

        /// <summary>
        /// Builds a fresh, undisplayed analysis control from m_data and saves from it, so the
        /// source type is resolved again from the combo box's current default.
        /// </summary>
        private bool refreshDataAnalysis()
        {
            AnalysisControl aC = createAnalysisControl(m_AnalysisSettings);
            if (aC != null)
                return saveAnalysisSettings(aC);
            return false;
        }

        private bool refreshDataDesign()
        {
            ReinforcementControl rC = createReinforcementControl(m_reinforcementSettings);
            if (rC != null)
                return saveReinforcementSettings(rC);
            return false;
        }

        /// <summary>
        /// Copies the analysis control into m_data. With an empty combo box nothing is saved and
        /// true is returned. An empty target name falls back to "BrareRio_FEA_" plus the model file
        /// name. The null checkbox state counts as unchecked.
        /// </summary>
        private bool saveAnalysisSettings(AnalysisControl control)
        {
            if (!control.ComboBox_01.HasItems)
                return true;

            string cdbSource = (control.ComboBox_01.SelectedItem as ComboBoxItem).Content.ToString();

            string name = control.TextBox_01.Text;
            if (string.IsNullOrEmpty(name))
                name = "BrareRio_FEA_" + Path.GetFileNameWithoutExtension(m_revitDocument.PathName);

            m_data[ImportType.Analysis].m_sourceName = cdbSource;
            m_data[ImportType.Analysis].m_target = name;
            m_data[ImportType.Analysis].m_typeCdb = m_cdbManager.defineSystemType(cdbSource);
            m_data[ImportType.Analysis].m_create = control.CheckBox01.IsChecked ?? false;
            m_data[ImportType.Analysis].m_code = control.ImportItem.Code;

            List<int> lcs = new List<int>();
            // No selected load cases stores an empty list; getData later turns off import for this
            // type because of it.
            if (control.ListBox_01.SelectedItems == null || control.ListBox_01.SelectedItems.Count == 0)
            {
                m_data[ImportType.Analysis].m_lc = new List<int>();
                return true;
            }

            foreach (object o in control.ListBox_01.SelectedItems)
            {
                // Each list item's DataContext carries the load case number as a boxed int.
                int lcIndex = (int)(o as ListBoxItem).DataContext;
                lcs.Add(lcIndex);
            }
            m_data[ImportType.Analysis].m_lc = lcs;
            return true;
        }

        /// <summary>
        /// Copies the design control into m_data. With no selected load case, import is switched
        /// off and the checkbox cleared.
        /// </summary>
        private bool saveReinforcementSettings(ReinforcementControl control)
        {
            if (!control.ComboBox_01.HasItems)
                return true;

            string cdbSource = (control.ComboBox_01.SelectedItem as ComboBoxItem).Content.ToString();

            string name = control.TextBox_01.Text;
            if (string.IsNullOrEmpty(name))
                name = "BrareRio_FEA_" + Path.GetFileNameWithoutExtension(m_revitDocument.PathName);

            int lcIndex;

            if (control.ComboBox_02.SelectedItem == null)
            {
                lcIndex = 0;
                m_data[ImportType.Design].m_create = false;
                control.CheckBox01.IsChecked = false;
            }
            else
            {
                string lcIndexString = (control.ComboBox_02.SelectedItem as ComboBoxItem).Content.ToString();
                // The combo box text is parsed as the load case number. If parsing fails, the
                // first saved case is used, or 0 if there is none.
                if (int.TryParse(lcIndexString, out lcIndex))
                {
                }
                else if (m_data[ImportType.Design].m_lc.Count > 0)
                    lcIndex = m_data[ImportType.Design].m_lc.First();
                else
                    lcIndex = 0;

                // The stored list is replaced by the single chosen case only when it is a new
                // positive case or when the source or target changed. Example: with saved [5],
                // source A and target T, choosing 7 stores [7], while choosing 5 with the same A
                // and T leaves [5] untouched.
                if ((lcIndex > 0 && !m_data[ImportType.Design].m_lc.Contains(lcIndex)) ||
                    m_data[ImportType.Design].m_sourceName != cdbSource || m_data[ImportType.Design].m_target != name)
                {
                    m_data[ImportType.Design].m_lc = new List<int>();
                    m_data[ImportType.Design].m_lc.Add(lcIndex);

                    m_data[ImportType.Design].m_sourceName = cdbSource;
                    m_data[ImportType.Design].m_target = name;
                    m_data[ImportType.Design].m_typeCdb = m_cdbManager.defineSystemType(cdbSource);
                }
                // The create flag is always taken from the checkbox, even when the other fields
                // were left as they were.
                m_data[ImportType.Design].m_create = control.CheckBox01.IsChecked ?? false;
            }
            return true;
        }

        /// <summary>
        /// Maps the radio buttons to the mode only when the control is the general selection
        /// control; the result is always true.
        /// </summary>
        private bool saveSelectionSettings(SelectionControl control)
        {
            if (control.SelectionItem.Name == m_generalSettings)
            {
                if (control.RadioButton3.IsChecked.Value)
                {
                    m_selectionMode = SelectionMode.SelectionSet;
                }
                else
                {
                    m_selectionMode = SelectionMode.All;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the menu with a General category holding the selection item and an Import
        /// category holding the analysis and design items, whose on/off icons start from each
        /// type's create flag.
        /// </summary>
        private void addLateralMenu()
        {
            m_lateralMenu = new MenuControl();
            m_lateralMenu.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            m_lateralMenu.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            m_lateralMenu.Background = System.Windows.Media.Brushes.White;
            m_lateralMenu.Margin = new System.Windows.Thickness(10, 10, 10, 10);

            m_lateralMenu.AddCategory(m_rp.GetString("SAI_DLG_MENU_GENERAL"));
            System.Windows.Media.ImageSource iconGeneral = ResourceHelper.GetEmbeddedPng(this.GetType().Assembly, "BrareRio.Analysis.Import.Images.rcg_Selection_32x32.png");
            m_lateralMenu.AddMenuItem(m_generalSettings, iconGeneral);

            m_lateralMenu.AddCategory(m_rp.GetString("SAI_DLG_MENU_IMPORT"));

            System.Windows.Media.ImageSource analysisIconOn = ResourceHelper.GetEmbeddedPng(this.GetType().Assembly, "BrareRio.Analysis.Import.Images.rcg_AnalysisResults_On_32x32.png");
            System.Windows.Media.ImageSource analysisIconOff = ResourceHelper.GetEmbeddedPng(this.GetType().Assembly, "BrareRio.Analysis.Import.Images.rcg_AnalysisResults_Off_32x32.png");
            m_lateralMenu.AddMenuItem(m_AnalysisSettings, analysisIconOn, analysisIconOff, m_data[ImportType.Analysis].m_create);

            System.Windows.Media.ImageSource reinforceIconOn = ResourceHelper.GetEmbeddedPng(this.GetType().Assembly, "BrareRio.Analysis.Import.Images.rcg_ReinforcementResults_On_32x32.png");
            System.Windows.Media.ImageSource reinforceIconOff = ResourceHelper.GetEmbeddedPng(this.GetType().Assembly, "BrareRio.Analysis.Import.Images.rcg_ReinforcementResults_Off_32x32.png");
            m_lateralMenu.AddMenuItem(m_reinforcementSettings, reinforceIconOn, reinforceIconOff, m_data[ImportType.Design].m_create);

            m_lateralMenu.switchTabEvent += new MenuControl.switchTabOnClick(switchTabOnClick);
            m_lateralMenu.deactivateEvent += new MenuControl.deactivateOnClick(deactivateOnClick);

            // Preselects index 2 of the item box after the handlers are attached.
            m_lateralMenu.itemsBox.SelectedIndex = 2;

            m_base.MainPanel.Children.Add(m_lateralMenu);

            Grid.SetRow(m_lateralMenu, 0);
            Grid.SetColumn(m_lateralMenu, 0);
        }

        /// <summary>
        /// Returns the final settings. It saves the visible tab first, and retries source
        /// resolution for any type that requests import but whose system type is CDBNOTFOUND,
        /// keeping import on only if the retry resolves the type. Finally, import is turned off for
        /// any type without load cases.
        /// </summary>
        public Dictionary<ImportType, ImportConfigData> getData()
        {
            if (m_data == null)
            {
                m_data = new Dictionary<ImportType, ImportConfigData>();
                m_data[ImportType.Design] = new ImportConfigData(ImportType.Design);
                m_data[ImportType.Analysis] = new ImportConfigData(ImportType.Analysis);
            }

            // Without this save, edits on the visible tab since the last tab switch would be lost.
            saveRfcData();

            if (m_data[ImportType.Analysis].m_create &&
                m_data[ImportType.Analysis].m_typeCdb == CdbSelectionManager.selectionType.CDBNOTFOUND)
            {
                if (refreshDataAnalysis())
                    m_data[ImportType.Analysis].m_create = m_data[ImportType.Analysis].m_typeCdb !=
                        CdbSelectionManager.selectionType.CDBNOTFOUND;
            }
            if (m_data[ImportType.Design].m_create &&
                m_data[ImportType.Design].m_typeCdb == CdbSelectionManager.selectionType.CDBNOTFOUND)
            {
                if (refreshDataDesign())
                    m_data[ImportType.Design].m_create = m_data[ImportType.Design].m_typeCdb !=
                        CdbSelectionManager.selectionType.CDBNOTFOUND;
            }

            // For example, analysis with create=true and an empty load-case list is returned with
            // create=false, so checkData skips it.
            if (m_data[ImportType.Analysis].m_create && m_data[ImportType.Analysis].m_lc.Count == 0)
            {
                m_data[ImportType.Analysis].m_create = false;
            }
            if (m_data[ImportType.Design].m_create && m_data[ImportType.Design].m_lc.Count == 0)
            {
                m_data[ImportType.Design].m_create = false;
            }

            return m_data;
        }

        /// <summary>
        /// Validates one import type and reports problems through code. A type not marked for
        /// import passes without touching code. Missing load cases, source or target set Parameters
        /// and fail.
        /// </summary>
        public bool checkData(ImportConfigData data, ref ImportErrorCode code)
        {
            if (!data.m_create)
                return true;

            bool success = true;

            success = data.m_lc.Count > 0 && !string.IsNullOrEmpty(data.m_sourceName) && !string.IsNullOrEmpty(data.m_target);
            if (!success)
            {
                code = ImportErrorCode.Parameters;
                return false;
            }
            // An empty selection in the current mode sets NoSelection but still returns true, so
            // the caller has to inspect the code as well as the result.
            if (m_selection[m_selectionMode].SurfaceItems.Count + m_selection[m_selectionMode].LinearItems.Count == 0)
            {
                code = ImportErrorCode.NoSelection;
                return true;
            }

            return success;
        }

        /// <summary>
        /// Checks Design first. Analysis is checked only when Design passed and the Analysis key
        /// exists, and a missing key yields false. Because code is shared, the later check can
        /// overwrite what the earlier one set.
        /// </summary>
        public bool checkData(Dictionary<ImportType, ImportConfigData> data, out ImportErrorCode code)
        {
            code = ImportErrorCode.NoError;
            bool success = data.ContainsKey(ImportType.Design) ? checkData(data[ImportType.Design], ref code) : false;
            success = success && data.ContainsKey(ImportType.Analysis) ? checkData(data[ImportType.Analysis], ref code) : false;
            return success;
        }

        /// <summary>
        /// Makes a stretched, vertically centred combo box entry with 10 units of horizontal
        /// padding, optionally preselected.
        /// </summary>
        internal static ComboBoxItem generateComboBoxItemForString(string cdb, bool isSelected = false)
        {
            ComboBoxItem cdbItem = new ComboBoxItem();
            cdbItem.Content = cdb;
            cdbItem.HorizontalAlignment = HorizontalAlignment.Stretch;
            cdbItem.VerticalAlignment = VerticalAlignment.Center;
            cdbItem.Padding = new Thickness(10.0, 0.0, 10.0, 0.0);
            cdbItem.IsSelected = isSelected;
            return cdbItem;
        }

        /// <summary>
        /// Menu handler: saves the visible tab and then rebuilds the requested one. Unknown names
        /// and calls made before the panel exists are ignored.
        /// </summary>
        protected void switchTabOnClick(string name)
        {
            if (m_mainControl == null)
                return;

            if (name == m_generalSettings)
            {
                if (saveRfcData())
                    setSelectionSettings();
            }
            else if (name == m_reinforcementSettings)
            {
                if (saveRfcData())
                    setReinforcementSettings();
            }
            else if (name == m_AnalysisSettings)
            {
                if ( saveRfcData())
                    setAnalysisSettings();
            }
        }

        /// <summary>
        /// Acts only on an actual change; it rebuilds the menu, which also saves the current tab,
        /// and refreshes the preview.
        /// </summary>
        protected void setSelectionModeChanged(SelectionMode mode)
        {
            if (m_selectionMode != mode)
            {
                m_selectionMode = mode;
                refreshLateralMenu();
                update3dView();
            }
        }

        /// <summary>
        /// Hides the dialog, forces SelectionSet mode, asks that manager to renew its items, and
        /// then rebuilds the menu and preview.
        /// </summary>
        protected void setSelectionOnClick()
        {
            m_base.Hide();

            m_selectionMode = SelectionMode.SelectionSet;

            m_selection[m_selectionMode].renewSelection();

            refreshLateralMenu();

            update3dView();
        }

        /// <summary>
        /// Saves the current tab first so the rebuilt menu's on/off icons reflect the latest create
        /// flags, and then replaces the old menu in MainPanel with a new one.
        /// </summary>
        private void refreshLateralMenu()
        {
            if (m_lateralMenu != null)
            {
                saveRfcData();
                m_lateralMenu.ClearMenuItems();
                m_base.MainPanel.Children.Remove(m_lateralMenu);
            }

            addLateralMenu();
        }

        /// <summary>
        /// Updates column 2 only when the current mode has items. An existing ViewControl is
        /// redrawn in place. If the placeholder image is found first, a new ViewControl is added
        /// and the image is removed by its index after the loop, since the collection cannot be
        /// changed while it is being enumerated.
        /// </summary>
        private void update3dView()
        {
            if (m_selection[m_selectionMode].HasLinearItems || m_selection[m_selectionMode].HasSurfaceItems)
            {
                int x = -1;
                bool imagePresent = false;
                foreach (object o in m_mainControl.scrolledPanel.Children)
                {
                    ++x;
                    if (o.GetType() == typeof(ViewControl))
                    {
                        ViewControl v = o as ViewControl;
                        v.drawGeometry(m_selection[m_selectionMode].SurfaceItems.Concat(m_selection[m_selectionMode].LinearItems));
                        break;
                    }
                    else if (o.GetType() == typeof(ImageControl))
                    {
                        imagePresent = true;

                        ViewControl viewControl = new ViewControl();
                        viewControl.drawGeometry(m_selection[m_selectionMode].SurfaceItems.Concat(m_selection[m_selectionMode].LinearItems));

                        m_mainControl.scrolledPanel.Children.Add(viewControl);

                        Grid.SetColumn(viewControl, 2);
                        break;
                    }
                }

                if (imagePresent)
                {
                    m_mainControl.scrolledPanel.Children.RemoveAt(x);
                }
            }
        }

        /// <summary>
        /// Switches the matching menu entry's icon by rebinding Image_01's Source to the "Source"
        /// path when checked or the "Alternative" path when not.
        /// </summary>
        protected void setImageImport(string name, bool isChecked)
        {
            foreach (var menuEntry in m_lateralMenu.itemsBox.Items)
            {
                MenuEntry me = menuEntry as MenuEntry;
                if (me != null && me.MenuItem.Name == name)
                {
                    if (isChecked)
                    {
                        me.Image_01.SetBinding(System.Windows.Controls.Image.SourceProperty, new System.Windows.Data.Binding("Source"));
                    }
                    else
                    {
                        me.Image_01.SetBinding(System.Windows.Controls.Image.SourceProperty, new System.Windows.Data.Binding("Alternative"));
                    }
                    break;
                }
            }

        }

        /// <summary>
        /// Menu handler that toggles import for the analysis or design entry, updates its icon, and
        /// ticks or clears the checkbox of the visible control whose ImportItem name matches. The
        /// event is always marked handled; other entries are not toggled.
        /// </summary>
        protected void deactivateOnClick(string name, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (m_mainControl == null)
                return;

            ImportType type;

            if (name == m_AnalysisSettings)
            {
                type = ImportType.Analysis;
            }
            else if (name == m_reinforcementSettings)
            {
                type = ImportType.Design;
            }
            else
            {
                e.Handled = true;
                return;
            }
            // The entry is written back to the dictionary after it is changed.
            ImportConfigData data = m_data[type];
            data.m_create = !data.m_create;
            m_data[type] = data;

            // set current image on menu
            setImageImport(name, data.m_create);

            foreach (object o in m_mainControl.scrolledPanel.Children)
            {
                if (o.GetType() == typeof(AnalysisControl))
                {
                    AnalysisControl ac = o as AnalysisControl;
                    if (ac.ImportItem.Name != name)
                        continue;

                    ac.CheckBox01.IsChecked = data.m_create;
                    break;
                }
                if (o.GetType() == typeof(ReinforcementControl))
                {
                    ReinforcementControl rc = o as ReinforcementControl;
                    if (rc.ImportItem.Name == name)
                    {
                        rc.CheckBox01.IsChecked = data.m_create;
                        break;
                    }
                }
            }
            e.Handled = true;
        }

        
    }
}
