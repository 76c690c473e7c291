using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

using BrareRio.WPF;
using BrareRio.WPF.Math.Geo;
using BrareRio.WPF.Sketch;

namespace BrareRio.Analysis.UI
{
public partial class CrossSectionEditDlg : Window, IDisposable
{

 #region Selecting Members
 void OnCloseRotationStartPoint(object from, SketchConstructionLine.CloseEventArgs eargs)
 {
  (_placingLinePreview as SketchConstructionPoint).OnPointMove -= new EventHandler<SketchConstructionPoint.PointMoveEventArgs>(PreviewRotationBaseLine);
  _placingLinePreview.OnClose -= new EventHandler< SketchConstructionLine.CloseEventArgs>(OnCloseRotationStartPoint);
  if (eargs.OK)
  {
   SketchConstructionPoint scp = from as SketchConstructionPoint;
   if (scp != null)
   {
    _rotationStartPoint = scp.PlacingPoint;

    // Create copies of the selected placements when copy mode is selected
    if (_isCopyMode)
     _selectedPlacements = _selectedPlacements.Select(spec => spec.Clone() as RebarPlacingSpecification).ToList();
    // Remove selected placements when not in copy mode
    // This way they can be edited instead of being copied when the options dialo with "Edit properties" button is shown
    else
     RemovePlacements(_selectedPlacements);

    DlgLogic.TraceReplicationCount = 0;
    var nextpoint = new SketchConstructionPoint(CrossSectionSketchArea, _rotationStartPoint, _csdp.GetOutlineEdges(), _auxiliaryLines);
    nextpoint.AddPrompt(LocalResources.Instance.GetString("CS_DLG_PROMPT_ROTATION_END"));
    nextpoint.AddExtraButton(CreateEditPropertiesButtonContent(), _continueWithEditProperties);
    if (_isCopyMode)
    {
     nextpoint.AddConstructionMode(CreateMultiCopyCountPanel());
     DlgLogic.PropertyChanged += new PropertyChangedEventHandler(TraceReplicationCount_PropertyChanged);
    }
    nextpoint.OnPointMove += new EventHandler<SketchConstructionPoint.PointMoveEventArgs>(PreviewRotatedObjects);
    nextpoint.OnPointMove += new EventHandler<SketchConstructionPoint.PointMoveEventArgs>(PreviewRotationEndLine);
    nextpoint.OnClose += new EventHandler<SketchConstructionLine.CloseEventArgs>(OnCloseRotation);
    var pos = _placingLinePreview.ActionPanelCurrentUIPos;
    nextpoint.PinActionPanel(pos.X, pos.Y);
    _placingLinePreview = nextpoint;
    CreatePreviewRotateObjects();
    StartPreviewRotationEndLine();
    return;
   }
  }
  _placingLinePreview = null;
  _selectedPlacements.Clear();
  CrossSectionSketchArea.DrawPreview();
  EditLock = null;
 }

 private void TraceReplicationCount_PropertyChanged(object sender, PropertyChangedEventArgs e)
 {
  if (e.PropertyName == "TraceReplicationCount")
   CrossSectionSketchArea.DrawPreview();
 }

