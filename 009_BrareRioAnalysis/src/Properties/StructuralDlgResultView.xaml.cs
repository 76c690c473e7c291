/*
 * Drives a WPF view for configuring how structural results are displayed: it holds the option
 * lists that its combo boxes show, a small state object (Logic) for style and visibility flags,
 * and a combo box of named display templates. SetData binds a ResultsDisplayConfigContentDlgData
 * as DataContext and listens to its property changes, so that any manual edit drops the active
 * template selection. Setting ConfigTemplateManager rebuilds the template list, whose entries
 * carry a tab-separated prefix tag that the two converters at the end split for display. Choosing
 * an entry loads a template, saves the current settings under a new name, or is rejected as a
 * header. The configure buttons encode a category and value in their Tag, which OnClickConfigure
 * maps to a style key before opening a modal style dialog in the host application context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BrareRio.Analysis.Texts;
using BrareRio.Analysis.UI;
using BrareRio.WPF;

namespace BrareRio.Analysis.Properties
{
    using Application = BrareRio.Application;

    /// <summary>
    /// Interaction logic for StructuralDlgResultView.xaml
    /// </summary>
    public partial class StructuralDlgResultView
    {
        /// <summary>
        /// Bindable state for the view: four integer "common style" selectors, each paired with a
        /// derived visibility, plus the index of the active template in DisplayConfigTemplates.
        /// </summary>
        public class Logic : INotifyPropertyChanged
        {
            /// <summary>
            /// -1 means no template is selected; any other value is an index into the owner's
            /// DisplayConfigTemplates list.
            /// </summary>
            private int _activeResultsDisplayConfigTemplate = -1;
            /// <summary>
            /// For each of these four selectors, 0 makes the matching individual-style controls
            /// visible; any other value hides them.
            /// </summary>
            private int _areaMomentsCommonStyle = 0;
            private int _areaForcesCommonStyle = 0;
            private int _supportForcesResultsCommonStyle = 0;
            private int _supportMomentsResultsCommonStyle = 0;

            public event PropertyChangedEventHandler PropertyChanged;

            /// <param name="propertyName"></param>
            private void NotifyPropertyChanged(string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Derived from _areaMomentsCommonStyle, so it has no setter; it changes only through
            /// AreaMomentsCommonStyle, which raises its notification too. Hidden keeps the
            /// controls' layout space, unlike Collapsed.
            /// </summary>
            public Visibility AreaMomentsIndividualStyleVisibility =>
                _areaMomentsCommonStyle == 0 ? Visibility.Visible : Visibility.Hidden;

            public int AreaMomentsCommonStyle
            {
                get => _areaMomentsCommonStyle;
                set
                {
                    // Skipping equal values avoids raising change events, so bindings do not
                    // refresh for nothing.
                    if (value == _areaMomentsCommonStyle)
                    {
                        return;
                    }

                    _areaMomentsCommonStyle = value;
                    // Both names are raised because the visibility getter depends on this field;
                    // without the second call, bound controls would keep their old visibility.
                    NotifyPropertyChanged(nameof(AreaMomentsCommonStyle));
                    NotifyPropertyChanged(nameof(AreaMomentsIndividualStyleVisibility));
                }
            }

            /// <summary>
            /// Same pattern as the area moments pair: visible only while the common style is 0.
            /// </summary>
            public Visibility AreaForcesIndividualStyleVisibility =>
                _areaForcesCommonStyle == 0 ? Visibility.Visible : Visibility.Hidden;

            public int AreaForcesCommonStyle
            {
                get => _areaForcesCommonStyle;
                set
                {
                    if (value == _areaForcesCommonStyle)
                    {
                        return;
                    }

                    // As above, both the selector and its derived visibility are notified.
                    _areaForcesCommonStyle = value;
                    NotifyPropertyChanged(nameof(AreaForcesCommonStyle));
                    NotifyPropertyChanged(nameof(AreaForcesIndividualStyleVisibility));
                }
            }

            /// <summary>
            /// Support forces pair, following the same 0 means visible rule.
            /// </summary>
            public Visibility SupportForcesResultsIndividualStyleVisibility =>
                _supportForcesResultsCommonStyle == 0 ? Visibility.Visible : Visibility.Hidden;

            public int SupportForcesResultsCommonStyle
            {
                get => _supportForcesResultsCommonStyle;
                set
                {
                    if (value == _supportForcesResultsCommonStyle)
                    {
                        return;
                    }

                    _supportForcesResultsCommonStyle = value;
                    NotifyPropertyChanged(nameof(SupportForcesResultsCommonStyle));
                    NotifyPropertyChanged(nameof(SupportForcesResultsIndividualStyleVisibility));
                }
            }

            /// <summary>
            /// Support moments pair, following the same 0 means visible rule.
            /// </summary>
            public Visibility SupportMomentsResultsIndividualStyleVisibility =>
                _supportMomentsResultsCommonStyle == 0 ? Visibility.Visible : Visibility.Hidden;

            public int SupportMomentsResultsCommonStyle
            {
                get => _supportMomentsResultsCommonStyle;
                set
                {
                    if (value == _supportMomentsResultsCommonStyle)
                    {
                        return;
                    }

                    _supportMomentsResultsCommonStyle = value;
                    NotifyPropertyChanged(nameof(SupportMomentsResultsCommonStyle));
                    NotifyPropertyChanged(nameof(SupportMomentsResultsIndividualStyleVisibility));
                }
            }

            /// <summary>
            /// Set from SetData when a stored template name is found, and reset to -1 by manual
            /// edits, by rebuilding the list and by the property-change handler.
            /// </summary>
            public int ActiveResultsDisplayConfigTemplate
            {
                get => _activeResultsDisplayConfigTemplate;
                set
                {
                    if (value == _activeResultsDisplayConfigTemplate)
                    {
                        return;
                    }

                    _activeResultsDisplayConfigTemplate = value; NotifyPropertyChanged(nameof(ActiveResultsDisplayConfigTemplate));
                }
            }
        }

        /// <summary>
        /// Option lists for the view's combo boxes, filled once with localized strings in the
        /// constructor and exposed read-only through properties.
        /// </summary>
        private readonly List<string> _lineResultTypes;
        private readonly List<string> _areaResultTypes;
        private readonly List<string> _supportVectorResultTypes;
        private readonly List<string> _supportComponentResultTypes;
        private readonly Logic _dlgLogic;
        private readonly List<string> _caseTypes;
        /// <summary>
        /// Entries are either "*\tname" (a selectable built-in entry or the save-as entry),
        /// "-\tkey" (a section header), or a bare user template name; the converters and selection
        /// handlers rely on this format.
        /// </summary>
        private ObservableCollection<string> _displayConfigTemplates = new ObservableCollection<string>();
        /// <summary>
        /// Stays null until ConfigTemplateManager is set; template loading, saving and deleting all
        /// do nothing while it is null.
        /// </summary>
        private IResultsDisplayConfigTemplateManager _templateManager = null;
        
        public StructuralDlgResultView()
        {
            // The lists are built before the component is initialized, so bindings to these
            // properties find filled lists when the XAML loads.
            _dlgLogic = new Logic();
            _lineResultTypes = new List<string>()
            {
                LocalResources.Instance.GetString("STR_PROPS_DIAGRAM"),
            };
            _areaResultTypes = new List<string>
            {
                LocalResources.Instance.GetString("STR_PROPS_SURFACE"),
                LocalResources.Instance.GetString("STR_PROPS_VECTOR"),
            };
            _supportVectorResultTypes = new List<string>
            {
                LocalResources.Instance.GetString("STR_PROPS_NODAL"),
                LocalResources.Instance.GetString("STR_PROPS_RESULTANT"),
            };
            _supportComponentResultTypes = new List<string>
            {
                LocalResources.Instance.GetString("STR_PROPS_DISTRIBUTED"),
                LocalResources.Instance.GetString("STR_PROPS_AVERAGE"),
                LocalResources.Instance.GetString("STR_PROPS_NODAL"),
                LocalResources.Instance.GetString("STR_PROPS_RESULTANT"),
            };
            _caseTypes = new List<string>
            {
                LocalResources.Instance.GetString("STR_PROPS_FORCES_RESULTS"),
                LocalResources.Instance.GetString("STR_PROPS_REINFORCEMENT_RESULTS"),
            };

            // Loads the XAML through OverrideCulture; the lists above are already in place when
            // this runs.
            OverrideCulture.InitializeComponent(this, InitializeComponent);
        }

        /// <param name="data"></param>
        public void SetData(ResultsDisplayConfigContentDlgData data)
        {
            // bind to new target data
            if (DataContext is ResultsDisplayConfigContentDlgData ctrlData)
            {
                // Detaches from the previous data object so edits to it no longer reset the
                // template selection of this view.
                ctrlData.PropertyChanged -= ResultDisplayConfig_PropertyChanged;
            }

            // if data is unchanged, toggle data-bind to force property change.
            if (DataContext?.Equals(data) == true)
            {
                // Clearing first makes the next assignment a real change, so bindings re-read
                // every property even when the same object is passed in again.
                DataContext = null;
            }

            DataContext = data;
            // Removing before adding leaves exactly one subscription, even when data was already
            // subscribed, so the handler never runs twice per change.
            data.PropertyChanged -= ResultDisplayConfig_PropertyChanged;
            data.PropertyChanged += ResultDisplayConfig_PropertyChanged;

            // Restores the combo box selection from the template name stored in the data, but only
            // when the manager knows that name.
            if (!string.IsNullOrWhiteSpace(data.SelectedDisplayConfigTemplate))
            {
                var active = _templateManager?.GetTemplate(data.SelectedDisplayConfigTemplate);
                if (active != null)
                {
                    // Entries are reduced to their names before the index search: "*\tFrame"
                    // becomes "Frame", a bare user name stays as is. An index of -1 (name not in
                    // the list) means nothing is selected.
                    DlgLogic.ActiveResultsDisplayConfigTemplate =
                        _displayConfigTemplates
                            .Select(t =>
                            {
                                // Split on the tag separator; one part means a bare user entry,
                                // two parts mean a tagged entry whose second part is the name.
                                var strip = t.Split('\t');
                                return strip.Length > 1 ? strip[1] : strip[0];
                            })
                            .ToList()
                            .IndexOf(active.Name);
                }
            }
        }

        private void ResultDisplayConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to these five properties (visibility, system and load case choice and lists)
            // do not count as edits to the displayed settings and keep the current template.
            switch (e.PropertyName)
            {
                case nameof(ResultsDisplayConfigContentDlgData.ShowResults):
                case nameof(ResultsDisplayConfigContentDlgData.SelectedSystemIndex):
                case nameof(ResultsDisplayConfigContentDlgData.SelectedLoadCaseIndex):
                case nameof(ResultsDisplayConfigContentDlgData.Systems):
                case nameof(ResultsDisplayConfigContentDlgData.LoadCases):
                    break;
                default:
                    // Any other property change means the settings no longer match a template, so
                    // the selection is cleared both in the view state and in the data.
                    DlgLogic.ActiveResultsDisplayConfigTemplate = -1;
                    (DataContext as ResultsDisplayConfigContentDlgData).SelectedDisplayConfigTemplate = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// WPF text boxes will not trigger LostFocus if the parent window is closed immediately (default btn)
        /// </summary>
        public void raiseLostFocusEvents()
        {
        }

        private void OnAnyTextChanged(object sender, TextChangedEventArgs e)
        {
            // Marks the view model as changed only when the DataContext is a
            // StructuralElementViewModelBase; with other contexts a text change has no effect
            // here.
            if (DataContext is StructuralElementViewModelBase _DataContext)
            {
                _DataContext.AnyPropertyChanged = true;
            }
        }

        private void OnPreviewIntegerTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any input chunk that is not an integer. For example "7" passes, while "a",
            // "." and "-" are each rejected, so negative or decimal values cannot be typed one
            // character at a time.
            if ((!string.IsNullOrEmpty(e.Text)) && !int.TryParse(e.Text, out _))
            {
                e.Handled = true;
            }
        }

        private void OnScaleTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                // Empties the scale box on focus, so the user types a new value rather than
                // editing the old one.
                tb.Clear();
            }
        }

        public List<string> LineResultTypes { get { return _lineResultTypes; } }

        public List<string> AreaResultTypes { get { return _areaResultTypes; } }

        public List<string> SupportVectorResultTypes { get { return _supportVectorResultTypes; } }

        public List<string> SupportComponentResultTypes { get { return _supportComponentResultTypes; } }

        /// <summary>
        /// The same instance is kept for the lifetime of the view; the template manager setter and
        /// save and delete only change its contents, so a binding to it stays valid.
        /// </summary>
        public ObservableCollection<string> DisplayConfigTemplates { get { return _displayConfigTemplates; } }

        /// <summary>
        /// Exposes the Logic instance for bindings and for the template index updates in this
        /// class.
        /// </summary>
        public Logic DlgLogic { get { return _dlgLogic; } }

        public List<string> CaseTypes { get { return _caseTypes; } }

        /// <summary>
        /// Assigning a manager rebuilds the whole template list. With a null manager the list holds
        /// only the save-as entry and the two built-in headers.
        /// </summary>
        public IResultsDisplayConfigTemplateManager ConfigTemplateManager
        {
            get
            {
                return _templateManager;
            }
            set
            {
                // Reset active template
                DlgLogic.ActiveResultsDisplayConfigTemplate = -1;
                // Order of the rebuilt list: save-as, forces header, forces built-ins,
                // reinforcement header, reinforcement built-ins, then the user header and user
                // names if there are any.
                _displayConfigTemplates.Clear();
                // Index 0 is the save-as entry; DisplayTemplateComboBox_SelectionChanged treats
                // index 0 as a save request.
                _displayConfigTemplates.Add("*\tSAVE_AS");

                // GetTemplates is queried three times below, once for each group.
                _templateManager = value;

                // Built-in entries get the "*\t" prefix; the name converter shows only the part
                // after the tab, looked up as a localized string.
                _displayConfigTemplates.Add("-\tPROPS_FORCES_TEMPLATES");
                _templateManager
                    ?.GetTemplates()
                    .Where(t => t.IsBuiltInTemplate && t.Data.CaseMode == CaseType.Forces)
                    .Select(t => t.Name)
                    .ToArray()
                    .ForEach(n => _displayConfigTemplates.Add("*\t" + n));

                _displayConfigTemplates.Add("-\tPROPS_REINFORCEMENT_TEMPLATES");
                _templateManager
                    ?.GetTemplates()
                    .Where(t => t.IsBuiltInTemplate && t.Data.CaseMode == CaseType.Reinforcement)
                    .Select(t => t.Name)
                    .ToArray()
                    .ForEach(n => _displayConfigTemplates.Add("*\t" + n));
                // User templates are added without a prefix, so they show by their literal name
                // and are matched by plain string equality elsewhere.
                var userTemplates = _templateManager
                    ?.GetTemplates()
                    .Where(t => !t.IsBuiltInTemplate)
                    .Select(t => t.Name)
                    .ToArray();
                // With no user templates the user header is left out, so the list never ends in an
                // empty section.
                if (userTemplates == null || userTemplates.Length == 0)
                {
                    return;
                }
                _displayConfigTemplates.Add("-\tUSER_DEFINED_TEMPLATES");
                // User names always form the tail of the list; save and delete depend on this when
                // they check the last entry for the header.
                userTemplates.ForEach(n => _displayConfigTemplates.Add(n));
            }
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickConfigure(object sender, RoutedEventArgs e)
        {
            // Only controls whose Tag is a string take part; the Tag is expected to hold "category
            // value" separated by one space.
            if (sender is Control ctrl &&
                ctrl.Tag is string tagString)
            {
                var _DataContext = DataContext;
                if (_DataContext is ResultsDisplayConfigContentDlgData data)
                {
                    // With exactly two parts the first is parsed as CategoryType; any other count
                    // marks the tag as unparsed and nothing is opened.
                    var tagData = tagString.Split(' ');
                    var parsedTag = tagData.Length == 2;

                    var categoryName = tagData[0];

                    var categoryType = CategoryType.Member1D;
                    if (parsedTag)
                    {
                        // categoryType keeps the Member1D default only when parsing is not
                        // attempted, and in that case parsedTag is already false.
                        parsedTag = Enum.TryParse(categoryName, out categoryType);
                    }

                    // The raw category name is folded into the prefix used by DisplayValue names:
                    // beam and column share "member", slab and wall share "area", the three
                    // reinforcement kinds share "reinforcement_area".
                    if (categoryName == "beam" | categoryName == "column")
                    {
                        categoryName = "member";
                    }

                    if (categoryName == "slab" | categoryName == "wall")
                    {
                        categoryName = "area";
                    }

                    if (categoryName == "reinforcement_slab" | categoryName == "reinforcement_wall" | categoryName == "reinforcement_cutline")
                    {
                        categoryName = "reinforcement_area";
                    }

                    // Assigned by the TryParse below; the local functions read it when they are
                    // called, so they are only valid after that parse succeeds.
                    DisplayValue displayValue = 0;

                    // Mapping
                    DisplayType GetMappedAreaDisplayType()
                    {
                        // Chooses the display type for area results. The slab property is used
                        // when categoryType is Slab, and the wall property otherwise. Both pass
                        // through the data's mapping method.
                        switch (displayValue)
                        {
                            case DisplayValue.area_NXX:
                                // Example: tag "Slab NXX" with value area_NXX and categoryType
                                // Slab reads DisplayTypeSlabNXX; with categoryType Wall the same
                                // value reads DisplayTypeWallNXX.
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.Slab ? data.DisplayTypeSlabNXX  : data.DisplayTypeWallNXX  );
                            case DisplayValue.area_NYY:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.Slab ? data.DisplayTypeSlabNYY  : data.DisplayTypeWallNYY  );
                            case DisplayValue.area_NXY:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.Slab ? data.DisplayTypeSlabNXY  : data.DisplayTypeWallNXY  );
                            case DisplayValue.area_VX:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.Slab ? data.DisplayTypeSlabVX   : data.DisplayTypeWallVX   );
                            case DisplayValue.area_VY:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.Slab ? data.DisplayTypeSlabVY   : data.DisplayTypeWallVY   );
                            case DisplayValue.area_N1:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.Slab ? data.DisplayTypeSlabN1   : data.DisplayTypeWallN1   );
                            case DisplayValue.area_N2:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.Slab ? data.DisplayTypeSlabN2   : data.DisplayTypeWallN2   );
                            case DisplayValue.area_MXX:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.Slab ? data.DisplayTypeSlabMXX  : data.DisplayTypeWallMXX  );
                            case DisplayValue.area_MYY:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.Slab ? data.DisplayTypeSlabMYY  : data.DisplayTypeWallMYY  );
                            case DisplayValue.area_MXY:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.Slab ? data.DisplayTypeSlabMXY  : data.DisplayTypeWallMXY  );
                            case DisplayValue.area_M1:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.Slab ? data.DisplayTypeSlabM1   : data.DisplayTypeWallM1   );
                            case DisplayValue.area_M2:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.Slab ? data.DisplayTypeSlabM2   : data.DisplayTypeWallM2   );
                            // area_RF ignores the stored settings and always yields Vector.
                            case DisplayValue.area_RF:
                                return DisplayType.Vector;

                            // Reinforcement values pick the slab property only for
                            // SlabReinforcement; every other category reads the wall property.
                            case DisplayValue.reinforcement_area_US_by_Reinforcement:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.SlabReinforcement ? data.DisplayTypeReinforcementSlabUpperLongitudinal  : data.DisplayTypeReinforcementWallUpperLongitudinal  );
                            case DisplayValue.reinforcement_area_US_by_Value:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.SlabReinforcement ? data.DisplayTypeReinforcementSlabUpperTransverse    : data.DisplayTypeReinforcementWallUpperTransverse    );
                            case DisplayValue.reinforcement_area_OS_by_Reinforcement:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.SlabReinforcement ? data.DisplayTypeReinforcementSlabLowerLongitudinal  : data.DisplayTypeReinforcementWallLowerLongitudinal  );
                            case DisplayValue.reinforcement_area_OS_by_Value:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.SlabReinforcement ? data.DisplayTypeReinforcementSlabLowerTransverse    : data.DisplayTypeReinforcementWallLowerTransverse    );
                            case DisplayValue.reinforcement_area_Shear:
                                return data.mapAreaDisplayTypeToDisplayType(  categoryType == CategoryType.SlabReinforcement ? data.DisplayTypeReinforcementSlabShear                : data.DisplayTypeReinforcementWallShear                );

                            default:
                                // Values with no area mapping fall back to Beam, the same default
                                // the caller starts with.
                                return DisplayType.Beam;
                        }
                    }

                    DisplayType GetMappedSupportDisplayType()
                    {
                        // Only component values (force or moment about X, Y or Z) have a stored
                        // display type; vector values and all others get Vector.
                        switch (displayValue)
                        {
                            case DisplayValue.support_by_Force_X:
                                return data.mapSupportComponentDisplayTypeToDisplayType( data.DisplayTypeSupportComponentFX );
                            case DisplayValue.support_by_Force_Y:
                                return data.mapSupportComponentDisplayTypeToDisplayType( data.DisplayTypeSupportComponentFY );
                            case DisplayValue.support_by_Force_Z:
                                return data.mapSupportComponentDisplayTypeToDisplayType( data.DisplayTypeSupportComponentFZ );
                            case DisplayValue.support_by_Moment_X:
                                return data.mapSupportComponentDisplayTypeToDisplayType( data.DisplayTypeSupportComponentMX );
                            case DisplayValue.support_by_Moment_Y:
                                return data.mapSupportComponentDisplayTypeToDisplayType( data.DisplayTypeSupportComponentMY );
                            case DisplayValue.support_by_Moment_Z:
                                return data.mapSupportComponentDisplayTypeToDisplayType( data.DisplayTypeSupportComponentMZ );
                            default:
                                return DisplayType.Vector;
                        }
                    }
                    ResultType GetMappedSupportResultType()
                    {
                        // The result type is mapped for vector and component values alike, using a
                        // different mapping method for each; other values keep DistributedLinear,
                        // the caller's default.
                        switch (displayValue)
                        {
                            case DisplayValue.support_by_Force_Vec:
                                return data.mapSupportVectorDisplayTypeToResultType( data.DisplayTypeSupportVectorF );
                            case DisplayValue.support_by_Moment_Vec:
                                return data.mapSupportVectorDisplayTypeToResultType( data.DisplayTypeSupportVectorM );
                            case DisplayValue.support_by_Force_X:
                                return data.mapSupportComponentDisplayTypeToResultType( data.DisplayTypeSupportComponentFX );
                            case DisplayValue.support_by_Force_Y:
                                return data.mapSupportComponentDisplayTypeToResultType( data.DisplayTypeSupportComponentFY );
                            case DisplayValue.support_by_Force_Z:
                                return data.mapSupportComponentDisplayTypeToResultType( data.DisplayTypeSupportComponentFZ );
                            case DisplayValue.support_by_Moment_X:
                                return data.mapSupportComponentDisplayTypeToResultType( data.DisplayTypeSupportComponentMX );
                            case DisplayValue.support_by_Moment_Y:
                                return data.mapSupportComponentDisplayTypeToResultType( data.DisplayTypeSupportComponentMY );
                            case DisplayValue.support_by_Moment_Z:
                                return data.mapSupportComponentDisplayTypeToResultType( data.DisplayTypeSupportComponentMZ );
                            default:
                                return ResultType.DistributedLinear;
                        }
                    }

                    // Builds the DisplayValue name from the folded category and the second tag
                    // part; for example "wall VX" gives "area_VX". The parse only runs when the
                    // category parse succeeded.
                    parsedTag = parsedTag && Enum.TryParse(categoryName + "_" + tagData[1], out displayValue);
                    if (parsedTag)
                    {
                        var displayType = DisplayType.Beam;
                        var resultType = ResultType.DistributedLinear;

                        // Area and reinforcement categories change only the display type; supports
                        // change both display and result type. Other categories keep Beam and
                        // DistributedLinear.
                        switch (categoryType)
                        {
                            case CategoryType.Slab:
                            case CategoryType.Wall:
                            case CategoryType.SlabReinforcement:
                            case CategoryType.WallReinforcement:
                                displayType = GetMappedAreaDisplayType();
                                break;

                            case CategoryType.Support:
                                displayType = GetMappedSupportDisplayType();
                                resultType = GetMappedSupportResultType();
                                break;
                            default:
                                break;
                        }

                        // The four values together form the key of data.Styles. When no style is
                        // stored for that key the click does nothing.
                        if (data.Styles.TryGetValue((categoryType, resultType, displayType, displayValue), out var style))
                        {
                            var styleData = (categoryType, resultType, displayType, displayValue, style);
                            // get Revit context for dlg owner object
                            var app = Application.Instance;
                            // The dialog is opened through the application's context callback. The
                            // style tuple goes in as an object and is unpacked again in
                            // showConfigStylesDlg.
                            app.executeInRevitContext( showConfigStylesDlg, styleData);
                        }
                    }
                }
            }
        }

        private static void showConfigStylesDlg(Autodesk.Revit.UI.UIApplication app, object data)
        {
            // The object must match the exact five-item tuple built in OnClickConfigure; any other
            // value is ignored.
            if(data is ValueTuple<CategoryType, ResultType, DisplayType, DisplayValue, ResultTypeStyle> styleData)
            {
                var dlg = new ResultsDisplayConfigStylesDlg(app, (styleData.Item1, styleData.Item2, styleData.Item3, styleData.Item4), styleData.Item5);
                // The main window is set as owner and the placement manager handles the window
                // position before it is shown modally; ShowDialog blocks until the user closes it.
                Threading.RevitProcess.instance().setMainWindowAsOwner(dlg);
                WindowPlacingManager.Instance.Manage(dlg);
                dlg.ShowDialog();
            }
        }

        private void DisplayTemplateComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies shared combo box layout tweaks once the control exists, including a popup
            // width of 260.
            EditCtrlUtil.AdjustComboBoxContentMargin(sender as ComboBox);
            EditCtrlUtil.AdjustComboBoxPopupWidth(sender as ComboBox, 260);
        }

        private void DisplayTemplateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            // Puts the previous selection back. If that entry was the save-as entry at index 0, or
            // there was none, the combo box is cleared instead of selecting save-as again.
            void returnToOldSelection()
            {
                if (e.RemovedItems.Count > 0)
                {
                    var index = DisplayConfigTemplates.IndexOf(e.RemovedItems[0] as string ?? string.Empty);
                    comboBox.SelectedIndex = index == 0 ? -1 : index;
                }
                else
                {
                    comboBox.SelectedIndex = -1;
                }
            }
            if (comboBox != null &&
                DataContext is ResultsDisplayConfigContentDlgData ctrlData)
            {
                // Setting SelectedIndex to -1, as returnToOldSelection and DisplayTemplateDelete
                // do, raises this handler again and ends here.
                if (comboBox.SelectedIndex < 0 || _templateManager == null)
                {
                    return;
                }

                // Save as template
                if (comboBox.SelectedIndex == 0)
                {
                    // Index 0 is save-as. On cancel or failure the old selection comes back; on
                    // success DisplayTemplateSaveAs has already selected the new entry.
                    if (!DisplayTemplateSaveAs())
                    {
                        returnToOldSelection();
                        return;
                    }
                    return;
                }
                
                // Reduces the entry to a template name: "*\tFrame" becomes "Frame", while a bare
                // user name stays as is.
                var s = comboBox.SelectedItem as string;
                if (!string.IsNullOrWhiteSpace(s))
                {
                    var strip = s.Split('\t');
                    if (strip.Count() > 1)
                    {
                        // Header rows ("-" tag) cannot be chosen; the selection goes back to the
                        // previous entry.
                        if (strip[0] == "-")
                        {
                            returnToOldSelection();
                            return;
                        }

                        s = strip[1];
                    }
                }

                // The handler is detached while SetTemplate runs, because its default branch would
                // treat the loaded values as manual edits and clear the template that was just
                // chosen.
                ctrlData.PropertyChanged -= ResultDisplayConfig_PropertyChanged;
                // Load template
                var pattern = _templateManager.GetTemplate(s);
                // An unknown name leaves the current settings untouched.
                if (pattern != null)
                {
                    ctrlData.SetTemplate(pattern);
                }
                // Listening again only after loading, so later user edits still clear the template
                // selection.
                ctrlData.PropertyChanged += ResultDisplayConfig_PropertyChanged;
            }
        }

        private bool DisplayTemplateSaveAs()
        {
            if (_templateManager == null)
            {
                return false;
            }

            // get user name input
            var dlg = new NewNameDlg(string.Empty, LocalResources.Instance.GetString("STR_RES_VIEW_SAVE_PATTERN_PROMPT"));
            // Only built-in names are passed as known names; clashes with user templates are
            // handled after the dialog closes.
            dlg.KnownNames = _templateManager.GetTemplates().Where(t => t.IsBuiltInTemplate).Select(t => t.Name).ToArray();
            // Limits the entered name to 64 characters.
            dlg.MaxNameLength = 64;

            Threading.RevitProcess.instance().setMainWindowAsOwner(dlg);
            WindowPlacingManager.Instance.Manage(dlg);
            var result = dlg.ShowDialog();

            // check word
            if (result == true)
            {
                var name = dlg.NewName;
                // Contains matches bare user names only, because built-in entries carry the "*\t"
                // prefix. An existing user template can be overwritten after the user confirms.
                if (_displayConfigTemplates.Contains(name))
                {
                    if (!MessageBox.question("STR_RES_VIEW_PATTERN_TITLE", "STR_RES_VIEW_PATTERN_ALREADY_EXISTS"))
                    {
                        return false;
                    }

                    // Remove existing.
                    _displayConfigTemplates.Remove(name);
                    // If the removed template was the only user template, the header is now last
                    // and is removed too, so it is not left without entries.
                    if (_displayConfigTemplates.Last().Contains("USER_DEFINED_TEMPLATES"))
                    {
                        _displayConfigTemplates.Remove(_displayConfigTemplates.Last());
                    }
                }
                // A last entry with "*\t" means the list has no user section yet, so the header is
                // added before the first user name. Example: the list ends with "*\tR1", so
                // "-\tUSER_DEFINED_TEMPLATES" and then the new name are appended.
                if (_displayConfigTemplates.Last().StartsWith("*\t"))
                {
                    _displayConfigTemplates.Add("-\tUSER_DEFINED_TEMPLATES");
                }
                _displayConfigTemplates.Add(name);
                // Saves the current DataContext settings under the new name through the manager.
                _templateManager.SaveTemplate(name, DataContext as ResultsDisplayConfigContentDlgData);

                // Selecting the new entry updates the combo box, which raises the selection
                // handler again for that entry.
                DisplayTemplateComboBox.SelectedItem = name;

                return true;
            }

            return false;
        }

        private void DisplayTemplateDelete(string tmplName)
        {
            // Only names in the list are deleted, and the list changes only when the manager
            // reports a successful delete.
            if (_displayConfigTemplates.Contains(tmplName))
            {
                if (_templateManager?.DeleteTemplate(tmplName) == true)
                {
                    // The selection is cleared before the entry is removed, so the combo box does
                    // not point at a missing item.
                    var selectedItemBeforeChange = DisplayTemplateComboBox.SelectedItem as string ?? string.Empty;
                    if (selectedItemBeforeChange == tmplName)
                    {
                        DisplayTemplateComboBox.SelectedIndex = -1;
                    }
                    _displayConfigTemplates.Remove(tmplName);
                    // If the user section is now empty, its header, which is then the last entry,
                    // is removed as well.
                    if (_displayConfigTemplates.Last().Contains("USER_DEFINED_TEMPLATES"))
                    {
                        _displayConfigTemplates.Remove(_displayConfigTemplates.Last());
                    }
                }
            }
        }

        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            // Each delete button gets its template name through its own DataContext, which here is
            // the bound list entry.
            if (sender is Button btn &&
                btn.DataContext is string elemName)
            {
                DisplayTemplateDelete(elemName);
            }
        }

        [Localizability(LocalizationCategory.NeverLocalize)]
        [ValueConversion(typeof(string), typeof(string))]
        public sealed class DisplayTemplateNameStripper : IValueConverter
        {
            /// <summary>
            /// Converts a list entry to the text shown in the combo box.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Empty, whitespace and non-string values are returned unchanged.
                if (value is string s && !string.IsNullOrWhiteSpace(s))
                {
                    var strip = s.Split('\t');
                    if (strip.Count() <= 1)
                    {
                        return value as string;
                    }
                    // For a tagged entry the key after the tab is looked up as "STR_" plus the
                    // key; for example "-\tPROPS_FORCES_TEMPLATES" looks up
                    // "STR_PROPS_FORCES_TEMPLATES". Bare user names are shown as they are.
                    return TextResources.Instance.GetString($"STR_{strip[1]}");
                }
                return value;
            }

            /// <summary>
            /// Not supported
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        [Localizability(LocalizationCategory.NeverLocalize)]
        [ValueConversion(typeof(string), typeof(string))]
        public sealed class DisplayTemplateTagStripper : IValueConverter
        {
            /// <summary>
            /// Returns the tag part of an entry: "*" or "-" for tagged entries, and a single space
            /// for bare user names, empty text or non-string values.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value is string s && !string.IsNullOrWhiteSpace(s))
                {
                    var strip = s.Split('\t');
                    if (strip.Count() <= 1)
                    {
                        return " ";
                    }
                    return strip[0];
                }
                return " ";
            }

            /// <summary>
            /// Not supported
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Each get creates a new converter instance; the converters hold no state, so separate
        /// instances behave the same.
        /// </summary>
        public static IValueConverter DisplayTemplateNameConverter
        {
            get { return new DisplayTemplateNameStripper(); }
        }
        public static IValueConverter DisplayTemplateTagConverter
        {
            get { return new DisplayTemplateTagStripper(); }
        }
    }
}
