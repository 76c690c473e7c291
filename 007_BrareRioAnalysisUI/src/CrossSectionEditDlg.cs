/*
 * Builds the editing controls of the cross-section dialog: an icon sidebar, a context menu on the
 * sketch area that offers the same actions, and helpers for magenta dotted auxiliary lines. The
 * sidebar is built once, cached in _actionSidebarPanel and only re-attached to ActionMenuGrid on
 * later calls. The move, rotate and mirror actions and their copy variants reach the dialog in two
 * ways. Sidebar buttons carry their start method in Tag and share
 * ActionNeedsSelectionButton_Click. Context menu items record themselves through
 * RemarkLastContextMenuItem and then call ProcessSelectionAction with an index from 0 to 5, so the
 * next time the menu opens it reopens that submenu and focuses that item. Auxiliary lines are kept
 * in _auxiliaryLines, drawn as a preview, and cleared only when they are not set to show
 * permanently.
 */
using BrareRio.WPF;
using BrareRio.WPF.Math.Geo;
using BrareRio.WPF.Sketch;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BrareRio.Analysis.UI
{
    public partial class CrossSectionEditDlg : Window
    {
        #region Methods

        /// <summary>
        /// Shows the full action sidebar in ActionMenuGrid. The panel and all its buttons are
        /// created only on the first call and reused after that. Because of this, each button's
        /// Click handler is subscribed exactly once, no matter how often the sidebar is collapsed
        /// and expanded again.
        /// </summary>
        private void CreateActionSidebar()
        {
            // Removes whatever ActionMenuGrid currently shows, including a previously attached
            // copy of the cached panel. WPF throws if an element that is already a child is added
            // again, so the Add at the end of the method depends on this Clear.
            ActionMenuGrid.Children.Clear();

            // The cached panel is built here only while it is still null. Later calls skip
            // straight to re-attaching it.
            if (_actionSidebarPanel == null)
            {
                _actionSidebarPanel = new StackPanel { Orientation = Orientation.Vertical, Margin = new Thickness(0, 5, 3, 5), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };

                // The header row combines the localized mode caption with the collapse button.
                // Both are placed in the same single-cell Grid, so the header's styles decide how
                // they sit side by side.
                var headerGrid = new Grid { Background = SystemColors.MenuBarBrush, Height = 16 };
                headerGrid.Children.Add(new Label { Content = LocalResources.Instance.GetString("CS_DLG_STR_ACTION_MODE"), Style = ActionMenuHeaderLabelStyle });
                var collapseBtn = new Button { Style = ActionMenuHeaderExpandButtonStyle, Content = new Run("»") { FontSize = 12.0, FontFamily = new FontFamily("Segoe UI Symbol") } };
                // Collapsing hands control to CollapseActionSidebar_Click, which builds the
                // compact sidebar instead of this one.
                collapseBtn.Click += CollapseActionSidebar_Click;
                headerGrid.Children.Add(collapseBtn);
                _actionSidebarPanel.Children.Add(headerGrid);

                // Every button in these DockPanels is docked Right, so the first one added ends up
                // rightmost. The reversed add order therefore shows, left to right: edit
                // properties, edit geometry, erase. That matches the top-to-bottom order of the
                // same items in the context menu.
                var eraseDockPanel = new DockPanel { HorizontalAlignment = HorizontalAlignment.Right };
                var eraseButton = new Button { Content = new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("RubberBrush") }, ToolTip = LocalResources.Instance.GetString("CS_DLG_DELETE_PLACEMENT_BTN_TT") };
                DockPanel.SetDock(eraseButton, Dock.Right);
                eraseButton.Click += ErasePlacementButton_Click;
                eraseDockPanel.Children.Add(eraseButton);
                var editGeoButton = new Button { Content = new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("PointerOutlineBrush") }, ToolTip = LocalResources.Instance.GetString("CS_DLG_EDIT_PLACEMENT_AND_GEO_BTN_TT") };
                DockPanel.SetDock(editGeoButton, Dock.Right);
                editGeoButton.Click += EditGeometryButton_Click;
                eraseDockPanel.Children.Add(editGeoButton);
                // The edit-properties button uses the same handler as the first item of the
                // context menu's mode submenu.
                var editPropsButton = new Button { Content = new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("PointerBrush") }, ToolTip = LocalResources.Instance.GetString("CS_DLG_EDIT_PLACEMENT_BTN_TT") };
                DockPanel.SetDock(editPropsButton, Dock.Right);
                editPropsButton.Click += EditPropertiesButton_Click;
                eraseDockPanel.Children.Add(editPropsButton);
                _actionSidebarPanel.Children.Add(eraseDockPanel);

                _actionSidebarPanel.Children.Add(new Label { Content = LocalResources.Instance.GetString("CS_DLG_STR_CREATE_PLACEMENT"), Style = ActionMenuHeaderLabelStyle });

                // Added in the order boundary, line, point, so on screen the creation buttons read
                // point, line, boundary from left to right.
                var creaPanel = new DockPanel { HorizontalAlignment = HorizontalAlignment.Right };
                var boundaryReinforcementButton = new Button { Content = new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("BoundaryReinforcementDrawingBrush") }, ToolTip = LocalResources.Instance.GetString("CS_DLG_CREATE_BOUNDARY_REINF_BTN_TT") };
                DockPanel.SetDock(boundaryReinforcementButton, Dock.Right);
                boundaryReinforcementButton.Click += BoundaryReinforcementMenuItem_Click;
                creaPanel.Children.Add(boundaryReinforcementButton);
                var lineReinforcementButton = new Button { Content = new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("LineReinforcementDrawingBrush") }, ToolTip = LocalResources.Instance.GetString("CS_DLG_CREATE_LINE_REINF_BTN_TT") };
                DockPanel.SetDock(lineReinforcementButton, Dock.Right);
                lineReinforcementButton.Click += LineReinforcementMenuItem_Click;
                creaPanel.Children.Add(lineReinforcementButton);
                var pointReinforcementButton = new Button { Content = new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("PointReinforcementDrawingBrush") }, ToolTip = LocalResources.Instance.GetString("CS_DLG_CREATE_POINT_REINF_BTN_TT") };
                DockPanel.SetDock(pointReinforcementButton, Dock.Right);
                pointReinforcementButton.Click += PointReinforcementMenuItem_Click;
                creaPanel.Children.Add(pointReinforcementButton);
                _actionSidebarPanel.Children.Add(creaPanel);

                _actionSidebarPanel.Children.Add(new Label { Content = LocalResources.Instance.GetString("CS_DLG_MOVE_ROTATE_MIRROR"), Style = ActionMenuHeaderLabelStyle });
                var selectPanel = new DockPanel { HorizontalAlignment = HorizontalAlignment.Right };
                // The button's Tag holds the start method as an Action. All six transform buttons,
                // plain and copy, share the single handler ActionNeedsSelectionButton_Click rather
                // than having one handler each.
                var mirrorSelectedButton = new Button { Content = new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("MirrorBrush") }, ToolTip = LocalResources.Instance.GetString("CS_DLG_MIRROR_ACTION_TT"), Tag = new Action(StartMirrorSelected) };
                DockPanel.SetDock(mirrorSelectedButton, Dock.Right);
                mirrorSelectedButton.Click += ActionNeedsSelectionButton_Click;
                selectPanel.Children.Add(mirrorSelectedButton);
                var rotateSelectedButton = new Button { Content = new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("RotationBrush") }, ToolTip = LocalResources.Instance.GetString("CS_DLG_ROTATE_ACTION_TT"), Tag = new Action(StartRotateSelected) };
                DockPanel.SetDock(rotateSelectedButton, Dock.Right);
                rotateSelectedButton.Click += ActionNeedsSelectionButton_Click;
                selectPanel.Children.Add(rotateSelectedButton);
                var moveSelectedButton = new Button { Content = new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("MoveBrush") }, ToolTip = LocalResources.Instance.GetString("CS_DLG_MOVE_ACTION_TT"), Tag = new Action(StartMoveSelected) };
                DockPanel.SetDock(moveSelectedButton, Dock.Right);
                moveSelectedButton.Click += ActionNeedsSelectionButton_Click;
                selectPanel.Children.Add(moveSelectedButton);
                _actionSidebarPanel.Children.Add(selectPanel);

                _actionSidebarPanel.Children.Add(new Label { Content = LocalResources.Instance.GetString("CS_DLG_REPLICATE_ACTION_GROUP"), Style = ActionMenuHeaderLabelStyle });
                var copyPanel = new DockPanel { HorizontalAlignment = HorizontalAlignment.Right };
                // The copy buttons reuse the plain transform icon with a creation star on top.
                // Argument 2 is mirror, 1 is rotate and 0 is move, the same mapping
                // CreateReplicationButtonContent uses.
                var mirrorCopyButton = new Button { Content = CreateReplicationButtonContent(2), ToolTip = LocalResources.Instance.GetString("CS_DLG_MIRROR_COPY_ACTION_TT"), Tag = new Action(StartCopyMirrorSelected) };
                DockPanel.SetDock(mirrorCopyButton, Dock.Right);
                mirrorCopyButton.Click += ActionNeedsSelectionButton_Click;
                copyPanel.Children.Add(mirrorCopyButton);
                var rotateCopyButton = new Button { Content = CreateReplicationButtonContent(1), ToolTip = LocalResources.Instance.GetString("CS_DLG_ROTATE_COPY_ACTION_TT"), Tag = new Action(StartCopyRotateSelected) };
                DockPanel.SetDock(rotateCopyButton, Dock.Right);
                rotateCopyButton.Click += ActionNeedsSelectionButton_Click;
                copyPanel.Children.Add(rotateCopyButton);
                var moveCopyButton = new Button { Content = CreateReplicationButtonContent(0), ToolTip = LocalResources.Instance.GetString("CS_DLG_MOVE_COPY_ACTION_TT"), Tag = new Action(StartCopyMoveSelected) };
                DockPanel.SetDock(moveCopyButton, Dock.Right);
                moveCopyButton.Click += ActionNeedsSelectionButton_Click;
                copyPanel.Children.Add(moveCopyButton);
                _actionSidebarPanel.Children.Add(copyPanel);

                _actionSidebarPanel.Children.Add(new Label { Content = LocalResources.Instance.GetString("CS_DLG_STR_AUXILIARY_LINES"), Style = ActionMenuHeaderLabelStyle });
                var auxLinesPanel = new DockPanel { HorizontalAlignment = HorizontalAlignment.Right };
                // The auxiliary-line buttons use the same handlers as the context menu's
                // auxiliary-lines submenu.
                var createAuxLine = new Button { Content = new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("CreateConstructionLineDrawingBrush") }, ToolTip = LocalResources.Instance.GetString("CS_DLG_CREATE_HELP_CONSTR_LINES_BTN_TT") };
                DockPanel.SetDock(createAuxLine, Dock.Right);
                createAuxLine.Click += CreateAuxLineMenuItem_Click;
                auxLinesPanel.Children.Add(createAuxLine);
                var auxLinesSettings = new Button { Content = new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("ConstructionLineEditPropertiesDrawingBrush") }, ToolTip = LocalResources.Instance.GetString("CS_DLG_HELP_CONSTR_OPTIONS_BTN_TT") };
                DockPanel.SetDock(auxLinesSettings, Dock.Right);
                auxLinesSettings.Click += AuxLinesSettingsMenuItem_Click;
                auxLinesPanel.Children.Add(auxLinesSettings);
                _actionSidebarPanel.Children.Add(auxLinesPanel);
            }

            // Reached on every call, so the cached panel becomes visible again after a collapse.
            ActionMenuGrid.Children.Add(_actionSidebarPanel);
        }

        /// <summary>
        /// Builds the icon for a copy action by stacking two Rectangles in one Grid cell, with the
        /// star drawn last so it lies on top. For example, what = 1 gives the rotation icon with
        /// the star over it. Any value other than 0, 1 or 2 adds no base icon and returns the star
        /// alone. Each call returns a new Grid, which lets the sidebar button and the context
        /// menu's VisualBrush each get their own instance.
        /// </summary>
        private UIElement CreateReplicationButtonContent(int what)
        {
            var grid = new Grid { Margin = new Thickness(0), HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
            switch (what)
            {
                case 0: grid.Children.Add(new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("MoveBrush") }); break;
                case 1: grid.Children.Add(new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("RotationBrush") }); break;
                case 2: grid.Children.Add(new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("MirrorBrush") }); break;
            }
            // Added after the switch so the star overlays whichever base icon was chosen.
            grid.Children.Add(new Rectangle { Style = ActionBtnRectangleStyle, Fill = LocalResources.GetBrush("CreationStarRightTopDrawingBrush") });
            return grid;
        }

        /// <summary>
        /// Passes null to InvokeAction before building the compact sidebar. The full panel stays
        /// cached in _actionSidebarPanel, so a later CreateActionSidebar reuses it unchanged.
        /// </summary>
        private void CollapseActionSidebar_Click(object sender, RoutedEventArgs e)
        {
            InvokeAction(null);
            CreateCompactActionSidebar();
        }
        #endregion

        /// <summary>
        /// Appends five submenus to the ContextMenu the sketch area already has: modes,
        /// reinforcement creation, transforms, copy transforms and auxiliary lines. It also
        /// subscribes the Opened handler. Nothing here checks for earlier entries, so a second call
        /// would add every submenu and the Opened handler a second time.
        /// </summary>
        private void CreateContextMenu()
        {
            //Selection Menu
            MenuItem selectionModeMenu = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_STR_ACTION_MODE") };
            // The mode items reuse the sidebar button handlers, so choosing a mode from the menu
            // or from the sidebar runs the same code.
            MenuItem selectionMenuItem = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_STR_EDIT_PROPS_MODE"), Icon = new Rectangle { Width = 16, Height = 16, Fill = LocalResources.GetBrush("PointerBrush") } };
            selectionMenuItem.Click += EditPropertiesButton_Click;
            selectionModeMenu.Items.Add(selectionMenuItem);
            selectionMenuItem = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_STR_EDIT_PLACEMENT_MODE"), Icon = new Rectangle { Width = 16, Height = 16, Fill = LocalResources.GetBrush("PointerOutlineBrush") } };
            selectionMenuItem.Click += EditGeometryButton_Click;
            selectionModeMenu.Items.Add(selectionMenuItem);
            // These items spell out System.Windows.Controls.MenuItem and
            // System.Windows.Shapes.Rectangle. With the using directives above, they resolve to
            // the same types as the short names used elsewhere.
            selectionMenuItem = new System.Windows.Controls.MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_STR_DELETE_PLACEMENT_MODE"), Icon = new System.Windows.Shapes.Rectangle { Width = 16, Height = 16, Fill = LocalResources.GetBrush("RubberBrush") } };
            selectionMenuItem.Click += ErasePlacementButton_Click;
            selectionModeMenu.Items.Add(selectionMenuItem);
            this.CrossSectionSketchArea.ContextMenu.Items.Add(selectionModeMenu);

            //Add reinforcement
            MenuItem addReinfMenu = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_STR_CREATE_PLACEMENT") };
            MenuItem addReinfMenuItem = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_STR_POINT_REINFORCEMENT"), Icon = new System.Windows.Shapes.Rectangle { Width = 16, Height = 16, Fill = LocalResources.GetBrush("PointReinforcementDrawingBrush") } };
            addReinfMenuItem.Click += PointReinforcementMenuItem_Click;
            addReinfMenu.Items.Add(addReinfMenuItem);
            addReinfMenuItem = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_STR_LINE_REINFORCEMENT"), Icon = new System.Windows.Shapes.Rectangle { Width = 16, Height = 16, Fill = LocalResources.GetBrush("LineReinforcementDrawingBrush") } };
            addReinfMenuItem.Click += LineReinforcementMenuItem_Click;
            addReinfMenu.Items.Add(addReinfMenuItem);
            addReinfMenuItem = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_STR_BOUNDARY_REINFORCEMENT"), Icon = new System.Windows.Shapes.Rectangle { Width = 16, Height = 16, Fill = LocalResources.GetBrush("BoundaryReinforcementDrawingBrush") } };
            addReinfMenuItem.Click += BoundaryReinforcementMenuItem_Click;
            addReinfMenu.Items.Add(addReinfMenuItem);
            this.CrossSectionSketchArea.ContextMenu.Items.Add(addReinfMenu);

            //Move / Rotate / Mirror
            MenuItem moveRotateMirrorMenu = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_MOVE_ROTATE_MIRROR") };
            MenuItem moveSelected = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_MOVE_ACTION"), ToolTip = LocalResources.Instance.GetString("CS_DLG_MOVE_ACTION_TT"), Icon = new System.Windows.Shapes.Rectangle { Width = 16, Height = 16, Fill = LocalResources.GetBrush("MoveBrush") } };
            // Transform items record the clicked item first and then dispatch by index. The
            // indices are 0 move, 1 rotate and 2 mirror here, and 3 move copy, 4 rotate copy and 5
            // mirror copy in the copy submenu below.
            moveSelected.Click += (sender, e) => { RemarkLastContextMenuItem(sender); ProcessSelectionAction(0); };
            moveRotateMirrorMenu.Items.Add(moveSelected);
            MenuItem rotateSelected = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_ROTATE_ACTION"), ToolTip = LocalResources.Instance.GetString("CS_DLG_ROTATE_ACTION_TT"), Icon = new System.Windows.Shapes.Rectangle { Width = 16, Height = 16, Fill = LocalResources.GetBrush("RotationBrush") } };
            rotateSelected.Click += (sender, e) => { RemarkLastContextMenuItem(sender); ProcessSelectionAction(1); };
            moveRotateMirrorMenu.Items.Add(rotateSelected);
            MenuItem mirrorSelected = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_MIRROR_ACTION"), ToolTip = LocalResources.Instance.GetString("CS_DLG_MIRROR_ACTION_TT"), Icon = new System.Windows.Shapes.Rectangle { Width = 16, Height = 16, Fill = LocalResources.GetBrush("MirrorBrush") } };
            mirrorSelected.Click += (sender, e) => { RemarkLastContextMenuItem(sender); ProcessSelectionAction(2); };
            moveRotateMirrorMenu.Items.Add(mirrorSelected);
            this.CrossSectionSketchArea.ContextMenu.Items.Add(moveRotateMirrorMenu);

            //Copy of (Move / Rotate / Mirror)
            MenuItem moveRotateMirrorCopyMenu = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_REPLICATE_ACTION_GROUP") };
            // The icon is a VisualBrush that paints a freshly built replication Grid into a 16 by
            // 16 Rectangle. This gives the same star-over-icon look as the sidebar copy buttons.
            MenuItem moveSelectedCopy = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_MOVE_COPY_ACTION"), ToolTip = LocalResources.Instance.GetString("CS_DLG_MOVE_COPY_ACTION_TT"), Icon = new Rectangle { Width = 16, Height = 16, Fill = new VisualBrush { Visual = CreateReplicationButtonContent(0) } } };
            moveSelectedCopy.Click += (sender, e) => { RemarkLastContextMenuItem(sender); ProcessSelectionAction(3); };
            moveRotateMirrorCopyMenu.Items.Add(moveSelectedCopy);
            MenuItem rotateSelectedCopy = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_ROTATE_COPY_ACTION"), ToolTip = LocalResources.Instance.GetString("CS_DLG_ROTATE_COPY_ACTION_TT"), Icon = new Rectangle { Width = 16, Height = 16, Fill = new VisualBrush { Visual = CreateReplicationButtonContent(1) } } };
            rotateSelectedCopy.Click += (sender, e) => { RemarkLastContextMenuItem(sender); ProcessSelectionAction(4); };
            moveRotateMirrorCopyMenu.Items.Add(rotateSelectedCopy);
            MenuItem mirrorSelectedCopy = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_MIRROR_COPY_ACTION"), ToolTip = LocalResources.Instance.GetString("CS_DLG_MIRROR_COPY_ACTION_TT"), Icon = new Rectangle { Width = 16, Height = 16, Fill = new VisualBrush { Visual = CreateReplicationButtonContent(2) } } };
            mirrorSelectedCopy.Click += (sender, e) => { RemarkLastContextMenuItem(sender); ProcessSelectionAction(5); };
            moveRotateMirrorCopyMenu.Items.Add(mirrorSelectedCopy);
            this.CrossSectionSketchArea.ContextMenu.Items.Add(moveRotateMirrorCopyMenu);

            //Auxiliary Lines Menu
            MenuItem auxLinesMenu = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_STR_AUXILIARY_LINES") };

            // In this submenu the options item comes before the create item, which is the reverse
            // of the sidebar's left-to-right order.
            MenuItem auxLinesSettingsMenuItem = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_STR_AUX_LINES_OPTIONS"), Icon = new Rectangle { Width = 16, Height = 16, Fill = LocalResources.GetBrush("ConstructionLineEditPropertiesDrawingBrush") } };
            auxLinesSettingsMenuItem.Click += AuxLinesSettingsMenuItem_Click;
            auxLinesMenu.Items.Add(auxLinesSettingsMenuItem);
            MenuItem createAuxLineMenuItem = new MenuItem { Header = LocalResources.Instance.GetString("CS_DLG_STR_CREATE_AUX_LINES"), Icon = new Rectangle { Width = 16, Height = 16, Fill = LocalResources.GetBrush("CreateConstructionLineDrawingBrush") } };
            createAuxLineMenuItem.Click += CreateAuxLineMenuItem_Click;
            auxLinesMenu.Items.Add(createAuxLineMenuItem);

            this.CrossSectionSketchArea.ContextMenu.Items.Add(auxLinesMenu);
            // Subscribed once, together with the menu items, so every later opening restores the
            // last used item.
            this.CrossSectionSketchArea.ContextMenu.Opened += SketchAreaContextMenu_Opened;
        }

        /// <summary>
        /// Remembers the menu item that was just clicked, along with its parent submenu, for
        /// SketchAreaContextMenu_Opened. Both fields are reset first, so a sender that is not a
        /// MenuItem leaves nothing remembered. A top-level item, whose Parent is the ContextMenu
        /// rather than a MenuItem, is remembered without a root. For example, clicking "rotate"
        /// sets the root to the transform submenu and the item to the rotate entry.
        /// </summary>
        private void RemarkLastContextMenuItem(object sender)
        {
            _lastContextMenuRootItem = null;
            _lastContextMenuItem = null;
            if (sender is MenuItem menuItem)
            {
                if (menuItem.Parent is MenuItem parentMenuItem)
                {
                    _lastContextMenuRootItem = parentMenuItem;
                }
                _lastContextMenuItem = menuItem;
            }
        }

        /// <summary>
        /// Runs each time the context menu opens. It expands the submenu of the last used item and
        /// then gives that item keyboard focus, so the previous action is one key press away. With
        /// nothing remembered, the menu opens in its default state.
        /// </summary>
        private void SketchAreaContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (_lastContextMenuRootItem != null)
            {
                _lastContextMenuRootItem.IsSubmenuOpen = true;
            }
            if (_lastContextMenuItem != null)
            {
                Keyboard.Focus(_lastContextMenuItem);
            }
        }

        /// <summary>
        /// Records the sender like the other menu handlers, then fits the cross section to the
        /// sketch area. It calls Rescale only after the fit, so the rescale works from the new fit.
        /// </summary>
        private void ZoomAll_Click(object sender, RoutedEventArgs e)
        {
            RemarkLastContextMenuItem(sender);
            FitCrossSectionToArea(_csdp, this.CrossSectionSketchArea);
            this.CrossSectionSketchArea.Rescale();
        }

        #region Helper Lines
        /// <summary>
        /// Shared Style for auxiliary-line shapes, created lazily on first access and stored in a
        /// static field, so every dialog instance gets the same object. The DPI factor is read only
        /// at that first access; with a factor of 1.5 the stroke is 1.5 thick. Its stroke, dash
        /// pattern and thickness match the values DrawAuxiliaryLines sets on the sketch area.
        /// </summary>
        public static Style AuxiliaryLineStyle
        {
            get
            {
                if (_auxiliaryLineStyle == null)
                {
                    Style tmpStyle = new Style();
                    tmpStyle.TargetType = typeof(Shape);
                    _auxiliaryLineStyle = tmpStyle;
                    _auxiliaryLineStyle.Setters.Add(new Setter(Shape.StrokeThicknessProperty, 1.0 * ResolutionAdapter.Instance.DpiFactor));
                    _auxiliaryLineStyle.Setters.Add(new Setter(Shape.StrokeProperty, Brushes.Magenta));
                    _auxiliaryLineStyle.Setters.Add(new Setter(Shape.StrokeDashArrayProperty, SketchArea.GetStrokeDashArrayPreset(SketchArea.StrokeDashArrayPreset.Dotted)));
                }
                return _auxiliaryLineStyle;
            }
        }
        /// <summary>
        /// Drops the auxiliary lines and marks them dirty, but only while they are not shown
        /// permanently. Otherwise both the list and the flag stay untouched, so the lines survive.
        /// A null list is tolerated through the null-conditional call.
        /// </summary>
        private void ClearAuxiliaryLines()
        {
            if (!DlgLogic.ShowAuxiliaryLinesPermanently)
            {
                _auxiliaryLines?.Clear();
                _isAuxiliaryLinesDirty = true;
            }
        }
        /// <summary>
        /// Draws every auxiliary line as one GeometryGroup preview on the sketch area. Each line
        /// runs from its Start to GetEndPoint(1).
        /// </summary>
        private void DrawAuxiliaryLines()
        {
            // Returns before any stroke setting of the sketch area is changed, so an empty or
            // missing list leaves the drawing state as it was.
            if (_auxiliaryLines == null || _auxiliaryLines.Count == 0)
            {
                return;
            }
            GeometryGroup geo = new GeometryGroup();
            foreach(Line2D l2d in _auxiliaryLines)
            {
                geo.Children.Add(new LineGeometry(l2d.Start.ToPoint(), l2d.GetEndPoint(1).ToPoint()));
            }
            // Stroke, thickness and dash pattern are set on the sketch area before
            // DrawPreviewGeometry, because that call draws with the sketch area's current drawing
            // settings. The values repeat those of AuxiliaryLineStyle.
            CrossSectionSketchArea.CurrentDrawingStrokeThickness = 1.0 * ResolutionAdapter.Instance.DpiFactor;
            CrossSectionSketchArea.CurrentDrawingStroke = Brushes.Magenta;
            CrossSectionSketchArea.CurrentDrawingStrokeDashArray = SketchArea.GetStrokeDashArrayPreset(SketchArea.StrokeDashArrayPreset.Dotted);
            CrossSectionSketchArea.DrawPreviewGeometry(geo, 0);
            // Only the dash array is reset afterwards, so later drawings are no longer dotted. The
            // magenta stroke and the thickness stay set on the sketch area.
            CrossSectionSketchArea.CurrentDrawingStrokeDashArray = null;
        }
        /// <summary>
        /// Starts interactive input of a user-defined auxiliary line. It sets a new SelectionLock
        /// as EditLock, creates snap points and clears the current preview. It then opens a
        /// SketchPreviewGeometry that is given the outline edges and the existing auxiliary lines.
        /// CreateUserDefinedAuxiliaryLine is subscribed to OnClose before StartInput, so the
        /// handler is already in place when input begins.
        /// </summary>
        private void StartCreateUserDefinedConstructiveHelpLine()
        {
            this.EditLock = new SelectionLock();
            CreateSnapPoints();
            CrossSectionSketchArea.DrawPreview(null);
            _placingPreviewGeometry = new SketchPreviewGeometry(CrossSectionSketchArea, _csdp.GetOutlineEdges(), _auxiliaryLines, null);
            _placingPreviewGeometry.OnClose += CreateUserDefinedAuxiliaryLine;
            _placingPreviewGeometry.AddPrompt(LocalResources.Instance.GetString("CS_DLG_PROMPT_AUX_LINE_POINTS"));
            _placingPreviewGeometry.StartInput(2);
        }
        #endregion
    }
}