 void OnCloseRotation(object to, SketchConstructionLine.CloseEventArgs eargs)
 {
  DlgLogic.PropertyChanged -= new PropertyChangedEventHandler(TraceReplicationCount_PropertyChanged);
  (_placingLinePreview as SketchConstructionPoint).OnPointMove -= new EventHandler<SketchConstructionPoint.PointMoveEventArgs>(PreviewRotationEndLine);
  (_placingLinePreview as SketchConstructionPoint).OnPointMove -= new EventHandler<SketchConstructionPoint.PointMoveEventArgs>(PreviewRotatedObjects);
  _placingLinePreview.OnClose -= new EventHandler<SketchConstructionLine.CloseEventArgs>(OnCloseRotation);
  _placingLinePreview = null;
  CrossSectionSketchArea.DrawPreview();

  if (eargs.OK)
  {
   SketchConstructionPoint scp = to as SketchConstructionPoint;
   if (scp != null)
   {
     Vector2D sv = new Vector2D(_rotationFixPoint, _rotationStartPoint),
                 ev = new Vector2D(_rotationFixPoint, scp.PlacingPoint);
     Angle deltaAngle = (ev.Angle - sv.Angle).Normalized_2Pi();

     // Edit properties of created copies
     if (eargs.ExtraButtonReturnCode == _continueWithEditProperties)
     {
      var rotatedplacements = CreateRotatedTracePlacements(_selectedPlacements, _rotationFixPoint, deltaAngle);
      _selectedPlacements.ForEach(spec => spec.Rotate(_rotationFixPoint, deltaAngle));
      _selectedPlacements.AddRange(rotatedplacements);
      EditSelectedPlacements();
     }
     // Do not edit properties of created copies
     else
     {
      EditLock = null;
      CreateRotatedPlacements(_selectedPlacements, _rotationFixPoint, deltaAngle);
      _selectedPlacements.Clear();
      UpdatePreview();
     }
     return;
   }
  }
  // Move selected placements or cancel
  EditLock = null;
  if (!_isCopyMode)
   AddNewPlacements(_selectedPlacements);
  _selectedPlacements.Clear();
  UpdatePreview();
 }
 #endregion

 #region Rotation (Fix point fixed on origin of weight center of the cross section)
 void StartPreviewRotationBaseLine()
 {
  _rotationAuxShapes = _rotationAuxShapes ?? new Stack<Shape>();
  _rotationAuxShapes.Clear();
  _rotationBaseLine = null;
  SketchConstructionPoint sp = _placingLinePreview as SketchConstructionPoint;
  if (sp != null)
   PreviewRotationBaseLine(sp, new SketchConstructionPoint.PointMoveEventArgs()
   {
    StartLocation = sp.PlacingPoint,
    NewLocation = sp.PlacingPoint,
    OldLocation = sp.PlacingPoint
   });
 }

 void PreviewRotationBaseLine(object senderOfMove, SketchConstructionPoint.PointMoveEventArgs eargs)
 {
  var x = CrossSectionSketchArea.ScaledX(_rotationFixPoint.X);
  var y = CrossSectionSketchArea.ScaledY(_rotationFixPoint.Y);
  var dp = 6d;
  if (_rotationAuxShapes.Count == 0)
  {
   _rotationAuxShapes.Push(new Ellipse() { Width = 2 * dp, Height = 2 * dp, Style = AuxiliaryLineStyle });
   for (int i = 0; i < 8; i++)
    _rotationAuxShapes.Push(new Line() { Style = AuxiliaryLineStyle });
  }
  Angle a = new Angle();
  foreach (var shape in _rotationAuxShapes)
  {
   var e = shape as Ellipse;
   if (e != null)
    e.RenderTransform = new TranslateTransform(x - dp, y - dp);
   else
   {
    var l = shape as Line;
    if (l != null)
    {
     l.X1 = x + dp * a.Cos;
     l.Y1 = y + dp * a.Sin;
     l.X2 = x + 2 * dp * a.Cos;
     l.Y2 = y + 2 * dp * a.Sin;
     a += Angle.Angle_PI_4;
    }
   }
  }
  foreach (var shape in _rotationAuxShapes)
   CrossSectionSketchArea.DrawPreviewShape(shape);
  if (_rotationBaseLine == null)
   _rotationBaseLine = new Line() { Style = AuxiliaryLineStyle };
  var l2 = _rotationBaseLine as Line;
  if (l2 != null)
  {
   l2.X1 = x;
   l2.Y1 = y;
   l2.X2 = CrossSectionSketchArea.ScaledX(eargs.NewLocation.X);
   l2.Y2 = CrossSectionSketchArea.ScaledY(eargs.NewLocation.Y);
  }
  CrossSectionSketchArea.DrawPreviewShape(_rotationBaseLine);
 }

