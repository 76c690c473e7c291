/*
 * Runs an analytical model check: a dialog collects the options, an analysis export is generated
 * into temporary files beside the main system path, and, when the geometric check is chosen, the
 * resulting building graph is examined for columns and walls that lack support or a proper
 * connection. Every finding goes to the shared FailureHandler, which is cleared first and then
 * either hands its messages to the document or is replaced by a "no errors" notice. The graph
 * supplies the relations; ray casts in a temporary 3D view cover elements the graph does not link.
 * Temporary files are deleted on every exit path.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Revit.Supplements;
using BrareRio.Threading;
using BrareRio.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using AEST = Autodesk.Revit.DB.ExternalService;
using Ext = BrareRio.ExtensionMethods.Extensions;
using MsgBox = BrareRio.Analysis.MessageBox;
using Reg = BrareRio.Registry;
using SGM = BrareRio.Analysis.SystemGenerateData.MeshDetermineEnum;
using SGT = BrareRio.Analysis.SystemGenerateData.MeshElementTypeEnum;

namespace BrareRio.Analysis
{
  [TransactionAttribute(TransactionMode.Manual)]
  public partial class BuildingManagerCheckModel : NoLicCommand
  {
    /// <summary>
    /// Bit set describing why a graph node may be defective: bit 0 unsupported, bits 1 to 3
    /// mitigating reasons, bit 8 unconnected at the top; each setter returns the same instance so
    /// calls can be chained.
    /// </summary>
    public class NodeDefectCode
    {
      /// <summary>
      /// Starts at zero, so a fresh instance counts as a real defect until a mitigating bit is set.
      /// </summary>
      private uint _defect = 0U;

      public NodeDefectCode Unsupported()
      {
        _defect |= (1 << 0);
        return this;
      }

      public NodeDefectCode ButHasBoundaryCondition()
      {
        _defect |= (1 << 1);
        return this;
      }

      public NodeDefectCode ButIsFounded()
      {
        _defect |= (1 << 2);
        return this;
      }

      public NodeDefectCode ButIsLowermost()
      {
        _defect |= (1 << 3);
        return this;
      }

      public Boolean IsLowermost { get { return 0U != (_defect & (1 << 3)); } }

      public NodeDefectCode UnconnectedAtTop()
      {
        _defect |= (1 << 8);
        return this;
      }

      public Boolean IsUnconnectedAtTop()
      {
        return 0U != (_defect & (1 << 8));
      }

      public Boolean IsReallyDefect
      {
        get
        {
          // True when no bits other than 0 and 8 are set. Unsupported plus ButHasBoundaryCondition
          // gives 0b11; clearing bits 0 and 8 leaves 0b10, which is not zero, so it is not a real
          // defect. An empty code, 0, also yields true.
          return (_defect & ~(_defect & ((1 << 0) | (1 << 8)))) == 0U;
        }
      }
    }

    private enum HitDirection
    {
      Down,
      Up
    }

    protected override Result subExecute(ExternalCommandData cmdData, ref String message, ElementSet element_set)
    {
      Document doc = cmdData.Application.ActiveUIDocument.Document;
      Result result = Result.Succeeded;

      // Temporary export files are named "<model file>_tmp_check" in the model's directory; the
      // finally block deletes files matching that name.
      String path_fullname = Application.Instance.MainSystemPathName(doc);
      if (CheckAndNotify.IsInvalidPathName(path_fullname))
        return Result.Failed;
      String path_filename = Path.GetFileNameWithoutExtension(path_fullname);
      String dirpath = Path.GetDirectoryName(path_fullname);
      path_filename += "_tmp_check";
      String path_tmp = Path.Combine(dirpath, path_filename);

      try
      {
        var data = new BuildingManagerCheckModelCtrlData();
        var dialog = new BuildingManagerCheckModelDlg(data);
        RevitProcess.instance().setMainWindowAsOwner(dialog);
        WindowPlacingManager.Instance.Manage(dialog);
        var dialog_result = dialog.ShowDialog();
        // Any dialog result other than true, or an unchecked properties consistency option, ends
        // the command before anything is generated.
        if (dialog_result != true || ! data.ConsistencyOfPropertiesCheck)
          return Result.Cancelled;

        FailureHandler.ClearMessages();
        RevitProcess.instance().setBusyCursor();

        var build = new SystemGenerateData(new SystemGenerateData.ViewDependentData()
        {
          TaskGenerateSystem = false,
          TaskApplyLoads = false,
          TaskCalculate = false,
          IsEnableDeadLoadCase = false,
          IsExportGridLines = false,
          IsExportStoreyLevels = false,
          IsExportLoadCombinations = false,
          IsProcessImmediately = true
        });
        build.ProjectName = path_filename;
        build.MainSystemDirectory = dirpath;
        build.CloseSPSDialog = true;
        // Without the geometric check the export only initializes, since the building graph below
        // is not needed.
        build.DoInitializationOnly = ! data.GeometricalConsistencyCheck;
        build.IsExperimentalEnabled = Reg.isExperimentalModeEnabled("Software\\BrareRio\\FEAX");

        var config = build;
        if (data.DoStabilityCheck)
        {
          config.ViewData.TaskSystemStabilityCheck = true;
          config.ViewData.TaskGenerateSystem = true;
          config.ViewData.MeshDetermine = SGM.MeshDetermineManually;
          config.ViewData.MeshElementType = SGT.TriangularElement;
          // Mesh settings are used only for the stability check; the 10 m density is converted to
          // feet, Revit's internal length unit.
          config.ViewData.MeshDensity = Ext.MeterToFeet(10.0);
          config.ViewData.MeshRefinementEdges = 0.0;
          config.ViewData.MeshRefinementPoints = 0.0;
        }

        // The returns here and below still run the finally block, so partial temporary files are
        // removed as well.
        if (!SystemGenerateWorker.GenerateAnalyticalCheckModel(doc, config))
          return Result.Cancelled;

        if (data.GeometricalConsistencyCheck)
        {
          // Reads the building graph from the ".cdb" file written by the export above; a missing
          // manager or graph ends with a warning.
          var bm = BuildingManager.GetUncachedInitialized(doc, path_tmp + ".cdb");
          var graph = bm?.BuildingGraph;
          if (graph == null)
          {
            MsgBox.warning("FEAX_STR_ALERT_MAIN_SYSTEM_EXPORT");
            return Result.Failed;
          }

          if (graph.CountNodes > 0)
          {
            var defect_nodes = new List<Tuple<BuildingGraph.Node, NodeDefectCode>>();
            using (var view_mgr = new TemporaryView3D(doc))
            {
              var view3D = view_mgr?.View;
              if (view3D == null)
              {
                MsgBox.notification("STR_ERROR", "FEAX_ALERT_VIEW3D_CREATION_FAILED");
                return Result.Failed;
              }
              // Top columns are those with no column above them, neither in the graph nor found by
              // an upward ray within ColumnsInSequenceMaxDistance.
              var top_columns = GetTopColumns(doc, view3D, graph, data.ColumnsInSequenceMaxDistance);
              foreach (var e in top_columns)
              { /// Columns stumbling: A bottommost element is not supported,
                /// but also does not have a boundary condition.

                var n = graph.FindNode(e);
                if (n != null)
                {
                  // A top column with no acting element on it is reported as improperly connected.
                  var no_supports = ! n.HasRelationsOfType(BuildingGraph.Relation.TypeEnum.ToActingElement);
                  if (no_supports)
                    FailureHandler.AddMessage(FailureHandler.FailureCode.ConsistencyColumnImproperlyConnected, n.Member);
                }
              }
              foreach (var e in top_columns)
              { /// Columns stumbling: Neighbouring top columns are linear, but not supported in linear fashion.

                CheckSubjacentColumns(e, doc, view3D, graph, data.ColumnsInSequenceMaxDistance);
              }

              /// Columns are not supported:
              var elements = new FilteredElementCollector(RevitDocument, view3D.Id).WhereElementIsNotElementType().ToElements();
              // Analytical models are mapped to their physical element ids, which the graph nodes
              // are looked up by.
              var elementids = elements.Select(e => (e as AnalyticalModel)?.GetElementId() ?? e.Id).ToList();
              var nodes = graph.FindNodes(elementids);

              var webnode = new ElementStructuralTypeFilter(StructuralType.Footing);
              var refer_intr = new ReferenceIntersector(webnode, FindReferenceTarget.Element, view3D);

              // All boundary conditions are collected once and then filtered per node in
              // HasBoundaryCondition.
              var boundary_conditions = new FilteredElementCollector(doc).OfClass(typeof(BoundaryConditions))
                                          .WhereElementIsNotElementType().ToElements().Cast<BoundaryConditions>().ToList();

              foreach (var n in nodes)
              {
                NodeDefectCode defect = null;
                var en = RevitDocument.GetElement(n.Member);
                var am = (en as AnalyticalModel ?? en.GetAnalyticalModel());
                if (am == null)
                {
                  // A node without an analytical model is always recorded, with both the
                  // unsupported and the unconnected-at-top bits set.
                  defect = new NodeDefectCode().Unsupported().UnconnectedAtTop();
                  defect_nodes.Add(new Tuple<BuildingGraph.Node, NodeDefectCode>(n, defect));
                  Debug.rvt_assert(true);
                }
                else if (n.MemberType == BuildingGraph.Node.MemberTypeEnum.Column)
                {
                  var no_supports = ! n.HasRelationsOfType(BuildingGraph.Relation.TypeEnum.ToSupportingElement);
                  if (no_supports)
                  {
                    defect = new NodeDefectCode().Unsupported();
                    // A boundary condition on an unsupported column sets bit 1, so IsReallyDefect
                    // turns false and the column is not recorded.
                    no_supports = HasBoundaryCondition(RevitDocument, am.Id, boundary_conditions);
                    if (no_supports)
                      defect.ButHasBoundaryCondition();
                  }
                  if (defect != null && defect.IsReallyDefect)
                    defect_nodes.Add(new Tuple<BuildingGraph.Node, NodeDefectCode>(n, defect));
                }
                else if (n.MemberType == BuildingGraph.Node.MemberTypeEnum.Wall)
                {
                  // Support weight for a wall: each linear connector counts 2 and each point
                  // connector counts 1, over all relations carrying the supporting flag.
                  var num_supports = 0;
                  foreach (var rel in n.Relations)
                    if (rel.Type.HasFlag(BuildingGraph.Relation.TypeEnum.ToSupportingElement))
                      foreach (var supp in rel.Connectors)
                        if (supp as BuildingGraph.ConnectorLinear != null)
                          num_supports += 2;
                        else if (supp as BuildingGraph.ConnectorPoint != null)
                          num_supports++;
                  // One linear connector (2) or two point connectors (1 + 1) are enough; a single
                  // point connector (1) is not.
                  var has_supports = num_supports > 1;
                  if (!has_supports)
                  { /// Let's hope, it's the lowermost wall in the structure.
                    /// Otherwise, there is something wrong.
                    defect = new NodeDefectCode().Unsupported();
                    has_supports = HasBoundaryCondition(RevitDocument, am.Id, boundary_conditions);
                    if (has_supports)
                      defect.ButHasBoundaryCondition();
                  }
                  if (has_supports)
                  {

                    // A supported wall with no upward relation is tested by upward rays. If an
                    // element touches its top, the graph misses that link and the wall is flagged
                    // unconnected at top. If nothing is above, it is a genuine top wall and
                    // passes.
                    has_supports = n.FindRelations(rel => rel.Direction == BuildingGraph.Relation.DirectionEnum.Up).Count > 0;
                    if ( ! has_supports)
                    { /// Walls at top: Actually, if they're founded, probably they're out of reach of the (flat) graph.
                      /// Otherwise, they really are out of reach of a solution.
                      has_supports = ! WallHitsElement(am, view3D, HitDirection.Up);
                      // This replaces any earlier code, so a boundary-condition bit on the wall is
                      // dropped here.
                      if (!has_supports)
                        defect = new NodeDefectCode().UnconnectedAtTop();
                    }
                  }
                  // Walls are recorded only by has_supports; IsReallyDefect is not consulted for
                  // them.
                  if (!has_supports)
                    defect_nodes.Add(new Tuple<BuildingGraph.Node, NodeDefectCode>(n, defect));
                }
              }
            }
            if (defect_nodes.Count > 0)
            {
              foreach (var n in defect_nodes)
              {
                if (n.Item1.MemberType == BuildingGraph.Node.MemberTypeEnum.Column)
                  FailureHandler.AddMessage(FailureHandler.FailureCode.ConsistencyColumnNotSupported, n.Item1.Member);
                else if (n.Item1.MemberType == BuildingGraph.Node.MemberTypeEnum.Wall)
                {
                  // Wall defects are split by bit 8: a top connection problem versus missing
                  // support below.
                  if (n.Item2.IsUnconnectedAtTop())
                    FailureHandler.AddMessage(FailureHandler.FailureCode.ConsistencyWallImproperlyConnected, n.Item1.Member);
                  else
                    FailureHandler.AddMessage(FailureHandler.FailureCode.ConsistencyWallNotSupported, n.Item1.Member);
                }
              }
            }
          }
        }

        // The count includes messages added by the top-column and subjacent-column checks, not
        // only the defect list.
        if (FailureHandler.CountMessages() > 0)
        {
          UIDocument uidoc = cmdData.Application.ActiveUIDocument;
          FailureHandler.TreatFailures(uidoc);
        }
        else
        {
          String str = LocalResources.Instance.GetString("MOD_CHECK_MSG_NO_ERRORS_DETECTED");
          // Twenty spaces are appended to the localized text before it is shown.
          MsgBox.notification("STR_COMMAND_ANALYTICAL_CHECK", str + new String(' ', 20));
        }
      }
      catch (Exception ex)
      {
        // Any exception turns the result into Failed; the finally block still deletes the
        // temporary files.
        Debug.rvt_assert(false, ex.Message);
        result = Result.Failed;
      }
      finally
      {
        // Two patterns cover "<name>.<ext>" and "<name>_<suffix>.<ext>" files created by the
        // export.
        string[] g;
        g = Directory.GetFiles(dirpath, path_filename + ".*");
        g.ForEach(s => System.IO.File.Delete(s));
        g = Directory.GetFiles(dirpath, path_filename + "_*.*");
        g.ForEach(s => System.IO.File.Delete(s));
      }
      return result;
    }

    /// <summary>
    /// Returns null for an empty or null graph; callers reach here only after checking the node
    /// count.
    /// </summary>
    private static List<ElementId> GetTopColumns(Document doc, View3D view3D, BuildingGraph building_graph, Double maxdist)
    {
      if ((building_graph?.CountNodes ?? 0) < 1)
        return null;

      // First pass from the graph: column nodes with no upward relation to another column.
      var columns = building_graph.FindNodes(n => (n.MemberType == BuildingGraph.Node.MemberTypeEnum.Column)
                                               && (n.FindRelations(r => (r.Direction == BuildingGraph.Relation.DirectionEnum.Up)
                                                                     && (r.Target.MemberType == BuildingGraph.Node.MemberTypeEnum.Column)).Count == 0));

      List<ElementId> result = new List<ElementId>();
      var elcatf = new ElementCategoryFilter(BuiltInCategory.OST_StructuralColumns);
      foreach (var node in columns)
      {
        /// Is there a column standing upon this column?
        /// Not in the active graph, but beyond the model limits?
        var revit_elem = doc.GetElement(node.Member);
        // Nodes without an analytical model are dropped and never reach the result.
        var anlmodel = revit_elem as AnalyticalModelColumn ?? revit_elem.GetAnalyticalModel();
        if (anlmodel != null)
        {
          var curve = anlmodel.GetCurve();
          var endpoint_0 = curve?.GetEndPoint(0);
          var endpoint_1 = curve?.GetEndPoint(1);
          if ((endpoint_0 != null) && (endpoint_1 != null))
          {
            // Both the analytical id and its physical element id are excluded so the ray does not
            // hit the column itself.
            var exclfilter = new ExclusionFilter(new ElementId[] { anlmodel.GetElementId(), anlmodel.Id } );
            var filter = new LogicalAndFilter(exclfilter, elcatf);
            var refint = new ReferenceIntersector(filter, FindReferenceTarget.Element, view3D);
            // The ray starts at the higher curve end and goes straight up. With maxdist 0.5 and a
            // column hit 0.3 above, this column is not a top column.
            var uppointoffset = (endpoint_0.Z > endpoint_1.Z) ? endpoint_0 : endpoint_1;
            var context = refint.FindNearest(uppointoffset, XYZ.BasisZ);
            // A column whose curve has no end points is still added as a top column.
            if (context != null && context.Proximity < maxdist)
              continue;
          }

          result.Add(node.Member);
        }
      }
      return result;
    }

    /// <summary>
    /// Walks the column sequence returned by GetSubjacentColumns in pairs (previous, next) and
    /// reports pairs whose graph relations share no element. All exceptions are swallowed, so a
    /// failure only stops this check for the one start column.
    /// </summary>
    private static void CheckSubjacentColumns(ElementId start_column, Document doc, View3D view3D, BuildingGraph building_graph, Double maxdist)
    {
      try
      {
        var columns = GetSubjacentColumns(view3D, doc, start_column, maxdist);
        // A sequence of fewer than two columns has no pair to compare.
        if (columns.Count < 2)
          return;
        if ((building_graph?.CountNodes ?? 0) < 1)
          return;

        var pre = building_graph.FindNode(columns[0]);
        if (pre != null)
          foreach (var element_id in columns.Skip(1))
          {
            var post = building_graph.FindNode(element_id);
            // The walk stops at the first column missing from the graph; later pairs are not
            // checked.
            if (post == null)
              break;
            // Relation types are compared by equality here, unlike the HasFlag test used for
            // walls.
            var pre_rels = pre.FindRelations(r => r.Type == BuildingGraph.Relation.TypeEnum.ToSupportingElement);
            List<BuildingGraph.Relation> post_rels = null;
            // The flag ends true only when both relation lists are non-empty and some supporting
            // target of pre is the acting source of post; a false value produces the discontinuity
            // message.
            var unconnected = pre_rels.Count > 0;
            if (unconnected)
            {
              post_rels = post.FindRelations(r => r.Type == BuildingGraph.Relation.TypeEnum.ToActingElement);
              unconnected = post_rels.Count > 0;
            }
            if (unconnected)
            {
              unconnected = false;
              foreach (var upr in pre_rels)
              {
                foreach (var downr in post_rels)
                {
                  if (upr.Target.Member == downr.Source.Member)
                  { /// Supporting *and* supported at the same time. Contradict.
                    unconnected = true;
                    break;
                  }
                }
              }
            }
            if (!unconnected)
            {
              var elements = new List<ElementId>(2);
              elements.Add(post.Member);
              elements.Add(pre.Member);
              FailureHandler.AddMessage(FailureHandler.FailureCode.ConsistencyColumnSequenceDiscontinuous, elements);
            }

            // Each column becomes the previous one of the next pair, so every neighbour pair is
            // checked once.
            pre = post;
          } // foreach (var element_id in columns.Skip(1))
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Decides whether a boundary condition supports the given analytical element. Conditions
    /// hosted directly on that id count when their type parameter is an integer other than 1.
    /// Otherwise conditions on footings or wall foundations are matched to the element's physical
    /// counterpart.
    /// </summary>
    private static Boolean HasBoundaryCondition(Document doc, ElementId elementId, List<BoundaryConditions> candidates)
    {
      Boolean has_support = false;
      // The caller passes the analytical model's id, so this matches conditions hosted on the
      // analytical element.
      var bcs = candidates.Where(bc => (bc.HostElementId == elementId)).ToList();
      if (bcs.Count > 0)
      {
        foreach (var bc in bcs)
        {
          var param = bc.get_Parameter(BuiltInParameter.STRUCTURAL_BOUNDARY_CONDITION_TYPE);
          if (param != null && param.HasValue)
          {
            var type_of_data_storage = param.StorageType;
            if (type_of_data_storage == StorageType.Integer)
            {
              if (param.AsInteger() != 1)
              {
                has_support = true;
              }
            }
          }
          if (has_support)
            break;
        }
      }
      else
      {
        /// When there is a boundary condition at a column top,
        /// we should also assume that the column has support.
        var elem = doc.GetElement(elementId);
        // An analytical element is swapped for its physical element, which foundations and WallId
        // refer to.
        var found = (elem is AnalyticalModel)
                  ? doc.GetElement((elem as AnalyticalModel).GetElementId())
                  : elem;
        var onhostedbc = candidates.Where(bc => (bc.HostElementId != ElementId.InvalidElementId));
        foreach (var bc in onhostedbc)
        {
          var host = doc.GetElement(bc.HostElement.GetElementId()) as FamilyInstance;
          if (host != null)
          {
            // Only footing instances are matched against column end points; other family instances
            // are skipped.
            if (host.StructuralType != StructuralType.Footing) // foundation
              continue;
            var fan = found.GetAnalyticalModel() as AnalyticalModelColumn;
            if (fan == null || bc.GetBoundaryConditionsType() != BoundaryConditionsType.Point)
              continue;
            var curve = fan.GetCurve();
            // Either end point within 0.1 feet of the condition's point counts: an end at (0,0,0)
            // and a point at (0,0,0.05) match.
            has_support = curve.GetEndPoint(0).IsAlmostEqualTo(bc.Point, 0.1);
            if (has_support)
              break;
            has_support = curve.GetEndPoint(1).IsAlmostEqualTo(bc.Point, 0.1);
          }
          else
          {
            // Hosts that are not family instances are tried as wall foundations and match when
            // their WallId is this element.
            var wallfound = doc.GetElement(bc.HostElement.GetElementId()) as WallFoundation;
            if (wallfound == null)
              continue;
            has_support = (wallfound.WallId == found.Id);
          }
          if (has_support)
            break;
        }
      }

      return has_support;
    }

    /// <summary>
    /// Casts a ray straight down from the lower end of the column's analytical curve; true only
    /// when the nearest hit of the given intersector is closer than 1e-5, so the column must rest
    /// directly on it.
    /// </summary>
    private bool ColumnHitsFoundation(Element startElement, ReferenceIntersector ri)
    {
      var anl = startElement as AnalyticalModelColumn
             ?? startElement.GetAnalyticalModel();
      var startPoint = anl?.GetCurve()?.GetEndPoint(0);
      var endPoint = anl?.GetCurve()?.GetEndPoint(1);
      if (startPoint == null || endPoint == null)
        return false;
      var currPoint = (startPoint.Z < endPoint.Z)
                      ? startPoint : endPoint;

      var search_direction = XYZ.BasisZ.Negate();
      var search_context = ri.FindNearest(currPoint, search_direction);

      var proximity = search_context?.Proximity ?? System.Double.MaxValue;
      return proximity < 1.0E-5;
    }

    /// <summary>
    /// Tests whether the wall's analytical element rests on an isolated foundation by up to three
    /// downward rays.
    /// </summary>
    private Boolean WallHitsFoundation(AnalyticalModel analytical, View3D view3D)
    {
      var geometry = analytical.get_Geometry(new Options { ComputeReferences = true, DetailLevel = ViewDetailLevel.Fine });
      // Uses the first solid with at least one face; First throws when there is none, while
      // WallHitsElement uses FirstOrDefault.
      var solid = ((geometry?.First(g => ((g as Solid)?.Faces.Size ?? 0) > 0)) as Solid);
      var face  = solid?.Faces.get_Item(0);
      if (null == face)
        return false;
      var boundingBoxUV = face.GetBoundingBox();
      // Middle of the face's UV box; the two further ray starts use the box corners moved to this
      // point's height.
      var parameter_in_middle = 0.5 * (boundingBoxUV.Min + boundingBoxUV.Max);

      var refin_me = new ReferenceIntersector(analytical.Id, FindReferenceTarget.All, view3D);
      var exclfilter = new ExclusionFilter(new ElementId[] { analytical.GetElementId(), analytical.Id } );
      // Only isolated foundation analytical elements count as hits, with the wall itself excluded.
      var catfilter = new ElementCategoryFilter(BuiltInCategory.OST_IsolatedFoundationAnalytical);
      var elfilter = new LogicalAndFilter(exclfilter, catfilter);
      var refin = new ReferenceIntersector(elfilter, FindReferenceTarget.All, view3D);
      var search_direction = XYZ.BasisZ.Negate();
      var ri_point = face.Evaluate(parameter_in_middle);
      if (WallTouchesElement(refin_me, refin, ri_point, search_direction) == true)
        return true;

      var ri_point_2 = face.Evaluate(boundingBoxUV.Min);
      ri_point_2 = ri_point_2.Add(XYZ.BasisZ * (ri_point.Z - ri_point_2.Z));
      if (WallTouchesElement(refin_me, refin, ri_point_2, search_direction) == true)
        return true;

      var ri_point_3 = face.Evaluate(boundingBoxUV.Max);
      ri_point_3 = ri_point_3.Add(XYZ.BasisZ * (ri_point.Z - ri_point_3.Z));
      return (WallTouchesElement(refin_me, refin, ri_point_3, search_direction));
    } // wallHitsFoundation

    /// <summary>
    /// Like WallHitsFoundation, but hits any floor, ceiling, wall, column or analytical wall, beam,
    /// floor or column, and the ray goes up or down as requested. The three start points are tried
    /// in order and the first touch returns true.
    /// </summary>
    private Boolean WallHitsElement(AnalyticalModel analytical, View3D view3D, HitDirection updown)
    {
      var geometry = analytical.get_Geometry(new Options { ComputeReferences = true, DetailLevel = ViewDetailLevel.Fine });
      var solid = ((geometry?.FirstOrDefault(g => ((g as Solid)?.Faces.Size ?? 0) > 0)) as Solid);
      var face = solid?.Faces.get_Item(0);
      if (null == face)
        return false;
      var boundingBoxUV = face.GetBoundingBox();
      var parameter_in_middle = 0.5 * (boundingBoxUV.Min + boundingBoxUV.Max);

      // This intersector sees only the wall itself and yields the wall boundary along the ray.
      var refin_me = new ReferenceIntersector(analytical.Id, FindReferenceTarget.All, view3D);
      var exclfilter = new ExclusionFilter(new ElementId[] { analytical.GetElementId(), analytical.Id });
      var cats = new List<ElementFilter>();
      cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_Floors));
      cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_Ceilings));
      cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_Walls));
      cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_Columns));
      cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_WallAnalytical));
      cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_BeamAnalytical));
      cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_FloorAnalytical));
      cats.Add(new ElementCategoryFilter(BuiltInCategory.OST_ColumnAnalytical));
      var catfilter = new LogicalOrFilter(cats);
      var elfilter = new LogicalAndFilter(exclfilter, catfilter);
      var refin = new ReferenceIntersector(elfilter, FindReferenceTarget.All, view3D);

      var search_direction = (updown == HitDirection.Down)
                           ? XYZ.BasisZ.Negate() : XYZ.BasisZ;
      var ri_point = face.Evaluate(parameter_in_middle);
      if (WallTouchesElement(refin_me, refin, ri_point, search_direction) == true)
        return true;

      var ri_point_2 = face.Evaluate(boundingBoxUV.Min);
      ri_point_2 = ri_point_2.Add(XYZ.BasisZ * (ri_point.Z - ri_point_2.Z));
      if (WallTouchesElement(refin_me, refin, ri_point_2, search_direction) == true)
        return true;

      var ri_point_3 = face.Evaluate(boundingBoxUV.Max);
      ri_point_3 = ri_point_3.Add(XYZ.BasisZ * (ri_point.Z - ri_point_3.Z));
      return (WallTouchesElement(refin_me, refin, ri_point_3, search_direction));
    } // wallHitsElement

    /// <summary>
    /// Finds where the ray leaves the wall, then checks that the nearest other element is hit at
    /// that same point.
    /// </summary>
    private Boolean WallTouchesElement(ReferenceIntersector ri_me, ReferenceIntersector ri, XYZ rayStart, XYZ rayDirection)
    {
      var refs = ri_me.Find(rayStart, rayDirection);
      XYZ wall_offset = null;
      if (refs.Count > 0)
      {
        // Sorting by proximity and taking the last picks the farthest hit, the wall's far face in
        // the ray direction.
        var first = refs.OrderBy(r => r.Proximity).Last();
        var ref_me = first.GetReference();
        wall_offset = ref_me.GlobalPoint;
      }
      if (null == wall_offset)
        return false;

      var context = ri.FindNearest(rayStart, rayDirection);
      if (context != null)
      {
        var current_reference = context.GetReference();
        var len2 = Math.Abs((current_reference.GlobalPoint - wall_offset).GetLength());
        // The two points must coincide within 1e-5. A wall bottom and a foundation top both at z =
        // 0 give 0 and touch; a 0.01 gap does not.
        return (len2 < 1.0E-5);
      }

      return false;
    }

    /// <summary>
    /// True when a downward ray from the middle of the element's first face hits no other element
    /// in the view; a missing face or any exception gives false.
    /// </summary>
    private Boolean IsLowerMostElement(Element me, View3D view3D)
    {
      try
      {
        var geometry = me.get_Geometry(new Options { ComputeReferences = true, DetailLevel = ViewDetailLevel.Fine });
        var solid = ((geometry?.First(g => ((g as Solid)?.Faces.Size ?? 0) > 0)) as Solid);
        var face = solid?.Faces.get_Item(0);
        if (null == face)
          return false;
        var boundingBoxUV = face.GetBoundingBox();
        var parameter_in_middle = 0.5 * (boundingBoxUV.Min + boundingBoxUV.Max);

        var trueelemid = (me as AnalyticalModel)?.GetElementId() ?? me.Id;
        // Both the element id and, for an analytical model, its physical element id are excluded
        // from the hits.
        var exclfilter = new ExclusionFilter(new ElementId[] { me.Id, trueelemid });
        var refin = new ReferenceIntersector(exclfilter, FindReferenceTarget.Element, view3D);
        var search_direction = XYZ.BasisZ.Negate();
        var ri_point = face.Evaluate(parameter_in_middle);
        var contexts = refin.Find(ri_point, search_direction);

        return contexts.Count == 0;
      }
      catch (Exception) { }

      return false;
    }
  } // BuildingManagerCheckModel
} // namespace BrareRio.Analysis
