/*
 * Runs a Revit command that collects the working analysis database's system info, prestressing
 * systems, materials and purge candidates into one data object, then shows the project resources
 * dialog on it. The dialog works on a scratch copy: the working database is copied into a temp
 * file first. Only when the user confirms is the copy written back and the system re-initialized
 * with the chosen design code, gravity direction, title and group divisor. Confirming with the
 * purge option deletes the selected analysis data and the work modification log instead. Any
 * exception is logged and turned into Result.Failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio.Analysis.Data;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.ExtensionMethods;
using BrareRio.Threading;
using BrareRio.WPF;


namespace BrareRio.Analysis
{
  /// <summary>
  /// In manual mode Revit opens no transaction around this command.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  class ProjectResourcesCmd : AnalysisCommand
  {
    protected override Result subExecute(Autodesk.Revit.UI.ExternalCommandData cmdData, ref string message, ElementSet elements)
    {
      Application.Instance.logMessage("BrareRio.Analysis.ProjectResourcesCmd: Enter Command.");
      Document doc = cmdData.Application.ActiveUIDocument.Document;
      try
      {
        // Project without any Analysis Model have no Main Input File - SSD Path.
        // Ask user for path name if not chosen yet.
        if (CheckAndNotify.IsInvalidPathName(Application.Instance.MainSystemPathName(doc)))
        {
          return Result.Failed;
        }

        // The working database is fetched only when the active database check passes. A failed
        // check or a missing instance both give null and lead to the warning below.
        ICdb cdb = CDBaseIntegration.CheckAndUpdateActiveSdb(doc) ? BrarerioDB.Instance(doc)?.Work : null;
        if (cdb == null)
        {
          message = LocalResources.Instance.GetString("FEAX_MSG_INITIALIZE_SYSTEM_FIRST");
          MessageBox.warning(message);
          return Result.Failed;
        }

        Result resultCode = Result.Succeeded;

        var prjRes = new ProjectResourcesDlgData();
        prjRes.DesignCodeSetting = new DesignCodeSelectionCtrlData();

        // ask CDBase for code index, country, ... | initialize it
        if (CdbHelper.hasSystemInfoData(cdb))
        {
          var dcProvider = DesignCodeProvider.Create(cdb);
          prjRes.DesignCodeSetting.SelectedCountryCode = dcProvider.Country;

          var system = new BrarerioSystem(cdb);
          prjRes.ProjectTitle = system.SystemName;
          // Maps gravity to the dialog's two-way choice: 1 when the gravity Z component roughly
          // equals 1, otherwise 0. For example, (0,0,1) gives 1, while (0,0,-1) and (0,-1,0) give
          // 0.
          prjRes.DirectionOfZAxis = system.GravityDirection.Z.EqualsRoughly(XYZ.BasisZ.Z) ? 1 : 0;
          prjRes.GroupDivisor = system.GroupDivisor;
        }
        else
        {
          // Without system info the dialog starts from the Revit document title, direction 0, an
          // empty design code selection and a group divisor of -1000.
          prjRes.ProjectTitle = doc.Title;
          prjRes.DirectionOfZAxis = 0;
          prjRes.DesignCodeSetting = new DesignCodeSelectionCtrlData();
          prjRes.GroupDivisor = -1000;
        }
        prjRes.MainSystemDefaultPath = ExportInitializer.CreateMainSystemDefaultPathShortCut(doc);

        var activeCountryCode = prjRes.DesignCodeSetting.IsCountryCodeKnown ? prjRes.DesignCodeSetting.SelectedCountryCode : DesignCodeCountry.CountryUnknown;

        // get all Prestressing Systems
        TendonDuctBusiness.GetPrestressingSystemsFromCDB(cdb.Index).ForEach(s => {
          prjRes.PrestressingSystems.Add(new PrestressingSystemListItem() {
            Name = s.Desc,
            Number = s.Id
          });
        });
        Application.Instance.logMessage($"BrareRio.Analysis.ProjectResourcesCmd: {prjRes.PrestressingSystems.Count} Prestressing Systems found.");

        // Materials
        using (var materialReader = new MaterialReader(cdb.Index))
        {
          foreach (var matNumber in materialReader.GetMaterialNumbers())
          {
            var material = materialReader.ReadMaterial(matNumber);
            prjRes.Materials.Add(new MaterialListItem() {
              Number = matNumber,
              Name = material.Designation
            });
          }
        }
        Application.Instance.logMessage($"BrareRio.Analysis.ProjectResourcesCmd: {prjRes.Materials.Count} Materials found.");

        // The same cleaner instance fills the purge list now and performs the deletion after
        // confirmation.
        var cleaner = new AnalysisDataCleaner(doc);

        prjRes.PurgeList.AddRange(cleaner.GetCandidates().Select(i => new PurgeListItem() { Number = i.Number, Name = i.Name }));
        

        var prjCommon = new FeaxProjectCommonSettings();
        bool noPreviousData = !prjCommon.ReadFromDocument(doc);

        var viewParameters = new ProjectParameterChoice(doc);

        // open scratch cdb in temp and init db
        string scratchCdbPath = Path.Combine(Path.GetTempPath(), "BrareRio_scratch.cdb");
        var cdbInfo = new FileInfo(scratchCdbPath);
        if (cdbInfo.Exists)
        {
          cdbInfo.Delete();
        }

        using (var cdbDatabase = new FileCdb())
        {
          // An open error returns Failed before the dialog is shown; the using block still
          // disposes the scratch database.
          var result = cdbDatabase.open(scratchCdbPath);
          if (result != CdbError.CdbError_NoError)
          {
            Application.Instance.logMessage($"BrareRio.Analysis.ProjectResourcesCmd: Can't open scratch cdb {scratchCdbPath}.");
            return Result.Failed;
          }
          // Fills the scratch database from the working one; the reverse call in the confirm
          // branch writes the edits back.
          CDBaseIntegration.InitBrarerioDatabase(cdb, cdbDatabase);
          Application.Instance.logMessage("BrareRio.Analysis.ProjectResourcesCmd: Scratch CDBase initialized.");

          // User interface with processed data
          var dlg = new ProjectResourcesDlg(prjRes, prjCommon, viewParameters, new CDBaseSystemAgent(cdbDatabase));
          dlg.MaterialManagement = new InteractiveMaterialDataManagement(dlg, cdbDatabase, doc);
          dlg.CrossSectionManagement = new InteractiveCrossSectionDataManagement(dlg, cdbDatabase, doc);
          dlg.ActionsManagement = new InteractiveActionDataManagement(dlg, cdbDatabase, doc);
          dlg.PrestressingSystemManagement = new InteractivePrestressingSystemManagement(dlg, cdbDatabase);
          dlg.DesignResultPresetManagement = new DesignResultPresetManagement(dlg, doc);

          DocumentUnitHelper.DockDocument(doc);

          Application.Instance.logMessage("BrareRio.Analysis.ProjectResourcesCmd: Open Dialog.");
          RevitProcess.instance().setMainWindowAsOwner(dlg);
          WindowPlacingManager.Instance.Manage(dlg);
          // ShowDialog returns a nullable bool, and only true counts as confirmation. Closing or
          // cancelling skips both branches and only removes the scratch database.
          var result2 = dlg.ShowDialog();
          if (result2 == true)
          {
            // Purging needs both the purge flag and a yes to the question. Answering no falls into
            // the change-data branch, which applies the dialog's edits.
            if (prjRes.DoPurgeJob && MessageBox.question("", "FEAX_MSG_REALLY_DELETE_ELBENOR_DATA"))
            {
              // purge data
              if (cleaner.PerformCleaning(prjRes.PurgeList.Where(i => i.DoIt).Select(i => i.Number).ToList()))
              {
                if (PropertyPalettePage.Instance.IsShown(cmdData.Application))
                {
                  PropertyPalettePage.Instance.Hide();
                }

                // After a successful purge, a stored work modification log is deleted if one
                // exists.
                var wmlog = StorableDataHelper<WorkModificationLog>.Read(doc, WorkModificationLog.SingleItemName);
                if (wmlog != null)
                {
                  StorableDataHelper<WorkModificationLog>.Delete(doc, wmlog);
                }

                MessageBox.notification("", "FEAX_MSG_PURGE_DATA_FINISHED");
                Application.Instance.logMessage("BrareRio.Analysis.ProjectResourcesCmd: BrareRio data purged.");
              }
              else
              {
                MessageBox.notification("", "FEAX_MSG_PURGE_DATA_FAILED");
                resultCode = Result.Failed;
              }
            }
            else
            {
              // change data
              bool res = CDBaseIntegration.InitBrarerioDatabase(cdbDatabase, cdb);

              if (res)
              {
                var initializer = new BrarerioCdbInitializer(cdb);
                // Reverse of the loading mapping: 0 selects the Y axis, and 1 or any other value
                // selects the Z axis.
                var dir = prjRes.DirectionOfZAxis == 0 ? GravityDirectionEnum.AxisY : GravityDirectionEnum.AxisZ;

                // A known country re-initializes the system with that country's design code, while
                // an "other" country only updates direction, title and divisor. If neither flag
                // holds, res keeps the copy result.
                if (prjRes.DesignCodeSetting.IsCountryCodeKnown)
                {
                  var dcProvider = DesignCodeProvider.Create(prjRes.DesignCodeSetting.SelectedCountryCode);
                  res = initializer.Initialize(dcProvider, dir, prjRes.ProjectTitle, prjRes.GroupDivisor);
                }
                else if (prjRes.DesignCodeSetting.IsOtherCountryCode)
                {
                  res = initializer.UpdateSystem(dir, prjRes.ProjectTitle, prjRes.GroupDivisor);
                }

                if (res)
                {
                  // Common settings go to Application.Instance.RevitDocument. View parameters go
                  // to doc, and only when one of them changed.
                  prjCommon.WriteToDocument(Application.Instance.RevitDocument);
                  if (viewParameters.AnyPropertyChanged)
                  {
                    viewParameters.WriteToDocument(doc);
                  }
                }
              }

              if (!res)
              {
                resultCode = Result.Failed;
              }
            }
          }
          // remove() runs on both the confirm and the cancel path before the using block disposes
          // the scratch database.
          cdbDatabase.remove();
        }
        Application.Instance.logMessage($"BrareRio.Analysis.ProjectResourcesCmd: Exit Command with Revit Result {resultCode}.");
        return resultCode;
      }
      catch (Exception exc)
      {
        Application.Instance.logError("BrareRio.Analysis.ProjectResourcesCmd, Exception: " + exc.Message);
        return Result.Failed;
      }
    }
  }
}