 void StartPreviewRotationEndLine()
 {
  _rotationEndLine = null;
  var sp = _placingLinePreview as SketchConstructionPoint;
  if (sp != null)
   PreviewRotationEndLine(sp, new SketchConstructionPoint.PointMoveEventArgs()
   {
    StartLocation = sp.PlacingPoint,
    NewLocation = sp.PlacingPoint,
    OldLocation = sp.PlacingPoint
   });
 }

 void PreviewRotationEndLine(object senderOfMove, SketchConstructionPoint.PointMoveEventArgs eargs)
 {
  // Start preview with finsihed base line
  PreviewRotationBaseLine(senderOfMove, new SketchConstructionPoint.PointMoveEventArgs() { NewLocation = _rotationStartPoint });
  var x = CrossSectionSketchArea.ScaledX(_rotationFixPoint.X);
  var y = CrossSectionSketchArea.ScaledY(_rotationFixPoint.Y);
  if (_rotationEndLine == null)
   _rotationEndLine = new Line() {Style = AuxiliaryLineStyle};
  var l2 = _rotationEndLine as System.Windows.Shapes.Line;
  if (l2 != null)
  {
   l2.X1 = x;
   l2.Y1 = y;
   l2.X2 = CrossSectionSketchArea.ScaledX(eargs.NewLocation.X);
   l2.Y2 = CrossSectionSketchArea.ScaledY(eargs.NewLocation.Y);
  }
  CrossSectionSketchArea.DrawPreviewShape(_rotationEndLine);
 }

 void CreatePreviewRotateObjects()
 {
  foreach (var preview in CreatePreviewGeometryOfSelection())
   CrossSectionSketchArea.DrawPreviewShape(preview);
 }

 void PreviewRotatedObjects(object senderOfMove, SketchConstructionPoint.PointMoveEventArgs eargs)
 {
  var sv = new Vector2D(_rotationFixPoint, _rotationStartPoint);
  var ev = new Vector2D(_rotationFixPoint, eargs.NewLocation);
  Angle a = (ev.Angle - sv.Angle).Normalized_2Pi();

  // Origin element
  var rt = new RotateTransform(-a.Deg, 
   CrossSectionSketchArea.ScaledX(_rotationFixPoint.X), 
   CrossSectionSketchArea.ScaledY(_rotationFixPoint.Y));
  foreach (var shape in SelectedPreviewGeometry)
  {
   shape.RenderTransform = rt;
   CrossSectionSketchArea.DrawPreviewShape(shape);
  }

  // Span and preview multiplications
  if (DlgLogic.TraceReplicationCount > 0)
  { 
   Angle stepAngle = a / (DlgLogic.TraceReplicationCount + 1);
   Angle delta = stepAngle;

   foreach (var previewCopy in MultipliedPreviewObjects)
   {
    var rotablePreview = new RotateTransform(-delta.Deg, 
     CrossSectionSketchArea.ScaledX(_rotationFixPoint.X), 
     CrossSectionSketchArea.ScaledY(_rotationFixPoint.Y));
    foreach (var shape in previewCopy)
    {
     shape.RenderTransform = rotablePreview;
     CrossSectionSketchArea.DrawPreviewShape(shape);
    }
    delta += stepAngle;
   }
  }
 }

 IEnumerable<List<Path>> MultipliedPreviewObjects
 {
  get
  {
   // Update only if count or preview scale changed
   if (DlgLogic.TraceReplicationCount == 0)
    _multipliedPreviewObjects.Clear();
   else if (DlgLogic.TraceReplicationCount > 0)
   {
    if (_multipliedPreviewObjects.Count != DlgLogic.TraceReplicationCount || PreviewScaleChanged())
    {
     _multipliedPreviewObjects.Clear();
     for (int i = 0; i < DlgLogic.TraceReplicationCount; i++)
      _multipliedPreviewObjects.Push(SelectedPreviewGeometry.Select<Path, Path>(p => new Path() { Fill = Brushes.LawnGreen, Stroke = p.Stroke, Data = p.Data.Clone() }).ToList());
    }
   }
   return _multipliedPreviewObjects;
  }
 }

