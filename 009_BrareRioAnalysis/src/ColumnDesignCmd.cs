/*
 * Opens column design for the columns the user has selected. It builds the dialog model and maps
 * the selection to building-graph nodes and elements, then collects the design names those
 * elements already carry. If exactly one non-empty name matches a registered item, that item is
 * edited and the command ends. Otherwise the design dialog runs (in AQS mode it is skipped and
 * counted as accepted), and a new ColumnDesignItem is registered, assigned and saved with presets
 * and load combinations inside one transaction group. When requested, a project file is written
 * and a calculation is scheduled.
 */
namespace BrareRio.Analysis
{
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Structure;
  using Autodesk.Revit.UI;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Autodesk.Revit.Attributes;
  using Properties;
  using UI;
  using static BuildingGraph;
  using BrareRio.Threading;
  using BrareRio.WPF;

  [Transaction(TransactionMode.Manual)]
  public class ColumnDesignCmd : AnalysisCommand
  {
    /// <summary>
    /// Returns Cancelled when no usable columns are selected, Failed when the model cannot be built
    /// or the multi-design prompt aborts, and Succeeded when the dialog is closed without
    /// accepting.
    /// </summary>
    protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
    {
      ColumnDesignDlgModel columnDlgData;
      try
      {
        // Any exception while building the model is shown to the user and ends the command as
        // Failed, before the selection is read.
        columnDlgData = new ColumnDesignDlgModel(this.RevitDocument);
      }
      catch (Exception)
      {
        MessageBox.notification($"FEAX_STR_BUILDING_MANAGER", $"FEAX_STR_BUILDING_MANAGER_FAILS_ALERT");
        return Result.Failed;
      }

      var document = cmdData.Application.ActiveUIDocument;
      var doc = document.Document;

      string logPrefix = "Column Design Command";
      bool isExperimental = Registry.isExperimentalModeEnabled("Software\\BrareRio\\FEAX");

      var selected = SelectionHelper.GetSelectedColumns(document);
      if (selected.Count == 0)
      {
        // Cancelled
        return Result.Cancelled;
      }
      // Each selected id that resolves to an AnalyticalModel is replaced by the id that model's
      // GetElementId returns. Other ids pass through unchanged, so the graph lookup receives a mix
      // of both kinds.
      var graphIds = selected.Select(id => (doc.GetElement(id) as AnalyticalModel)?.GetElementId() ?? id).ToList();
      var nodes = columnDlgData.BuildingManager.BuildingGraph.FindNodes(graphIds);
      if (nodes.Count == 0)
      {
        // Cancelled
        return Result.Cancelled;
      }
      // Only column nodes are expected, and the assertion flags any node of another member type.
      Debug.rvt_assert(!nodes.Exists(n => n.MemberType != Node.MemberTypeEnum.Column));
      var elements = new List<Element>();
      // Nodes whose member does not resolve to an element are dropped, so elements can hold fewer
      // entries than nodes.
      foreach (var node in nodes)
      {
        var em = DBUtils.DocumentHelper.getElement(doc, node.Member);
        if (em != null)
          elements.Add(em);
      }

      // Gathers the distinct design names on the elements and skips elements without properties or
      // design. Columns assigned "A", "A" and "B" give ["A", "B"], and an empty name is kept as
      // its own entry.
      var knownDesigns = new List<string>();
      var _properties_manager = new PropertyManager(doc);
      foreach (var element in elements)
      {
        var esProperties = _properties_manager.getProperties(element.GetAnalyticalModel());
        if (esProperties != null && esProperties.Design != null && !knownDesigns.Contains(esProperties.Design))
          knownDesigns.Add(esProperties.Design);
      }
      if (AQS.IsAQS)
      {
        Application.Instance.logMessage(String.Format(logPrefix + ": Running in Automatic Quality Assurance mode"));
      }

      if (knownDesigns.Count == 1)
      {
        Application.Instance.logMessage(String.Format(logPrefix + ": Process one Element with column design \"" + knownDesigns[0] + "\""));
      }
      else
      {
        Application.Instance.logMessage(string.Format($"{logPrefix}: Process {selected.Count} elements are selected with {knownDesigns.Count} designs!"));
      }

      // A single non-empty name opens the existing item for editing. The match is exact and
      // case-sensitive. If no item has that name, the command falls through and creates a new
      // design.
      if (knownDesigns.Count == 1 && !String.IsNullOrEmpty(knownDesigns[0]))
      {
        var item = AnalysisDesignManager.Instance.GetTypedDesignItems<ColumnDesignItem>().FirstOrDefault(i => String.Compare(i.Name, knownDesigns[0]) == 0);
        if (item != null)
        {
          AnalysisDesignWorkflow.EditColumnDesign(cmdData.Application, item);
          return Result.Succeeded;
        }
        else
        {
          Application.Instance.logMessage(logPrefix + ": AnalysisDesignManager can't find design item for design \"" + knownDesigns[0] + "\".");
        }
      }

      // Several differing designs trigger a warning, and a true result from the prompt stops the
      // command as Failed.
      if (knownDesigns.Count > 1)
      {
        if (MessageBox.negation("STR_WARNING", "CD_DLG_WARNING_DESIGN_AYLREADY_SET"))
        {
          return Result.Failed;
        }
      }

      Application.Instance.logMessage(String.Format(logPrefix + ": Start Dialog for new column design."));

      // The proposed name stays editable in the dialog, since NameIsReadonly is cleared.
      string designProposal = AnalysisDesignUtil.CreateDesignNameProposal<ColumnDesignItem>();

      columnDlgData.Name = designProposal;
      columnDlgData.NameIsReadonly = false;
      columnDlgData.initialize(elements.Select(e => e.UniqueId).ToList());
      columnDlgData.EchoPresets = DBUtils.StorableDataHelper<ColumnDesignEchoSet>.Read(doc);
      // Stored echo presets are used when present, and a null or empty set falls back to the
      // defaults.
      if ((columnDlgData.EchoPresets?.Count ?? 0) == 0)
      {
        columnDlgData.EchoPresets = ColumnDesignEchoSet.CreateDefaultPresets();
      }
      var revitAgent = new RevitLoadCombinationAgent(doc);
      revitAgent.DeselectForULS();
      revitAgent.Combinations.ForEach(c => columnDlgData.RevitCombinations.Add(c));
      // Revit combinations are enabled only when at least one exists.
      columnDlgData.UseRevitCombinations = columnDlgData.RevitCombinations.Count == 0 ? false : true;
      revitAgent.BeginEdit(); // Edit mode enabled until EndEdit() is called.
      // In AQS mode no dialog or marker is created, the result counts as accepted, and
      // IsProcessImmediately is forced on so the calculation is scheduled at once.
      bool? dialogResult = AQS.IsAQS ? true : false;
      if (AQS.IsAQS != true)
      {
        using (LoadCaseMarker marker = LoadCaseMarker.Create(document))
        {
          using (var dialog = new ColumnDesignDlg(columnDlgData, marker))
          {
            RevitProcess.instance().setMainWindowAsOwner(dialog);
            WindowPlacingManager.Instance.Manage(dialog);
            dialogResult = dialog.ShowDialog();
          }
        }
      }
      else
      {
        columnDlgData.IsProcessImmediately = true;
      }
      if (dialogResult == true)
      {
        // An empty name means the design cannot be registered. If the user agrees to the warning,
        // a second dialog asks for the name.
        bool success = !String.IsNullOrEmpty(columnDlgData.Name);
        if (!success)
        {
          if (MessageBox.question("STR_WARNING", "CD_DLG_WARNING_LOOSING_DATA"))
          {
            DesignNameAssignmentDlg login = new DesignNameAssignmentDlg(DesignCategory.Column);
            RevitProcess.instance().setMainWindowAsOwner(login);
            WindowPlacingManager.Instance.Manage(login);
            var loginResult = login.ShowDialog();
            if (loginResult == true)
            {
              columnDlgData.Name = login.DesignName;
              success = true;
            }
          }
        }

        // Without a name no item is created. Results are still stored when export to shared
        // parameters was done, and that counts as Succeeded.
        if (success == false)
        {
          if (columnDlgData.IsExportToSharedParameterPerformed &&
            AnalysisDesignWorkflow.StoreDesignResults(doc, columnDlgData))
          {
            return Result.Succeeded;
          }
          return Result.Cancelled;
        }

        ColumnDesignItem item = new ColumnDesignItem(columnDlgData.Name, columnDlgData.Design,
          columnDlgData.DesignFixationDegreeAtTop,
          columnDlgData.DesignFixationDegreeAtBottom,
          columnDlgData.ReinforcementDesign,
          columnDlgData.FireProtectionProof);

        if (columnDlgData.UserDefinedCombinations.Count > 0)
        {
          item.UserDefinedLoadcaseCombinations.AddRange(columnDlgData.GetUserDefinedCombinations());
        }
        item.UseRevitDefinedLoadcaseCombinations = columnDlgData.UseRevitCombinations;
        // The black list built from the edited combinations is kept on the item alongside the
        // use-Revit flag.
        item.RevitLoadCombinationBlackList.AddRange(revitAgent.CreateBlackList(columnDlgData.RevitCombinations));
        item.CalculationOutputPath = AnalysisDesignUtil.DesignSubdirectoryPath(doc, DesignCategory.Column);

        using (var txGroup = new TransactionGroup(doc))
        {
          // Each step runs only if every earlier one succeeded: the duplicate-name check,
          // registration, assignment, the preset write and the combination update. Any failure
          // rolls the whole group back.
          if (txGroup.Start("Create Column Design") == TransactionStatus.Started)
          {
            success = AnalysisDesignManager.Instance.Get(DesignCategory.Column, columnDlgData.Name) == null;
            Debug.rvt_assert(success, "Design already exists and may not exist!");
            if (success)
              success = AnalysisDesignManager.Instance.Add(item);

            // One entry is added per element, in element order, so the results line up by index
            // with the analytical ids passed to the assignment. An element with no matching column
            // contributes null.
            List<ColumnDesignDlgModel.DesignResultData> designResults = new List<ColumnDesignDlgModel.DesignResultData>();
            foreach (var el in elements)
            {
              var element = columnDlgData.Columns.FirstOrDefault(c => c.RevitElement == el.Id);
              designResults.Add(element?.DesignResult);
            }
            if (success)
              success = AnalysisDesignWorkflow.AssignColumnDesignToElements(doc, columnDlgData.Name, 
                elements.Select(e => e.GetAnalyticalModelId()).ToList(), designResults);
            if (success)
              success = DBUtils.StorableDataHelper<ColumnDesignEchoSet>.Write(doc, columnDlgData.EchoPresets);
            if (success)
              revitAgent.UpdateLoadCombinations(columnDlgData.RevitCombinations);
           
            if (success)
              txGroup.Assimilate();
            else
              txGroup.RollBack();
          }
        }
        // The browser is shown and the name selected whether the group was kept or rolled back.
        AnalysisDesignBrowser.Instance.Show();
        AnalysisDesignManager.Instance.SelectDesignItem(columnDlgData.Name);

        // Processing writes the .dat project file and records its name on the item only if none is
        // set yet. It then queues a calculation in a separate process, identified by the item's
        // handle, and starts the waiting tasks.
        if (success && columnDlgData.IsProcessImmediately)
        {
          var outputDir = AnalysisDesignUtil.DesignSubdirectoryPath(this.RevitDocument, DesignCategory.Column);
          // Write *.dat file 
          var datFilename = Calculation.WriteColumnProjectDat(document, columnDlgData);
          AnalysisDesignManager.Instance.SetDesignItemFilenameIfEmpty(columnDlgData.Name, datFilename);

          // Schedule Calculation task in separate process
          var calcSucceeded = Calculation.ScheduleCalculation(this.RevitDocument, outputDir + datFilename + ".dat", item.Handle.ToString(), string.Empty);
          Calculation.StartWaitingTasks();
        }
        // Ends the edit mode begun before the dialog, and only on the accepted path that reaches
        // here.
        revitAgent.EndEdit();
      }
      // Releases the agent on both the declined and the accepted paths that reach this point.
      revitAgent.Dispose();
      return Result.Succeeded;
    }
  }
}
