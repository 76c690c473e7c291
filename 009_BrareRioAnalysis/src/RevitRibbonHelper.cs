/*
 * Builds the add-in's ribbon tab and later updates its buttons by finding them again by name.
 * createRibbon makes three panels: the system combobox, a manage panel whose pulldown holds the
 * design browser and structural properties toggles, and a results pulldown. The set...Button
 * methods find a panel on the tab through getPanel and a button inside a pulldown through
 * getPanelButton, then swap its images or text. They therefore work only after createRibbon has
 * run and only while the panel, pulldown and button names match the constants here. A lookup that
 * fails ends the call without an exception.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;
using System.Windows.Media;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using BrareRio.Threading;
using BrareRio.WPF;
using directions_x_y = System.ValueTuple<double, double>;

namespace BrareRio.Analysis
{
    internal static class RevitRibbonHelper
    {
        #region Defines
        /// <summary>
        /// Tab that createRibbon creates and that getPanel and getPanelItem search; the setters
        /// find nothing unless it matches the created tab.
        /// </summary>
        private static readonly string _tabName = "BrareRio Analysis";
        /// <summary>
        /// Name of the manage panel, used at creation and again when either toggle button is looked
        /// up.
        /// </summary>
        private static readonly string _panelName = "brarerio_fea_manage_panel";
        /// <summary>
        /// Pulldown inside the manage panel; its name is also the resource key for its text.
        /// </summary>
        private static readonly string _pulldownName = "UserInterface";
        /// <summary>
        /// Button names are how getPanelButton finds the toggles later, so each must equal the name
        /// given at creation.
        /// </summary>
        private static readonly string _designBrowserBtnName = "brarerio_btn_show_designbrowser";
        private static readonly string _structuralpPropertiesBtnName = "StructuralProperties";
        #endregion

        #region Public functions

        /// <summary>
        /// Makes the add-in's tab with the items looked up here and in SubsystemIntegration: the
        /// system combobox with its two fixed first members (the default entry and the main system;
        /// the subsystems are added when the combobox is updated), the pane toggles and the result
        /// display. Texts are the resources of the given keys; an item without a text of its own
        /// takes the resource under its name.
        /// </summary>
        public static void createRibbon(UIControlledApplication application)
        {
            // Embedded PNGs are read from the assembly that holds AnalysisDesignBrowserOnOffCmd;
            // every method here uses that same assembly.
            Assembly assembly = typeof(AnalysisDesignBrowserOnOffCmd).Assembly;
            application.CreateRibbonTab(_tabName);

            // A panel's name is its only identity for later lookups; this one is not searched by
            // any method of this class.
            RibbonPanel analysisPanel = application.CreateRibbonPanel(_tabName, "brarerio_fea_analysis_panel");
            // AddItem returns a RibbonItem, so the cast to ComboBox is needed before members can
            // be added.
            ComboBox system_combobox = (ComboBox)analysisPanel.AddItem(new ComboBoxData("brarerio_system_combobox"));
            system_combobox.AddItem(new ComboBoxMemberData("brarerio_system_default", LocalResources.Instance.GetString("brarerio_system_default")));
            system_combobox.AddItem(new ComboBoxMemberData("brarerio_system_main", LocalResources.Instance.GetString("STR_MAIN_SYSTEM")));

            RibbonPanel managePanel = application.CreateRibbonPanel(_tabName, _panelName);
            // The pulldown's name serves as the resource key of its text and as the pulldownName
            // the toggle setters pass to getPanelButton.
            PulldownButton userInterface = (PulldownButton)managePanel.AddItem(new PulldownButtonData(_pulldownName, LocalResources.Instance.GetString(_pulldownName)));
            // Both toggles start with the off checkbox; setDesignBrowserButtonHooked and
            // setStructuralPropertiesButtonHooked swap it later.
            ImageSource off = ResourceHelper.GetEmbeddedPng(assembly, "BrareRio.Resources.Checkbox_Off_16x16.png");
            addPushButton(userInterface, _designBrowserBtnName, "DESIGN_BROWSER_TITLE", typeof(AnalysisDesignBrowserOnOffCmd), off, off);
            addPushButton(userInterface, _structuralpPropertiesBtnName, "STRUCTURAL_PROPERTIES_TITLE", typeof(StructuralPropertiesOnOffCmd), off, off);

            // The result buttons start with the look setShowResultsButton gives for "show".
            RibbonPanel resultsPanel = application.CreateRibbonPanel(_tabName, "brarerio_fea_results_panel");
            ImageSource show = ResourceHelper.GetEmbeddedPng(assembly, "BrareRio.Resources.ShowResults_16x16.png");
            ImageSource showLarge = ResourceHelper.GetEmbeddedPng(assembly, "BrareRio.Resources.ShowResults_32x32.png");
            // The pulldown takes the same images as its buttons; its name doubles as its text key
            // and as the pulldown setShowResultsButton searches.
            PulldownButton visualise = (PulldownButton)resultsPanel.AddItem(new PulldownButtonData("brarerio_btn_visualiseAnalysisResults",
                LocalResources.Instance.GetString("brarerio_btn_visualiseAnalysisResults")) { Image = show, LargeImage = showLarge });
            // Only this active-view button is relabelled by setShowResultsButton; the new-view
            // button keeps its text and images.
            addPushButton(visualise, "brarerio_btn_visualiseAnalysisResults_activeView", "STR_SHOW", typeof(VisualiseAnalysisResultsActiveViewCmd), show, showLarge);
            addPushButton(visualise, "brarerio_btn_visualiseAnalysisResults_newView", "brarerio_btn_visualiseAnalysisResults_newView", typeof(VisualiseAnalysisResultsNewViewCmd), show, showLarge);
        }

        /// <summary> Change button image </summary>
        public static void setDesignBrowserButtonHooked(bool on_off, UIApplication app)
        {
            // A missing panel returns quietly; getPanel logs only when the search itself threw.
            RibbonPanel panel = getPanel(app, _tabName, _panelName);
            if (panel == null) {
                return;
            }
            PushButton button = getPanelButton(panel, _designBrowserBtnName, _pulldownName);
            if (button == null) {
                Application.Instance.logError("cannot find target command");
                return;
            }

            Assembly assembly = typeof(AnalysisDesignBrowserOnOffCmd).Assembly;
            // The same image goes to Image and LargeImage, so the large slot also shows the 16x16
            // picture.
            ImageSource img = on_off ?
                ResourceHelper.GetEmbeddedPng(assembly, "BrareRio.Resources.Checkbox_On_16x16.png")
              : ResourceHelper.GetEmbeddedPng(assembly, "BrareRio.Resources.Checkbox_Off_16x16.png");
            button.Image = img;
            button.LargeImage = img;
        }

        /// <summary> Change button image </summary>
        public static void setStructuralPropertiesButtonHooked(bool on_off, UIApplication app)
        {
            // Same steps as setDesignBrowserButtonHooked, applied to the structural properties
            // toggle in the same pulldown.
            RibbonPanel panel = getPanel(app, _tabName, _panelName);
            if (panel == null) {
                return;
            }
            PushButton button = getPanelButton(panel, _structuralpPropertiesBtnName, _pulldownName);
            if (button == null) {
                Application.Instance.logError("cannot find target command");
                return;
            }

            Assembly assembly = typeof(AnalysisDesignBrowserOnOffCmd).Assembly;
            ImageSource img = on_off ?
                ResourceHelper.GetEmbeddedPng(assembly, "BrareRio.Resources.Checkbox_On_16x16.png")
              : ResourceHelper.GetEmbeddedPng(assembly, "BrareRio.Resources.Checkbox_Off_16x16.png");
            button.Image = img;
            button.LargeImage = img;
        }

        #region Hide/Show Results functionality

        /// <summary>
        /// Last look applied to the show-results button; it starts true because createRibbon gives
        /// the button the show look. Being static, it is shared by all calls.
        /// </summary>
        private static bool _currentActShowResults = true;

        /// <summary>
        /// Change the ribbon Button (Show/Hide) depending on actShowResults value
        /// </summary>
        public static void setShowResultsButton(bool actShowHide, UIApplication uiApp)
        {
            // With a null application nothing changes and the cached state is left as it was.
            if (uiApp == null)
                return;
            // Check if the call is necessary
            if (_currentActShowResults == actShowHide)
                return;
            
            // If the panel or button cannot be found, the method returns before updating
            // _currentActShowResults, so a later call with the same value tries again.
            var panel = getPanel(uiApp, _tabName, "brarerio_fea_results_panel");
            if (panel == null) {
                return;
            }

            PushButton button = getPanelButton(panel, "brarerio_btn_visualiseAnalysisResults_activeView",
                "brarerio_btn_visualiseAnalysisResults");
            if (button == null) {
                Application.Instance.logError("Cannot find ribbon button for Show Results");
                return;
            }
            Assembly assembly = typeof(AnalysisDesignBrowserOnOffCmd).Assembly;

            // Button state and image according to the show / hide option
            if (actShowHide) {
                button.ItemText = LocalResources.Instance.GetString("STR_SHOW");
                button.Image = ResourceHelper.GetEmbeddedPng(assembly, "BrareRio.Resources.ShowResults_16x16.png");
                button.LargeImage = ResourceHelper.GetEmbeddedPng(assembly, "BrareRio.Resources.ShowResults_32x32.png");
            }
            else {
                button.ItemText = LocalResources.Instance.GetString("STR_HIDE");
                button.Image = ResourceHelper.GetEmbeddedPng(assembly, "BrareRio.Resources.Show_No_Results_16x16.png");
                button.LargeImage = ResourceHelper.GetEmbeddedPng(assembly, "BrareRio.Resources.Show_No_Results_32x32.png");
            }
            // Example: calling with false after startup finds the cache true, switches the button
            // to the STR_HIDE text and no-results images, and stores false; a second call with
            // false returns at the cache check.
            _currentActShowResults = actShowHide;
        }

        #endregion

        public static RibbonItem getPanelItem(UIApplication app, string panelName, string itemName)
        {
            // A null or empty name returns null at once instead of searching.
            if (string.IsNullOrEmpty(panelName) || string.IsNullOrEmpty(itemName))
                return null;

            // Any exception from the ribbon calls is swallowed and gives null with no log entry,
            // unlike getPanel.
            try {
                var panel_lst = app.GetRibbonPanels(_tabName);
                var panel = panel_lst?.FirstOrDefault(pl => pl.Name == panelName);

                if (panel == null)
                    return null;
                // Only items placed directly on the panel are matched; buttons inside a pulldown
                // need getPanelButton.
                return panel.GetItems().FirstOrDefault(it => it.Name == itemName);
            } catch (Exception) {
                return null;
            }
        }
        #endregion
        #region Local private functions

        private static void addPushButton(PulldownButton pulldown, string name, string textKey, Type command, ImageSource image, ImageSource largeImage)
        {
            // PushButtonData takes the assembly path and the full class name of the command, which
            // Revit loads when the button is pressed; the text comes from the resource under
            // textKey.
            pulldown.AddPushButton(new PushButtonData(name, LocalResources.Instance.GetString(textKey), command.Assembly.Location, command.FullName) {
                Image = image,
                LargeImage = largeImage
            });
        }

        private static RibbonPanel getPanel(UIApplication app, string tabName, string panelName)
        {
            // Returns null both when no panel has the name and when GetRibbonPanels throws; only
            // the second case is logged.
            RibbonPanel analyzePanel = null;
            try {
                // A hack to find the panel in question
                var ribbonPanels = app.GetRibbonPanels(tabName);

                analyzePanel = ribbonPanels.FirstOrDefault(pl => pl.Name == panelName);
            } catch (System.Exception e) {
                Application.Instance.logError("cannot find Tab " + tabName + "\n" + e.Message);
            }
            return analyzePanel;
        }

        private static PushButton getPanelButton(RibbonPanel panel, string buttonName, string pulldownName)
        {
            // The result stays null when the pulldown or the button is missing. Any pulldownName
            // other than the empty string, null included, means the button is searched inside that
            // pulldown; the empty string searches the panel's own items.
            PushButton button = null;
            // Find target command. We assume RibbonPanel is not null
            if (pulldownName != string.Empty) {
                // Button is inside pulldown
                PulldownButton pdownBtn = panel.GetItems().FirstOrDefault(it => (it is PulldownButton) && it.Name == pulldownName)
                          as PulldownButton;
                if (pdownBtn != null) {
                    // A pulldown's items are PushButtons already, so no cast is needed; the
                    // direct-item branch casts and yields null for a matching item that is not a
                    // push button.
                    button = pdownBtn.GetItems().FirstOrDefault(it => it.Name == buttonName);
                }
            } else {
                button = panel.GetItems().FirstOrDefault(it => it.Name == buttonName) as PushButton;
            }
            return button;
        }

        #endregion
    }
}