 void CreateRotatedPlacements(IEnumerable<RebarPlacingSpecification> placements, Point2D fixpoint, Angle angle)
 {
  foreach (var copy in CreateRotatedTracePlacements(placements, fixpoint, angle))
   if (copy.ValidateProperties(ReinforcementPolicies))
    AddNewPlacement(copy);

  foreach (var placement in placements)
  {
   placement.Rotate(fixpoint, angle);
   if (placement.ValidateProperties(ReinforcementPolicies))
    AddNewPlacement(placement);
  }
 }

 IEnumerable<RebarPlacingSpecification> CreateRotatedTracePlacements(IEnumerable<RebarPlacingSpecification> placements, Point2D fixpoint, Angle angle)
 {
  var trace_copies = new List<RebarPlacingSpecification>();
  if (DlgLogic.TraceReplicationCount > 0)
  {
   Angle a = angle / (DlgLogic.TraceReplicationCount + 1);
   Angle delta = a;
   for (int i = 0; i < DlgLogic.TraceReplicationCount; i++)
   {
    foreach (var placement in placements)
    {
     var p = placement.Clone() as RebarPlacingSpecification;
     if (p != null)
     {
      p.Rotate(fixpoint, delta);
      trace_copies.Add(p);
     }
    }
    delta += a;
   }
  }
  return trace_copies;
 }
 #endregion

 #region Mirroring

 private void CreatePreviewMirroredObjects(Line2D axisOfRelfection)
 {
  _selectedPreviewGeometry = null;
  PreviewMirroredObjects(axisOfRelfection);
 }

 void OnMirrorLinePreviewChanged(object sender, SketchConstructionLine.ChangedEventArgs eargs)
 {
  PreviewMirroredObjects(eargs.PlacingLine);
 }

 void PreviewMirroredObjects(Line2D axisOfReflection)
 {
  var start = new Vector((CrossSectionSketchArea.ScaledX(axisOfReflection.Start.X)),
                         (CrossSectionSketchArea.ScaledY(axisOfReflection.Start.Y)));
  var direction = new Vector((CrossSectionSketchArea.ScaledDX(axisOfReflection.Direction.X)),
                             (CrossSectionSketchArea.ScaledDY(axisOfReflection.Direction.Y)));

  RotateTransform rtr = new RotateTransform();
  foreach (var shape in SelectedPreviewGeometry)
  {
   EllipseGeometry peg = shape.Data as EllipseGeometry;
   if (peg != null)
   {
    Vector e = new Vector(peg.Center.X - (start.X), peg.Center.Y - (start.Y));
    double angle = 2 * Vector.AngleBetween(e, direction);
    RotateTransform peg_otr = shape.RenderTransform as RotateTransform ?? new RotateTransform();
    rtr.Angle = angle;
    rtr.CenterX = start.X;
    rtr.CenterY = start.Y;
    shape.RenderTransform = rtr;
    rtr = peg_otr;
   }
   CrossSectionSketchArea.DrawPreviewShape(shape);
  }
 }

 void CreateMirroredPlacements(IEnumerable<RebarPlacingSpecification> placements, Line2D axisOfReflection)
 {
  foreach (var placement in placements)
  {
   placement.Mirror(axisOfReflection);
   if (placement.ValidateProperties(ReinforcementPolicies))
    AddNewPlacement(placement);
  }
 }

 void HighlightPlacements(IEnumerable<RebarPlacingSpecification> placements)
 {
  foreach (var placement in placements)
  {
   SceneObjects s;
   if (_placements.TryGetValue(placement, out s))
    (s.Rebar as SketchArea.SceneGeometry).Fill(System.Windows.Media.Brushes.Blue).Stroke(System.Windows.Media.Brushes.Blue);
  }

  CrossSectionSketchArea.DrawScene(CrossSectionSketchArea.BackScene);
 }
 #endregion


 void OnRedrawSelectionBoxPreview(object senderOfMove, SketchConstructionPoint.PointMoveEventArgs eargs)
 {
  RedrawSelectionBoxPreview();
 }
}
}
