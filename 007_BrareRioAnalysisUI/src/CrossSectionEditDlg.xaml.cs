/*
 * Hosts a WPF dialog for editing a cross-section and, when reinforcement is available, the rebar
 * placements on it. The constructor builds the material pools. It turns reinforcement features off
 * when there are no reinforcement materials or the processor is not a
 * ReinforcedCrossSectionDataProcessor. Mouse handlers and action menus are wired only when those
 * features stay on, and a hash of the data is stored as the baseline. Interactive work runs
 * through InvokeAction, which tears down whatever action, edit thumb, line preview or pending
 * selection is active before starting the next one. Esc, Enter and Del signals map onto cancel,
 * confirm and delete. Closing compares the current hash with the baseline and may ask the user
 * before discarding changes.
 */
using BrareRio.Analysis.Data;
using BrareRio.WPF;
using BrareRio.WPF.Math.Geo;
using static BrareRio.WPF.UnitHelper;
using BrareRio.WPF.Sketch;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Interaktionslogik für CrossSectionEditDlg.xaml
    /// </summary>
    public partial class CrossSectionEditDlg : Window, IDisposable
    {
        #region event handler

        #region member
        /// <summary>
        /// Processor whose cross-section is drawn; its runtime type decides whether reinforcement
        /// editing and ReinforcementPolicies are available.
        /// </summary>
        private CrossSectionDataProcessor _csdp;

        private ValueStringFormatter _unitFormatter;
        private Cursor _rubberCursor;
        private Cursor _blackArrowCursor;

        /// <summary>
        /// Live previews of an interactive placement; InvokeAction terminates or cleans them up and
        /// sets them to null when the running action ends.
        /// </summary>
        private SketchPreviewGeometry _placingPreviewGeometry; 
        private SketchConstructionLine _placingLinePreview;
        private SketchConstructionLineStyle _placingLineStyle;

        private SketchPathSelection _pathSelection;

        /// <summary>
        /// Baseline from CalculateDataHashCode, taken at the end of construction; AskCancelClose
        /// compares against it to detect edits.
        /// </summary>
        private int _dataHash0;

        private bool _isDisposed = false;
        /// <summary>
        /// Tri-state close control: true cancels exactly one close attempt and then resets to null,
        /// null asks the user when data changed, and false closes without asking.
        /// </summary>
        private bool? _abortClosing = null;

        /// <summary>
        /// Set while an action started through InvokeAction is in progress; InvokeAction and
        /// ProcessEscSignal use it to decide whether the full placement cleanup is needed.
        /// </summary>
        private bool _isActionRunning = false;
        /// <summary>
        /// Action deferred until placements are picked in SelectPlacement mode; stored by
        /// StartSelectionForAction.
        /// </summary>
        private Action _actionAfterSelection;
        private bool _isSelectionForActionRunning = false;
        private SketchPromptPanel _selectPlacementPrompt;

        private StackPanel _compactActionMenuPanel;
        private FlyoutActionButton _selectionActionButtons;
        private FlyoutActionButton _createReinforcementButtons;
        private FlyoutActionButton _auxiliaryLinesButtons;

        private StackPanel _actionSidebarPanel;

        private MenuItem _lastContextMenuRootItem = null;
        private MenuItem _lastContextMenuItem = null;

        private List<SnapPointPool.SnapPointObject> _snapPointsPool;
        private List<Line2D> _auxiliaryLines;
        private List<Line2D> _userDefiniedAuxiliaryLines;
        private bool _isSnapPointsPoolDirty = true;
        private bool _isAuxiliaryLinesDirty = true;
        private static Style _auxiliaryLineStyle;

        private BoundingBox2D _baseBoundingBox;

        /// <summary>
        /// Shapes currently under the pointer; ProcessDelSignal deletes the placement bound to the
        /// top entry and starts wipe-delete mode when the stack is empty.
        /// </summary>
        private Stack<Shape> _hotSelectables = new Stack<Shape>();
        private int _selectableZIndex = 1000;
        private const int _selectableZIndexOnTop = 1000;
        /// <summary>
        /// Maps each rebar placement to its scene objects; the keys also feed
        /// CalculateDataHashCode, so adding or removing entries changes the change-detection hash.
        /// </summary>
        private Dictionary<RebarPlacingSpecification, SceneObjects> _placements = new Dictionary<RebarPlacingSpecification, SceneObjects>();
        private Cursor _instantActionPreviousCursor;

        private EditPlacementThumb _editPlacementThumb;
        private const string _continueWithEditProperties = "66";

        private int _leftMouseButtonDownTimestamp;
        Point _leftMouseButtonDownPos;

        private Point2D _areaSelectionStartPos;
        private bool _isRightToLeftSelection;
        private AreaSelectionState _areaSelectionCurrentState;
        private List<Button> _areaSelectionExtraButtons = new List<Button>(); 

       private static Style _extraButtonStyle;
        private static Style _btnRectangleStyle;
        protected int _previewCurrentTransform = 0;
        protected TranslateTransform[] _previewTransformBuffer = new TranslateTransform[] { new TranslateTransform(), new TranslateTransform() };
        private BoundingBox2D _selectionBox;
        private Rectangle _selectionBoxPreview;

        /// <summary>
        /// Placements picked for a pending action; cleared whenever a new selection starts, and
        /// removed as a group by the Del signal.
        /// </summary>
        List<RebarPlacingSpecification> _selectedPlacements = new List<RebarPlacingSpecification>();
        List<Path> _selectedPreviewGeometry;

        bool _isCopyMode = false;

        Point2D _moveStartPoint;
        private Stack<List<Path>> _multipliedPreviewObjects = new Stack<List<Path>>();

        Point _currentScaledOrigin;
        Point _currentScaledUnit;

        Point2D _rotationFixPoint;
        Point2D _rotationStartPoint;
        Stack<Shape> _rotationAuxShapes;
        Shape _rotationBaseLine = null;
        Shape _rotationEndLine = null;
        System.Windows.Media.Geometry _selectionBoxGeometry;

        private SketchConstructionPoint.PropertySnapShot _lastSketchConstructionPoint = null;

        private static double? _sideBarButtonWidth;
        private static Style _actionMenuHeaderLabelStyle;
        private static Style _actionMenuHeaderExpandButtonStyle;
        private static Style _actionBtnRectangleStyle;

        /// <summary>
        /// Falls back to the default policy instance when the processor is not a reinforced one, so
        /// callers never receive null.
        /// </summary>
        public IReinforcementPolicies ReinforcementPolicies => (_csdp as ReinforcedCrossSectionDataProcessor)?.ReinforcementPolicies ?? ReinforcementDefaultPolicy.Instance;

        /// <summary>
        /// Singleton shared by all dialog instances, so a window size saved on close is reused by
        /// the next dialog.
        /// </summary>
        private CrossSectionEditDlgSessionData LastSession => CrossSectionEditDlgSessionData.Instance;
        #endregion member
        /// <summary>
        /// Dimensioning and gravity-centre flags combined; passed to CreateCrossSectionDrawing when
        /// the back scene is built.
        /// </summary>
        CrossSectionSketch.CrossSectionDrawingOptions _csDrawingOptions = CrossSectionSketch.CrossSectionDrawingOptions.Dimensioning | CrossSectionSketch.CrossSectionDrawingOptions.GravityCenter;

        public DlgLogicData DlgLogic { get; } = new DlgLogicData();

        public List<MaterialInfoItem> ComponentMaterialPool { get; private set; }
        public List<MaterialInfoItem> ReinforcementMaterialPool { get; private set; }
        /// <summary>
        /// Holds only the persistent modes (EditProperties, EditGeometry, ErasePlacement);
        /// ResetClickAction returns to it after transient modes such as SelectPlacement.
        /// </summary>
        private ClickActionMode _lastClickActionState = ClickActionMode.EditGeometry;

        #region constructor
        /// <summary>
        /// Throws ArgumentNullException for a null data object or processor; null material lists
        /// are accepted and become empty pools.
        /// </summary>
        public CrossSectionEditDlg(CrossSectionEditDlgData data, CrossSectionDataProcessor csdp, IEnumerable<(int matId, string materialName)> component_materials, IEnumerable<(int matId, string materialName)> reinforcement_materials)
        {
            _csdp = csdp ?? throw new ArgumentNullException();
            this.DataContext = data ?? throw new ArgumentNullException();
            {
                // A null source gives a null list here, which the following line replaces with an
                // empty list so later Any/Count calls work.
                ComponentMaterialPool = component_materials?.Select(m => new MaterialInfoItem(m.matId, m.materialName)).ToList();
                ComponentMaterialPool = ComponentMaterialPool ?? new List<MaterialInfoItem>();
                ReinforcementMaterialPool = reinforcement_materials?.Select(m => new MaterialInfoItem(m.matId, m.materialName)).ToList();
                ReinforcementMaterialPool = ReinforcementMaterialPool ?? new List<MaterialInfoItem>();

                // Reinforcement needs both at least one reinforcement material and a reinforced
                // processor; if either is missing, all reinforcement UI stays off.
                if(ReinforcementMaterialPool.Count == 0 || !(csdp is ReinforcedCrossSectionDataProcessor))
                {
                    DlgLogic.ReinforcementAbility = false;
                }

            }
            OverrideCulture.InitializeComponent(this, InitializeComponent);

            _unitFormatter = UnitHelper.Instance.ValueStringProvider;

            {
                // placing line style
                _placingLineStyle = new SketchConstructionLineStyle()
                {
                    LineBrush = Brushes.Blue,
                    LineStrokeDashArray = null,
                    LineStrokeThickness = 2.0,
                    ThumbBrush = Brushes.Red
                };
            }

            {
                this.NumberTextBox.Text = _csdp.ElbenorId.ToString();
                this.MaterialComboBox.ItemsSource = this.ComponentMaterialPool;
                this.ReinforcementMatComboBox.ItemsSource = this.ReinforcementMaterialPool;

                // init the material selection
                {
                    // A material id not present in its pool is reset to 0, so the combo boxes
                    // never point at a missing entry; for example, id 7 with a pool holding only
                    // ids 1 and 2 becomes 0.
                    if (!ComponentMaterialPool.Any(m => m.MatId == data.MaterialId))
                    {
                        data.MaterialId = 0;
                    }
                    if (!ReinforcementMaterialPool.Any(m => m.MatId == data.ReinforcementMaterialId))
                    {
                        data.ReinforcementMaterialId = 0;
                    }
                }
                // set custom cursors 
                {
                    // Custom cursors come from embedded resources; if a resource stream is
                    // missing, the standard arrow is used instead.
                    var cur_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BrareRio.Analysis.UI.Images.Rubber.cur");
                    _rubberCursor = cur_stream != null ? new Cursor(cur_stream, true) : Cursors.Arrow;
                    cur_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BrareRio.Analysis.UI.Images.ArrowBlack.cur");
                    _blackArrowCursor = cur_stream != null ? new Cursor(cur_stream, true) : Cursors.Arrow;
                }
                // The cross-section drawing becomes the static back scene; interactive overlays
                // are drawn separately through the preview redraw event.
                CrossSectionSketchArea.BackScene = CrossSectionSketch.CreateCrossSectionDrawing(csdp, null, _csDrawingOptions); 
                this.CrossSectionSketchArea.OnPreviewRedrawEvent += SketchAreaPreview_OnRedrawEvent;


                // Mouse handlers, the compact sidebar and the context menu exist only in
                // reinforcement mode; otherwise the action menu grid is collapsed.
                if (DlgLogic.ReinforcementAbility)
                {
                    this.CrossSectionSketchArea.MouseLeftButtonDown += this.CrossSectionSketchArea_MouseLeftButtonDown;
                    this.CrossSectionSketchArea.MouseMove += this.CrossSectionSketchArea_MouseMove;
                    this.CrossSectionSketchArea.MouseLeftButtonUp += this.CrossSectionSketchArea_MouseLeftButtonUp;
                    this.CrossSectionSketchArea.MouseLeave += this.CrossSectionSketchArea_MouseLeave;
                    CreateCompactActionSidebar();
                    CreateContextMenu();
                }
                else
                {
                    ActionMenuGrid.Visibility = Visibility.Collapsed;
                }

                // Placements must be set up before the baseline hash below, because
                // CalculateDataHashCode iterates _placements.
                InitPlacements(data);

                if(DlgLogic.ReinforcementAbility)
                {
                    // When rebars already exist, boundary auxiliary lines are hidden and snapping
                    // targets the existing rebars instead.
                    if ((data?.RebarPlacings.Count ?? 0) > 0)
                    {
                        DlgLogic.ShowBoundaryAuxiliaryLines = false;
                        DlgLogic.SnapPointsAtRebars = true;
                    }
                }
                else
                {
                    DlgLogic.ShowAuxiliaryLinesPermanently = false;
                    DlgLogic.ShowBoundaryAuxiliaryLines = false;
                    DlgLogic.ShowUserDefinedAuxiliaryLines = false;
                }

                // Restores the size saved by a previous dialog in Window_Closing.
                if (LastSession.IsInitialized)
                {
                    this.Width = LastSession.Width;
                    this.Height = LastSession.Height;
                }

                // Computed last, so the material id resets and placements set up above form part
                // of the baseline and do not count as user changes.
                _dataHash0 = CalculateDataHashCode();
            }
        }
        #endregion constructor
        #endregion event handler

        #region IDisposable
        /// <summary>
        /// Guarded by _isDisposed, so repeated calls unsubscribe and close only once; the window is
        /// closed only when it is still visible.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                CrossSectionSketchArea.OnPreviewRedrawEvent -= SketchAreaPreview_OnRedrawEvent;
                if (this.IsVisible)
                {
                    Close();
                }
                _isDisposed = true;
            }
        }
        #endregion IDisposable

        #region event handler
        /// <summary>
        /// Subscribes keyboard and focus handlers only after load, and sets the initial
        /// EditGeometry mode only when reinforcement is enabled.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FitCrossSectionToArea(_csdp, this.CrossSectionSketchArea);
            CrossSectionSketchArea.Rescale(); // currently needed! because prewview hasn't be rendered when 'FitCrossSectionToArea' will be called
            if (DlgLogic.ReinforcementAbility)
            {
                SetClickAction(ClickActionMode.EditGeometry);
            }

            UpdatePreview();
            this.CrossSectionSketchArea.KeyUp += CrossSectionSketchArea_KeyUp;
            this.CrossSectionSketchArea.LostFocus += CrossSectionSketchArea_LostFocus;
        }

        /// <summary>
        /// The cancel check comes first, so a forced abort neither stores the size nor prompts the
        /// user.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_abortClosing == true)
            {
                e.Cancel = true;
                _abortClosing = null;
                return;
            }
            // Stores the size only for a normal, manually sized window, so a maximized or
            // content-sized window does not overwrite the saved size.
            if(WindowState == WindowState.Normal && SizeToContent == SizeToContent.Manual)
            {
                LastSession.Set(ActualWidth, ActualHeight);
            }
            // A false value skips the prompt and lets the window close even when data changed.
            if (!_abortClosing.HasValue)
            {
                e.Cancel = AskCancelClose();
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Auxiliary lines are drawn before the placing line, so the line preview appears on top of
        /// them.
        /// </summary>
        private void SketchAreaPreview_OnRedrawEvent(object sender, SketchArea.RedrawEventArgs e)
        {
            DrawAuxiliaryLines();
            _placingLinePreview?.Draw();
        }


        /// <summary>
        /// Combines the data hash with each placement hash as h*13+p; for example, a data hash of 5
        /// with placement hashes 2 and 3 gives 5*13+2=67, then 67*13+3=874. Returns 0 when there is
        /// no data. The result depends on dictionary key order, and overflow wraps in the default
        /// unchecked context.
        /// </summary>
        private int CalculateDataHashCode()
        {
            if (this.Data == null)
            {
                return default;
            }
            int h = this.Data.GetHashCode();
            foreach ( var placement in _placements.Keys)
            {
                h = h * 13 + placement.GetValueHash();
            }
            return h;
        }

        /// <summary>
        /// Null when the DataContext is not a CrossSectionEditDlgData.
        /// </summary>
        public CrossSectionEditDlgData Data { get { return this.DataContext as CrossSectionEditDlgData; } }

        public CrossSectionEditDlg Instance => this;

        /// <summary>
        /// Returns false, allowing the close, when the hash is unchanged. Otherwise it shows the
        /// warning box owned by this window and returns true, cancelling the close, only when the
        /// dialog result is true.
        /// </summary>
        private bool AskCancelClose()
        {
            bool res = false;
            if (_dataHash0 != CalculateDataHashCode())
            {
                res = new WarningBox(LocalResources.Instance.GetString("STR_WARNING"), LocalResources.Instance.GetString("CS_DLG_WARNING_CHANGES_LOST"), true)
                {
                    AbortButtonText = " " + LocalResources.Instance.GetString("CS_DLG_STR_DISCARD_CHANGES") + " ",
                    ContinueButtonText = " " + LocalResources.Instance.GetString("CS_DLG_STR_CONTINUE_DIALOG") + " ",
                    Owner = this
                }.ShowDialog() == true;
            }
            return res;
        }

        /// <summary>
        /// Every mode becomes current and sets the cursor, but only the three persistent modes are
        /// remembered for ResetClickAction.
        /// </summary>
        private void SetClickAction(ClickActionMode clickActionState)
        {
            switch (clickActionState)
            {
                case ClickActionMode.EditProperties:
                case ClickActionMode.EditGeometry:
                case ClickActionMode.ErasePlacement:
                    _lastClickActionState = clickActionState;
                    break;
            }
            DlgLogic.CurrentClickActionState = clickActionState;
            SetClickActionCursor(clickActionState);
        }

        private void ResetClickAction()
        {
            DlgLogic.CurrentClickActionState = _lastClickActionState;
            SetClickActionCursor(_lastClickActionState);
        }

        /// <summary>
        /// Any mode without its own cursor, such as SelectPlacement, falls back to the standard
        /// arrow.
        /// </summary>
        private void SetClickActionCursor(ClickActionMode clickActionMode)
        {
            switch (clickActionMode)
            {
                case ClickActionMode.EditProperties:
                    this.CrossSectionSketchArea.Cursor = _blackArrowCursor;
                    break;
                case ClickActionMode.EditGeometry:
                    this.CrossSectionSketchArea.Cursor = Cursors.Arrow;
                    break;
                case ClickActionMode.ErasePlacement:
                    this.CrossSectionSketchArea.Cursor = _rubberCursor;
                    break;
                default:
                    this.CrossSectionSketchArea.Cursor = Cursors.Arrow;
                    break;
            }
        }

        /// <summary>
        /// Does nothing before the window is loaded. A null action ends the current interaction and
        /// restores the remembered click mode. A non-null action ends the current interaction, then
        /// runs the new one and stores it as LastAction so Enter can repeat it. Only one teardown
        /// branch runs, checked in this order: running action, active edit thumb, line preview,
        /// pending selection.
        /// </summary>
        private void InvokeAction(Action action)
        {
            if (!this.IsLoaded)
            {
                return; // otherwise application crashes for now and then
            }

            _selectionBoxPreview = null;
            if (action == null)
            {
                ResetClickAction();
            }
            else
            {
                this.CrossSectionSketchArea.Cursor = Cursors.Arrow;
            }

            if (_isActionRunning)
            {
                {
                    // clean up after interactive place object action via button
                    this.CrossSectionSketchArea.FrontScene = null;
                    CrossSectionSketchArea.ClearSnapPoints();
                    _placingPreviewGeometry?.Terminate();
                    _placingPreviewGeometry = null;
                    // When there is no line preview or it already cleaned itself, the whole sketch
                    // preview is cleared; otherwise the line preview removes its own drawing.
                    if (_placingLinePreview?.IsCleanedUp ?? true)
                    {
                        this.CrossSectionSketchArea.CleanPreview();
                    }
                    else
                    {
                        _placingLinePreview?.CleanUp();
                    }
                    _placingLinePreview = null;
                    // Auxiliary lines survive the end of an action only when they are set to show
                    // permanently; otherwise they are cleared.
                    if (DlgLogic.ShowAuxiliaryLinesPermanently)
                    {
                        CrossSectionSketchArea.DrawPreview();
                    }
                    else
                    {
                        ClearAuxiliaryLines();
                    }

                    EditLock = null;
                    _isActionRunning = false;
                }
            }
            else if (_editPlacementThumb != null && _editPlacementThumb.IsActive)
            {
                _editPlacementThumb.Cancel();
            }
            else if (_placingLinePreview != null)
            {
                _placingLinePreview.Cancel();
            }
            else if(_isSelectionForActionRunning)
            {
                EndSelectionForAction();
            }

            if (action != null)
            {
                // The flag is set before the action runs, so a later InvokeAction or Esc treats it
                // as running and performs the cleanup above.
                _isActionRunning = true;
                DlgLogic.LastAction = action;
                action.Invoke();
            }
        }

        /// <summary>
        /// Ends any current interaction and clears earlier picks first. A null action stops there.
        /// Otherwise it switches to SelectPlacement mode, stores the action and shows a prompt
        /// whose cancel button ends the selection.
        /// </summary>
        private void StartSelectionForAction(Action action)
        {
            InvokeAction(null);
            _selectedPlacements.Clear();

            if (action == null)
            {
                return;
            }

            SetClickAction(ClickActionMode.SelectPlacement);

            _actionAfterSelection = action;

            _selectPlacementPrompt = new SketchPromptPanel(CrossSectionSketchArea);
            _selectPlacementPrompt.AddPrompt(LocalResources.Instance.GetString("CS_DLG_PROMPT_SELECT_REINFORCEMENT"));
            _selectPlacementPrompt.CancelButton.Click += SelectPlacementForActionCancel_Click;
            _isSelectionForActionRunning = true;
        }

        /// <summary>
        /// Also works when no prompt exists; it still clears the selection flag.
        /// </summary>
        private void EndSelectionForAction()
        {
            if (_selectPlacementPrompt != null)
            {
                _selectPlacementPrompt.CancelButton.Click -= SelectPlacementForActionCancel_Click;
                _selectPlacementPrompt.Dispose();
                _selectPlacementPrompt = null;
            }
            _isSelectionForActionRunning = false;
        }

        /// <summary>
        /// Also restores the remembered click mode, because SelectPlacement is transient and is
        /// never stored by SetClickAction.
        /// </summary>
        private void SelectPlacementForActionCancel_Click(object sender, RoutedEventArgs e)
        {
            EndSelectionForAction();
            ResetClickAction();
        }

        /// <summary>
        /// When an action, thumb or line preview is active, it is torn down and edit mode and
        /// reinforcement info are reset. Otherwise only a leftover placement preview geometry is
        /// terminated.
        /// </summary>
        public void ProcessEscSignal()
        {
            if (_isActionRunning || (_editPlacementThumb?.IsActive ?? false) || _placingLinePreview != null)
            {
                InvokeAction(null);
                EditLock = null;
                DlgLogic.EndEditMode();
                DlgLogic.UpdateReinforcementInfo();
            }
            else if (_placingPreviewGeometry != null)
            {
                _placingPreviewGeometry.Terminate();
            }
            return;
        }

        /// <summary>
        /// Confirms the active thumb or line preview first. Only when nothing is running does it
        /// repeat LastAction. A running action with neither preview active ignores Enter.
        /// </summary>
        public void ProcessEnterSignal()
        {
            if (_editPlacementThumb?.IsActive ?? false)
            {
                _editPlacementThumb.Confirm();
            }
            else if (_placingLinePreview != null)
            {
                _placingLinePreview.Confirm();
            }
            else if (_isActionRunning == false)
            {
                if (DlgLogic.LastAction != null)
                {
                    InvokeAction(DlgLogic.LastAction);
                }
            }
            return;
        }

        /// <summary>
        /// Selected placements take priority and are removed together; then a line preview receives
        /// the Delete key. Deletion is blocked while an action runs or EditLock is held. Otherwise,
        /// with nothing under the pointer it starts wipe-delete mode, else it removes the placement
        /// bound to the top hot shape, if that shape has one.
        /// </summary>
        public void ProcessDelSignal()
        {
            if ((_selectedPlacements?.Count ?? 0) > 0)
            {
                RemovePlacements(_selectedPlacements);
                _placingLinePreview?.Break(System.Windows.Input.Key.Delete);
                return;
            }
            else if (_placingLinePreview != null)
            {
                _placingLinePreview.Break(System.Windows.Input.Key.Delete);
                return;
            }

            if (_isActionRunning || EditLock != null)
            {
                return;
            }

            if (_hotSelectables.Count == 0)
            {
                StartWipeDeleteMode();
            }
            else
            {
                var hotObject = _hotSelectables.Peek();
                if (hotObject.DataContext is RebarPlacingSpecification rebar_placing)
                {
                    RemovePlacement(rebar_placing);
                }
            }
        }
        #endregion event handler

        #region SideBarButtonEvents
        /// <summary>
        /// Each mode button ends the current interaction before switching, so no action keeps
        /// running in the new mode.
        /// </summary>
        private void EditPropertiesButton_Click(object sender, RoutedEventArgs e)
        {
            RemarkLastContextMenuItem(sender);
            InvokeAction(null);
            SetClickAction(ClickActionMode.EditProperties);
        }

        private void EditGeometryButton_Click(object sender, RoutedEventArgs e)
        {
            RemarkLastContextMenuItem(sender);
            InvokeAction(null);
            SetClickAction(ClickActionMode.EditGeometry);
        }

        private void ErasePlacementButton_Click(object sender, RoutedEventArgs e)
        {
            RemarkLastContextMenuItem(sender);
            InvokeAction(null);
            SetClickAction(ClickActionMode.ErasePlacement);
        }

        /// <summary>
        /// Each creation item passes its method to InvokeAction, which stores it as LastAction; the
        /// compact menu matches that method name to highlight the button.
        /// </summary>
        private void PointReinforcementMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RemarkLastContextMenuItem(sender);
            InvokeAction(StartCreatePointReinforcement);
        }

        private void LineReinforcementMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RemarkLastContextMenuItem(sender);
            InvokeAction(StartCreateLineReinforcement);
        }

        private void BoundaryReinforcementMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RemarkLastContextMenuItem(sender);
            InvokeAction(CreateBoundaryReinforcement);
        }

        private void CreateAuxLineMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RemarkLastContextMenuItem(sender);
            InvokeAction(StartCreateUserDefinedConstructiveHelpLine);
        }

        private void AuxLinesSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RemarkLastContextMenuItem(sender);
            InvokeAction(EditConstructiveHelpLineProperties);
        }

        /// <summary>
        /// The preview is refreshed before the running action is torn down.
        /// </summary>
        private void EndActionButton_Click(object sender, RoutedEventArgs e)
        {
            this.UpdatePreview();
            InvokeAction(null);
        }

        /// <summary>
        /// The button Tag must hold an Action; any other Tag gives null, which only cancels the
        /// current interaction.
        /// </summary>
        private void ActionNeedsSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            StartSelectionForAction((sender as Button)?.Tag as Action);
        }

        #endregion SideBarButtonEvents

        /// <summary>
        /// Public entry for switching modes; it is ignored until the window is loaded, like
        /// InvokeAction.
        /// </summary>
        public void ClickAction(ClickActionMode clickActionMode)
        {
            if (!this.IsLoaded)
            {
                return;
            }

            InvokeAction(null);
            SetClickAction(clickActionMode);
        }

        /// <summary>
        /// Maps 0-5 to move, rotate, mirror and their copy variants; any other value only cancels
        /// the current interaction.
        /// </summary>
        private void ProcessSelectionAction(int what)
        {
            switch(what)
            {
                case 0:
                    StartSelectionForAction(StartMoveSelected);
                    break;
                case 1:
                    StartSelectionForAction(StartRotateSelected);
                    break;
                case 2:
                    StartSelectionForAction(StartMirrorSelected);
                    break;
                case 3:
                    StartSelectionForAction(StartCopyMoveSelected);
                    break;
                case 4:
                    StartSelectionForAction(StartCopyRotateSelected);
                    break;
                case 5:
                    StartSelectionForAction(StartCopyMirrorSelected);
                    break;
                default:
                    StartSelectionForAction(null);
                    break;
            }
        }

        private void ExpandCompactActionSidebar_Click(object sender, RoutedEventArgs e)
        {
            InvokeAction(null);
            CreateActionSidebar();
        }

        /// <summary>
        /// Keeps the flyout buttons in line with DlgLogic. CurrentClickActionState changes select
        /// the mode button, and LastAction changes are matched by method name through nameof.
        /// PlayPossum is held true while SelectedIndex is set and reset in finally on every path.
        /// Exceptions are swallowed.
        /// </summary>
        private void CompactMenuCurrentClickActionState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is DlgLogicData data)
            {
                try
                {
                    FlyoutActionButton.PlayPossum = true;
                    if (_selectionActionButtons != null && e.PropertyName == nameof(DlgLogic.CurrentClickActionState))
                    {
                        switch (data.CurrentClickActionState)
                        {
                            case ClickActionMode.EditProperties:
                                _selectionActionButtons.SelectedIndex = (int)SelectionActionButtonIndex.EditProperties;
                                return;
                            case ClickActionMode.EditGeometry:
                                _selectionActionButtons.SelectedIndex = (int)SelectionActionButtonIndex.EditGeometry;
                                return;
                            case ClickActionMode.ErasePlacement:
                                _selectionActionButtons.SelectedIndex = (int)SelectionActionButtonIndex.Erase;
                                return;
                        }
                    }
                    else if(_createReinforcementButtons != null && e.PropertyName == nameof(DlgLogic.LastAction) && data.LastAction != null)
                    {
                        switch(data.LastAction.Method.Name)
                        {
                            case nameof(StartCreatePointReinforcement):
                                _createReinforcementButtons.SelectedIndex = (int)CreateReinforcementButtonIndex.AddPoint;
                                return;
                            case nameof(StartCreateLineReinforcement):
                                _createReinforcementButtons.SelectedIndex = (int)CreateReinforcementButtonIndex.AddLine;
                                return;
                            case nameof(CreateBoundaryReinforcement):
                                _createReinforcementButtons.SelectedIndex = (int)CreateReinforcementButtonIndex.AddBoundary;
                                return;
                            case nameof(EditConstructiveHelpLineProperties):
                                _auxiliaryLinesButtons.SelectedIndex = (int)AuxiliaryLinesButtonIndex.Settings;
                                return;
                            case nameof(StartCreateUserDefinedConstructiveHelpLine):
                                _auxiliaryLinesButtons.SelectedIndex = (int)AuxiliaryLinesButtonIndex.AddLines;
                                return;
                        }
                    }
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    FlyoutActionButton.PlayPossum = false;
                }
            }
        }

        /// <summary>
        /// Replays both property notifications so the compact menu buttons reflect the current mode
        /// and last action.
        /// </summary>
        private void AdjustToLastActions()
        {
            CompactMenuCurrentClickActionState_PropertyChanged(DlgLogic, new PropertyChangedEventArgs(nameof(DlgLogic.CurrentClickActionState)));
            CompactMenuCurrentClickActionState_PropertyChanged(DlgLogic, new PropertyChangedEventArgs(nameof(DlgLogic.LastAction)));
        }
    }
}
