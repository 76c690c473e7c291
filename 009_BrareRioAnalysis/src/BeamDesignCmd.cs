/*
 * Creates a beam design for the selected beams in the building graph, or reopens the existing
 * design if all the selected beams already share one. It checks the graph and the calculation
 * database, then fills a BeamDesignDlgData object with segments, level, supports, design
 * locations, combinations, load cases, design code and echo presets, and shows the beam design
 * dialog. If the user confirms, it builds a BeamDesignItem, registers it and assigns it to the
 * members inside one transaction group. It can then start the calculation right away. The work
 * database opened from the active view's source path and the dialog are disposed in finally,
 * however the try block is left.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Beam;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.UI;

using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Threading;
using BrareRio.WPF;

using BrareRio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Analysis
{
  /// <summary>
  /// Manual mode lets the command open its own TransactionGroup when it stores the design.
  /// </summary>
  [Transaction (TransactionMode.Manual)]
  public class BeamDesignCmd: AnalysisCommand
  { protected override Result subExecute (ExternalCommandData cmdData, ref string message, Autodesk.Revit.DB.ElementSet element_set)
    { UIDocument ui_doc = cmdData.Application.ActiveUIDocument;
      Document doc = ui_doc.Document;

      // Both are declared outside the try block so that finally can dispose them after an early
      // return or an exception. They stay null on paths that end before they are created.
      ICdb cdb_work = null;
      BeamDesignDlg dlg = null;
      try
      { var building_mgr = BuildingManager.GetInitializedInstance (doc);
        // The null-conditional chain counts a missing manager or graph as zero nodes. The command
        // returns Failed here only when MessageBox.error returns true; otherwise it carries on.
        if ((building_mgr?.BuildingGraph?.CountNodes ?? 0) < 1)
        { if (MessageBox.error ("FEAX_STR_ALERT_MAIN_SYSTEM_EXPORT"))
            return Result.Failed;
        }

        // FullPath is checked for usability here and opened later as the work database, so both
        // steps use the same source.
        var source_design_path = DesignDataSourcePath.CreateFromView (doc,cmdData.Application.ActiveUIDocument.ActiveGraphicalView);
        if (! CDBaseIntegration.CheckUsabilityOfCdbNotifyUser (source_design_path.FullPath))
          return Result.Cancelled;

        var graph_nodes = AnalysisDesignWorkflow.SelectBeamsForDesign (cmdData.Application, building_mgr);
        if (graph_nodes.Count == 0)
          return Result.Cancelled;

        // There are three outcomes. A non-empty name means the selection belongs to that design,
        // which is then edited. Null means the beams carry different designs, which ends with a
        // warning. An empty name falls through and creates a new design.
        string design_name = AnalysisDesignWorkflow.GetDesignName (doc, graph_nodes.ConvertAll (n => n.Member));
        if (! string.IsNullOrEmpty (design_name))
        { BeamDesignItem designItem = AnalysisDesignManager.Instance.GetTypedDesignItems<BeamDesignItem
                                       > ().FirstOrDefault (i => string.Compare (i.Name,design_name) == 0);
          if (designItem != null)
          { AnalysisDesignWorkflow.EditBeamDesign (cmdData.Application, designItem);
            return Result.Succeeded;
          }

          // A design name that no registered BeamDesignItem carries ends the command as Failed.
          Debug.rvt_assert (false, "Beam is assigned to a unknown design!");
          return Result.Failed;
        }

        if (design_name == null)
        { MessageBox.warning ("BD_MSG_BEAMS_WITH_DIFFERENT_DESIGNS_SELECTED");
          return Result.Failed;
        }

        // The active database is read only when CheckAndUpdateActiveSdb returns true; otherwise
        // cdb_doc is null and the exception goes to the catch block.
        var cdb_doc = CDBaseIntegration.CheckAndUpdateActiveSdb(doc) ? BrarerioDB.Instance(doc)?.Work : null;
        if (cdb_doc == null)
          throw new System.Exception ("Access to cdb failed!");

        ICdb cdb_active = cdb_doc;
        // The cross-section and material readers both work on the active database's index, while
        // combinations and load cases come from cdb_work below.
        CrossSectionReader cs_reader = new CrossSectionReader (cdb_active.getIndex ());
        MaterialReader mt_reader = new MaterialReader (cdb_active.getIndex ());

        var dcp = BrareRio.DB.DesignCodeProvider.Create (cdb_active);

        // This second, file-based database is opened on the view's source path and feeds
        // combinations, load cases and the optional calculation.
        cdb_work = new FileCdb ();
        if (cdb_work.open (source_design_path.FullPath) != BrareRio.DB.CdbError.SUCCESS)
          throw new System.Exception ("Access to cdb failed!");

        var beamDesignDlgData = new BeamDesignDlgData ();
        beamDesignDlgData.Segments.AddRange (BeamDesignBusiness.GetBeamSegments (doc, cs_reader, graph_nodes));

        var level = BeamDesignBusiness.GetNearestLevel (doc, graph_nodes);
        if (level != null)
        { beamDesignDlgData.LevelName = level.Name;
          beamDesignDlgData.LevelElevation = level.Elevation.ft2m ();
        }

        var locations_with_foundation_type = new SortedObservableCollection<BeamDesignLocation>();
        BeamDesignBusiness.GetSupportsAndDesignLocations (doc, cs_reader, mt_reader, graph_nodes,
                                                          beamDesignDlgData.Supports, locations_with_foundation_type);
        // Each location that comes back gets the cross-section ids found at that point. It takes
        // the LocationMark of the support at an equal location, or an empty mark when there is no
        // such support.
        foreach (var location_with_foundation_type in locations_with_foundation_type)
        { var crosesection_ids = beamDesignDlgData.GetCrossSectionIdsAtLocation (location_with_foundation_type.Location);
          var support = beamDesignDlgData.Supports.FirstOrDefault (s => BeamDesignLocation.IsEqualLocation (location_with_foundation_type.Location,s.Location));
          beamDesignDlgData.DesignLocations.Add (new BeamDesignLocation (location_with_foundation_type.Location,crosesection_ids,
                                                 location_with_foundation_type.Name,support?.LocationMark ?? string.Empty)
                                                 { SectionType = location_with_foundation_type.SectionType });
        }

        // Shear locations are derived from the design locations already added, so this must run
        // after the loop.
        beamDesignDlgData.DesignLocations.AddRange (BeamDesignBusiness.GetShearDesignLocations (cs_reader, beamDesignDlgData.DesignLocations, beamDesignDlgData.Supports));

        // A member whose element is not found gives an empty key, so the list keeps one entry per
        // graph node.
        var cbs_keys = graph_nodes.Select (nd => doc.GetElement (nd.Member)?.UniqueId.ToString () ?? String.Empty).ToList ();
        AnalysisDesignWorkflow.SetCombinations (cdb_work, cbs_keys, beamDesignDlgData.Combinations);

        // Extract the load combinations defined in the Revit document
        var revit_load_combinations = new RevitLoadCombinationAgent (doc);
        revit_load_combinations.Combinations.ForEach (c =>
            { beamDesignDlgData.RevitCombinations.Add (c);
            });

        // Revit combinations are preselected whenever the document defines at least one.
        beamDesignDlgData.UseRevitCombinations = beamDesignDlgData.RevitCombinations.Count != 0 ? true : false;

        var cdb_ltxt = BrareRio.DB.BuildingManagerCdb.getLoadCaseInformation(cdb_work);
        // Load cases with blank action text are skipped. The others read as Action(Id); for
        // example, action G with id 3 gives "G(3)".
        beamDesignDlgData.LoadCasePool.AddRange (cdb_ltxt.Where (lc => !string.IsNullOrWhiteSpace (lc.Action))
                                                         .Select (lc => $"{lc.Action}({lc.Id})"));

        beamDesignDlgData.KnownDesigns = AnalysisDesignManager.Instance.GetTypedDesignItems<BeamDesignItem> ()
                                                              .Select (item => item.Name).ToArray ();
        beamDesignDlgData.SourceModel = source_design_path.GetSourceDesignation();


        // A negative result marks the code as unsupported. The dialog is then flagged as
        // overridden and DesignCode is left unset.
        var overridden_design_code = BeamDesignBusiness.IsSupportedDesignCode(dcp.ReadableName);
        beamDesignDlgData.IsDesignCodeOverridden = overridden_design_code < 0;
        if (! beamDesignDlgData.IsDesignCodeOverridden)
          beamDesignDlgData.DesignCode = dcp.ReadableName;

        var first_member = beamDesignDlgData.Segments.FirstOrDefault();
        // The material id comes from the first segment, or 0 when there are no segments. A
        // concrete ftm of 2900 is scaled by 0.001 to 2.9.
        var material = first_member?.Material ?? 0;
        var material_record = mt_reader.ReadMaterial(material) as MaterialConcrete;
        if (material_record != null)
          beamDesignDlgData.Crck.TensileStrengthConcrete = material_record.ftm * 0.001;

        beamDesignDlgData.Name = AnalysisDesignUtil.CreateDesignNameProposal(beamDesignDlgData.KnownDesigns);
        beamDesignDlgData.NameIsReadonly = false;

        beamDesignDlgData.EchoPresets = StorableDataHelper<BeamDesignEchoSet>.Read(doc).Select(p => p.Name).ToList();
        // If the document has no stored presets, the default presets are written into it and their
        // names are used. The first name becomes the selected set.
        if ((beamDesignDlgData.EchoPresets?.Count ?? 0) == 0)
        {
          StorableDataHelper<BeamDesignEchoSet>.Write(doc, BeamDesignEchoSet.CreateDefaultPresets());
          beamDesignDlgData.EchoPresets = BeamDesignEchoSet.GetDefaultPresetNames_();
        }
        beamDesignDlgData.UtilizedEchoSet = beamDesignDlgData.EchoPresets.FirstOrDefault();

        var business = new BeamDesignDataModelBusiness(doc, graph_nodes);
        // The document is docked, and the dialog is owned by the Revit main window and placed
        // before it is shown modally.
        DocumentUnitHelper.DockDocument (doc);
        dlg = new BeamDesignDlg (beamDesignDlgData, business, null);

        RevitProcess.instance().setMainWindowAsOwner(dlg);
        WindowPlacingManager.Instance.Manage(dlg);

        if (dlg.ShowDialog () == true)
        { bool? case_created = !string.IsNullOrEmpty (beamDesignDlgData.Name);
          if (! (case_created ?? false) && MessageBox.question (LocalResources.Instance.GetString ("STR_WARNING"), LocalResources.Instance.GetString ("CD_DLG_WARNING_LOOSING_DATA")))
          { var design_name_dlg = new DesignNameAssignmentDlg (DesignCategory.Beam);
            RevitProcess.instance().setMainWindowAsOwner(design_name_dlg);
            WindowPlacingManager.Instance.Manage(design_name_dlg);

            case_created = design_name_dlg.ShowDialog ();
            if (case_created ?? false)
            { beamDesignDlgData.Name = design_name_dlg.DesignName;
              case_created = ! string.IsNullOrEmpty (beamDesignDlgData.Name);
            }
          }

          if (! (case_created ?? false))
            return Result.Cancelled;

          // Each dialog location is turned into a DesignLocation; its Remark is stored as AxesName
          // and its bending type comes from the supports. Only the selected combinations are
          // passed on.
          var design_item = new BeamDesignItem
          (beamDesignDlgData.Name,
           beamDesignDlgData.DesignLocations.Select (l => new DesignLocation () { Location = l.Location,
                                                                                  Name     = l.Name,
                                                                                  AxesName = l.Remark,
                                                                                  MainBendingType = BeamDesignBusiness.GetBendingTypeFromDlgData (l, beamDesignDlgData.Supports)}).ToList (),
           DesignCombination.GetSelected(beamDesignDlgData.Combinations))
          { DesignElementSLN  = BeamDesignBusiness.GetNextDesignElementSLN (null),
            LevelName         = beamDesignDlgData.LevelName,
            LevelElevation    = beamDesignDlgData.LevelElevation,
            SourceDatabase    = source_design_path.TaggedRelativePath,
            CtrlData          = new CTRL(beamDesignDlgData.Ctrl),
            DesiDataWeb       = new DESI (beamDesignDlgData.Ctrl),
            UtilizedEchoSet   = beamDesignDlgData.UtilizedEchoSet,

            RedistAllBendingMoments = beamDesignDlgData.Ctrl.RedistBendingMoments,
            RedistBendingMomentsRatio = beamDesignDlgData.Ctrl.RedistBendingMomentsRatio,
          };

          // User-defined combinations are stored as strings, and only when at least one exists.
          if ((beamDesignDlgData.UserDefinedCombinations?.Count ?? 0) > 0)
            design_item.UserDefinedLCCombinations = beamDesignDlgData.UserDefinedCombinations.Select (c => c.ToStorableString()).ToList();

          design_item.UseRevitDefinedLoadCombinations = beamDesignDlgData.UseRevitCombinations;
          // The agent derives the black list from the Revit combination list as edited in the
          // dialog.
          design_item.RevitLoadCombinationBlackList.AddRange (revit_load_combinations.CreateBlackList (beamDesignDlgData.RevitCombinations));

          design_item.DeflectionAnalysisRequest = beamDesignDlgData.Defl.AnalysisRequest;
          design_item.DeflData.Set (beamDesignDlgData.Defl);

          // The boolean request is stored as 1 or 0.
          design_item.CrackWidthAnalysisRequest = beamDesignDlgData.Crck.AnalysisRequest ? 1 : 0;
          design_item.CrckData.Set (beamDesignDlgData.Crck);

          // Only supports flagged as user-defined are saved with the design.
          design_item.UserDefinedSupports = beamDesignDlgData.Supports.Where (s => s.IsUserDefined)
                                                             .Select (s => new BeamDesignSupport() { Location      = s.Location,
                                                                                                     SupportWidth  = s.SupportWidth,
                                                                                                     LocationMark  = s.LocationMark }).ToList ();

          design_item.CalculationOutputPath = AnalysisDesignUtil.DesignSubdirectoryPath (doc,DesignCategory.Beam);

          // Adding the item and assigning it to the analytical elements share one group. If either
          // step fails, the group is rolled back; if both succeed, Assimilate merges them into a
          // single undo step.
          using (var trg = new Autodesk.Revit.DB.TransactionGroup (doc))
          { if (trg.Start ("Create Beam Design") == TransactionStatus.Started)
            { case_created = AnalysisDesignManager.Instance.Add (design_item);
              var selection_instance_ids = graph_nodes.ConvertAll (n => doc.GetElement(n.Member).GetAnalyticalModelId());
              if (case_created ?? false)
                case_created = AnalysisDesignWorkflow.AssignDesignToElements <BeamDesignItem> (doc, beamDesignDlgData.Name, selection_instance_ids);

              if (case_created ?? false)
                trg.Assimilate ();
              else
                trg.RollBack ();
            }
          }

          if (! (case_created ?? false))
            return Result.Cancelled;

          // The browser is shown with the new design selected before any immediate calculation
          // starts.
          AnalysisDesignBrowser.Instance.Show ();
          AnalysisDesignManager.Instance.SelectDesignItem (beamDesignDlgData.Name);

          // The calculation works on cdb_work wrapped in a BrarerioSystem, using the same output
          // subdirectory stored in the design item.
          if (beamDesignDlgData.DialogLogic.ProcessImmediately)
            BeamDesignCalculation.StartBeamCalculation (doc, new BrarerioSystem (cdb_work), AnalysisDesignUtil.DesignSubdirectoryPath (doc, DesignCategory.Beam), graph_nodes, design_item);
        }

        // Closing the dialog without confirming also reaches this point and returns Succeeded.
        return Result.Succeeded;
      }
      catch (System.Exception exception)
      {
        // Any exception thrown in the try block, including the database access failures above, is
        // reported to the user and ends the command as Failed.
        MessageBox.notification ("FEAX_TITLE", "MSG_OPERATION_ABORTED_BECAUSE_OF_EXCEPTION");
        Debug.rvt_assert (false, exception.Message);
        return Result.Failed;
      }
      finally
      {
        // The null-conditional calls cover exits that happen before the database or the dialog was
        // created.
        cdb_work?.Dispose ();
        dlg?.Dispose ();
      }
    }
  }
}
