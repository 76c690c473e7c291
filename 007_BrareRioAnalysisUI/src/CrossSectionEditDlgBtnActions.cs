/*
 * Mirrors the selected rebar placements across an axis the user picks, either moving them or, in
 * copy mode, adding mirrored clones. A button or start method sets _isCopyMode and starts picking
 * two points, and DefineMirrorLinePreview turns them into an adjustable axis line with a live
 * preview. OnCloseMirrorLine then applies the mirror, opens the property editor, or puts removed
 * placements back on cancel. EditLock is held from StartMirrorPreview until the flow either ends
 * or moves on to property editing.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using BrareRio.WPF.Math.Geo;
using BrareRio.WPF.Sketch;

namespace BrareRio.Analysis.UI
{
public partial class CrossSectionEditDlg
{
 #region Selecting Members
 Button CreateMirrorModeButtonContent()
 {
  var btn = new Button() { Style = ExtraButtonStyle,
   Content = new Rectangle() { Style = BtnRectangleStyle, Fill = LocalResources.GetBrush("MirrorBrush") },
   ToolTip = LocalResources.Instance.GetString("CS_DLG_MIRROR_ACTION_TT")
  };
  btn.Click += MirrorBtn_Click;
  return btn;
 }

 Button CreateMirroredCopyModeButtonContent()
 {
  // Two less than the action button size, so the two stacked rectangles fit inside the button.
  var d = SketchConstructionLine.ActionButtonSize - 2;
  var grid = new Grid(){ Width = d, Height = d };
  grid.Children.Add(new Rectangle() { Style = BtnRectangleStyle, Fill = LocalResources.GetBrush("MirrorBrush") });
  // The star rectangle lies over the mirror brush in the same grid cell, marking the copy variant.
  grid.Children.Add(new Rectangle() { Style = BtnRectangleStyle, Fill = LocalResources.GetBrush("CreationStarRightTopDrawingBrush") });
  var btn = new Button() { Style = ExtraButtonStyle,
   Content = grid,
   ToolTip = LocalResources.Instance.GetString("CS_DLG_MIRROR_COPY_ACTION_TT")
  };
  btn.Click += MirroredCopyBtn_Click;
  return btn;
 }

 void MirrorBtn_Click(object sender, RoutedEventArgs e)
 {
  ChangeSelectedAreaAction(sender);
  _isCopyMode = false;
  StartMirrorPreview();
 }

 void MirroredCopyBtn_Click(object sender, RoutedEventArgs e)
 {
  ChangeSelectedAreaAction(sender);
  _isCopyMode = true;
  StartMirrorPreview();
 }

 /// <summary>
 /// Same as MirrorBtn_Click but without changing the selected area action, for callers that start
 /// mirroring directly.
 /// </summary>
 void StartMirrorSelected()
 {
  _isCopyMode = false;
  StartMirrorPreview();
 }

 void StartCopyMirrorSelected()
 {
  _isCopyMode = true;
  StartMirrorPreview();
 }

 void StartMirrorPreview()
 {
  // Confirm current preview if present
  if (_placingLinePreview != null)
   _placingLinePreview.Confirm();
  _placingLinePreview = null;

  // Lock
  EditLock = new SelectionLock();

  // Start seeking snap points
  CreateSnapPoints();
  CrossSectionSketchArea.DrawPreview();

  _placingPreviewGeometry = new SketchPreviewGeometry(CrossSectionSketchArea, _csdp.GetOutlineEdges(), _auxiliaryLines);
  _placingPreviewGeometry.AddPrompt(LocalResources.Instance.GetString("CS_DLG_PROMPT_REFLECTION_AXIS_POINTS"));
  _placingPreviewGeometry.OnClose += new EventHandler<SketchPreviewGeometry.CloseEventArgs>(DefineMirrorLinePreview);
  // Input closes after two points, and those become the reflection axis.
  _placingPreviewGeometry.StartInput(2);
 }

 void DefineMirrorLinePreview(object sender, SketchPreviewGeometry.CloseEventArgs e)
 {
  _placingPreviewGeometry.OnClose -= new EventHandler<SketchPreviewGeometry.CloseEventArgs>(DefineMirrorLinePreview);
  _placingPreviewGeometry = null;

  // Any other point count, or a cancel, goes to the else branch, where nothing has been removed
  // yet.
  if (e.OK && e.DefintionPoints.Count == 2)
  {
   // Create axis of reflection
   Line2D axisOfReflection = new Line2D(e.DefintionPoints[0], e.DefintionPoints[1]);

   // Create copies when in copy mode
   if (_isCopyMode)
    _selectedPlacements = _selectedPlacements.Select(spec =>
    {
     var rspec = spec.Clone() as RebarPlacingSpecification;
     return rspec;
    }).ToList();
   // Remove selected placements when not in copy mode
   // This way they can be edited instead of being copied when the options dialog with "Edit properties" button is shown
   else
    RemovePlacements(_selectedPlacements);

   // The axis stays editable; each change raises OnChanged, which redraws the mirrored preview.
   _placingLinePreview = new SketchConstructionLine(
    CrossSectionSketchArea,
    axisOfReflection,
    _csdp.GetOutlineEdges(),
    _auxiliaryLines);
   _placingLinePreview.AddPrompt(LocalResources.Instance.GetString("CS_DLG_PROMPT_REFLECTION_LINE"));
   _placingLinePreview.AddExtraButton(CreateEditPropertiesButtonContent(), _continueWithEditProperties);
   _placingLinePreview.OnChanged += new EventHandler<SketchConstructionLine.ChangedEventArgs>(OnMirrorLinePreviewChanged);
   _placingLinePreview.OnClose += new EventHandler<SketchConstructionLine.CloseEventArgs>(OnCloseMirrorLine);
   CrossSectionSketchArea.DrawPreview();
   // This rebuilds the preview geometry for the selection before the first mirrored draw.
   CreatePreviewMirroredObjects(axisOfReflection);
  }
  else
  {
   _selectedPlacements.Clear();
   _placingLinePreview = null;
   CrossSectionSketchArea.DrawPreview();
   EditLock = null;
  }
 }

 void OnCloseMirrorLine(object sender, SketchConstructionLine.CloseEventArgs eargs)
 {
  // Both handlers are removed before the field is cleared, so the closed line no longer calls into
  // this dialog.
  _placingLinePreview.OnClose -= new EventHandler<SketchConstructionLine.CloseEventArgs>(OnCloseMirrorLine);
  _placingLinePreview.OnChanged -= new EventHandler<SketchConstructionLine.ChangedEventArgs>(OnMirrorLinePreviewChanged);
  _placingLinePreview = null;
  CrossSectionSketchArea.DrawPreview();

  if (eargs.OK)
  {
   // Options dialog with "Edit properties" button is shown
   if (eargs.ExtraButtonReturnCode == _continueWithEditProperties) 
   {
    // Placements are mirrored here but only added after property editing, so EditLock stays set.
    _selectedPlacements.ForEach(spec => spec.Mirror(eargs.PlacingLine));
    EditSelectedPlacements();
   }
   // No edit mode chosen
   else
   {
    EditLock = null;
    // Each placement is mirrored, and only those that pass ValidateProperties are added.
    CreateMirroredPlacements(_selectedPlacements, eargs.PlacingLine);
    UpdatePreview();
    _selectedPlacements.Clear();
   }
  }
  // Cancelled: Move selected placements or cancel
  else
  {
   EditLock = null;
   // In copy mode the originals never left the drawing, so the unused clones are just dropped.
   if (!_isCopyMode)
    AddNewPlacements(_selectedPlacements);
   _selectedPlacements.Clear();
   UpdatePreview();
  }
 }
 #endregion

}
}
