/*
 * Holds a bindable base class for numbered, named list rows, and three Revit commands that show
 * ProjectSettingsDlg owned by the Revit main window and store what the user confirms. Each command
 * reads the common settings from the document and, on OK, runs its storing steps inside one
 * transaction group that is assimilated into a single undo step. The first and FEAX commands
 * compare the working-directory override before and after the dialog; on a change they save and
 * release the working database before writing, then reactivate it and recheck design states from
 * files afterwards. The first and RXA commands read the design code country from the working
 * database; a database without system info is initialized with the selected code, while a changed
 * known code, once the user confirms, removes stored database data, marks calculated design items
 * out of date and reinitializes.
 */
using System;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BrareRio.Analysis.Properties;
using BrareRio.DB;
using BrareRio.Threading;
using BrareRio.UI;
using BrareRio.WPF;
using Visibility = System.Windows.Visibility;

namespace BrareRio.Analysis
{
  /// <summary>
  /// Each setter returns early when the value is unchanged, so bindings are only notified of real
  /// changes.
  /// </summary>
  public class NumberNameListItem : System.ComponentModel.INotifyPropertyChanged
  {
    private string _name;
    private int _number;
    private string _info;

    public string Name
    {
      get { return _name; }
      set
      {
        if (value == _name) return;
        _name = value;
        NotifyPropertyChanged("Name");
      }
    }

    public int Number
    {
      get { return _number; }
      set
      {
        if (value == _number) return;
        _number = value;
        NotifyPropertyChanged("Number");
      }
    }

    /// <summary>
    /// Starts empty rather than null, so IsComplaint is false until a complaint text is set.
    /// </summary>
    private string _complaint = string.Empty;

    public string Complaint
    {
      get { return _complaint; }
      set
      {
        if (value == _complaint) return;
        _complaint = value;
        NotifyPropertyChanged("Complaint");
        // IsComplaint is computed from _complaint, so it must be announced together with Complaint
        // or views bound to it would show a stale value.
        NotifyPropertyChanged("IsComplaint");
      }
    }

    /// <summary>
    /// Whitespace counts as no complaint, e.g. "  " gives false.
    /// </summary>
    public bool IsComplaint
    {
      get { return !string.IsNullOrWhiteSpace(_complaint); }
    }

    public string Info
    {
      get { return _info; }
      set
      {
        if (value == _info) return;
        _info = value;
        NotifyPropertyChanged("Info");
        // HasInfo is computed from _info and is announced here for the same reason.
        NotifyPropertyChanged("HasInfo");
      }
    }

    public bool HasInfo
    {
      get { return !string.IsNullOrWhiteSpace(_info); }
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// With the default empty name, WPF treats the notification as a change of all properties.
    /// </summary>
    public void NotifyPropertyChanged(string propertyName = "")
    {
      // PropertyChanged is null when nothing has subscribed.
      if (PropertyChanged != null)
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
  }

  /// <summary>
  /// Manual mode because the command opens its own transaction group and transaction.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  class ProjectSettingsCmd : AnalysisCommand
  {
    protected override Result subExecute(
      ExternalCommandData revit,
      ref string message,
      ElementSet elements)
    {
      Document document = revit.Application.ActiveUIDocument.Document;
      // Stops before any database work when the main system path is rejected by CheckAndNotify.
      if (CheckAndNotify.IsInvalidPathName(
            BrareRio.Application.Instance.MainSystemPathName(document)))
        return Result.Failed;

      FeaxProjectCommonSettings projectSettings = new FeaxProjectCommonSettings();
      projectSettings.ReadFromDocument(document);
      // Captured before the dialog edits projectSettings, so the value afterwards can be compared
      // to detect an override change.
      string oldBrarerioWorkingDirectoryOverride
        = projectSettings.BrarerioWorkingDirectoryOverride;

      DesignCodeSelectionCtrlData designCodeSetting = new DesignCodeSelectionCtrlData();
      // Brings the active working database up to date before the design code is read from it.
      CDBaseIntegration.CheckAndUpdateActiveSdb(document, false);
      ICdb sdb = BrarerioDB.Instance(document)?.Work;
      if (sdb is null)
        throw new Exception("Unable to create working database");
      DesignCodeProvider dcp = DesignCodeProvider.Create(sdb);
      designCodeSetting.SelectedCountryCode = dcp.Country;
      // Keeps the starting country, or CountryUnknown when it isn't known, so any known selection
      // that differs later is treated as a switch.
      DesignCodeCountry oldDesignCodeCountryCode = designCodeSetting.IsCountryCodeKnown ?
                                                     designCodeSetting.SelectedCountryCode :
                                                     DesignCodeCountry.CountryUnknown;

      // show dialog
      ProjectSettingsDlg dlg = new ProjectSettingsDlg(projectSettings, designCodeSetting);

      RevitProcess.instance().setMainWindowAsOwner(dlg);
      WindowPlacingManager.Instance.Manage(dlg);
      if (dlg.ShowDialog() == true)
      {
        // only relevant for working data base:
        bool overridePathChanged = false;
        // When both are non-blank the paths are compared with the case-sensitive string.Compare,
        // so "C:\Work" and "c:\work" count as changed; otherwise a change means exactly one side
        // is blank, e.g. old blank and new "D:\Work" gives true, both blank gives false.
        if (!string.IsNullOrWhiteSpace(projectSettings.BrarerioWorkingDirectoryOverride) &&
            !string.IsNullOrWhiteSpace(oldBrarerioWorkingDirectoryOverride))
        {
          overridePathChanged =
            0 != string.Compare(projectSettings.BrarerioWorkingDirectoryOverride,
                                oldBrarerioWorkingDirectoryOverride);
        }
        else if (string.IsNullOrWhiteSpace(projectSettings.BrarerioWorkingDirectoryOverride) !=
                 string.IsNullOrWhiteSpace(oldBrarerioWorkingDirectoryOverride))
          overridePathChanged = true;

        // Everything stored below ends up as one undo item once Assimilate runs; if the group does
        // not start, nothing is stored.
        using (var tg = new TransactionGroup(document))
        {
          if (TransactionStatus.Started == tg.Start("Store Settings"))
          {
            // The working data is saved into the document and the database instance released
            // before the new path is written, and the project directory is cleaned up.
            if (overridePathChanged)
            {
              CDBaseIntegration.StoreSdbToCdbDataInDocument(document);
              BrarerioDB.ReleaseInstance(document);
              AnalysisDesignUtil.CleanUpProjectDirectory(document);
            }

            using (var trans = new Transaction(document))
            {
              if (TransactionStatus.Started == trans.Start("Store Common Settings"))
              {
                // Commits only when WriteToDocumentConditionally returns true, otherwise rolls the
                // transaction back.
                if (projectSettings.WriteToDocumentConditionally(document))
                  trans.Commit();
                else
                  trans.RollBack();
              }
            }

            // The earlier instance was released, so sdb has to be fetched again after the new path
            // is stored.
            if (overridePathChanged)
            {
              CDBaseIntegration.CheckAndUpdateActiveSdb(document, false);
              sdb = BrarerioDB.Instance(document)?.Work;
            }

            // A database without system info is initialized with the selected code without asking;
            // a failed initialization throws, which skips Assimilate.
            if (!CdbHelper.hasSystemInfoData(sdb))
            {
              dcp = DesignCodeProvider.Create(designCodeSetting.SelectedCountryCode);
              BrarerioCdbInitializer init = new BrarerioCdbInitializer(sdb);
              if (!init.Initialize(dcp, GravityDirectionEnum.AxisZ))
                throw new Exception("Failed to initialize BrareRio db");
            }
            else if (designCodeSetting.IsCountryCodeKnown &&
                     designCodeSetting.SelectedCountryCode != oldDesignCodeCountryCode)
            {
              // a dialog is shown, which asks whether the user really wants to switch the design code
              // if yes the country code is switched otherwise not
              // OK means delete all existing cdb data and reinitialize with new code!
              bool performTheDesignCodeSwitch =
                MessageBox.criticalwarning
                  .Invoke(String.Empty, "FEAX_PROJECT_DESIGN_CODE_CHANGE_WARNING");

              // Declining keeps the existing database data and code untouched.
              if (performTheDesignCodeSwitch)
              {
                CDBaseIntegration.RemoveCdbDataFromDocumentAndSdb(document);

                // update state of design items
                foreach (DesignItemBase item in AnalysisDesignManager.Instance.GetDesignItems())
                {
                  // Only items in Calculated state are changed; items in other states keep them.
                  if (item.CalculationState == DesignCalculationState.Calculated)
                    item.CalculationState = DesignCalculationState.CalculationOutOfDate;
                }

                // correct also on disk
                AnalysisDesignWorkflow.StoreAnalysisDesignManagerData(document);

                // reinitialize cdb
                if (sdb != null)
                {
                  DesignCodeProvider newDcp =
                    DesignCodeProvider.Create(designCodeSetting.SelectedCountryCode);
                  BrarerioCdbInitializer init = new BrarerioCdbInitializer(sdb);
                  init.Initialize(newDcp, GravityDirectionEnum.AxisZ);
                }
              }
            }

            // Merges the started transactions into one undo step.
            tg.Assimilate();
          }
        }

        // Runs after the group is closed, checking design states against the files for the new
        // path.
        if (overridePathChanged)
          AnalysisDesignWorkflow.UpdateAllDesignStatesByCheckingFiles(document);
      }

      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Handles only the common settings: no path check, no design-code data given to the dialog and
  /// no database initialization.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  class ProjectSettingsFEAXCmd : AnalysisCommand
  {
    protected override Result subExecute(
      ExternalCommandData revit,
      ref string message,
      ElementSet elements)
    {
      Document document = revit.Application.ActiveUIDocument.Document;

      FeaxProjectCommonSettings projectSettings = new FeaxProjectCommonSettings();
      projectSettings.ReadFromDocument(document);
      string oldBrarerioWorkingDirectoryOverride
        = projectSettings.BrarerioWorkingDirectoryOverride;

      // show dialog
      ProjectSettingsDlg dlg = new ProjectSettingsDlg(projectSettings, null);
      // Same ownership and placement handling as the other commands.
      RevitProcess.instance().setMainWindowAsOwner(dlg);
      WindowPlacingManager.Instance.Manage(dlg);
      if (dlg.ShowDialog() == true)
      {
        // only relevant for working data base:
        bool overridePathChanged = false;
        if (!string.IsNullOrWhiteSpace(projectSettings.BrarerioWorkingDirectoryOverride) &&
            !string.IsNullOrWhiteSpace(oldBrarerioWorkingDirectoryOverride))
        {
          overridePathChanged =
            0 != string.Compare(projectSettings.BrarerioWorkingDirectoryOverride,
                                oldBrarerioWorkingDirectoryOverride);
        }
        else if (string.IsNullOrWhiteSpace(projectSettings.BrarerioWorkingDirectoryOverride) !=
                 string.IsNullOrWhiteSpace(oldBrarerioWorkingDirectoryOverride))
          overridePathChanged = true;

        using (var tg = new TransactionGroup(document))
        {
          if (TransactionStatus.Started == tg.Start("Store Settings"))
          {
            if (overridePathChanged)
            {
              CDBaseIntegration.StoreSdbToCdbDataInDocument(document);
              BrarerioDB.ReleaseInstance(document);
              AnalysisDesignUtil.CleanUpProjectDirectory(document);
            }

            using (var trans = new Transaction(document))
            {
              if (TransactionStatus.Started == trans.Start("Store Common Settings"))
              {
                if (projectSettings.WriteToDocumentConditionally(document))
                  trans.Commit();
                else
                  trans.RollBack();
              }
            }
            // Assimilate is called here before the database is reactivated, unlike the first
            // command.
            tg.Assimilate();
          }

          // Runs whenever the path changed, even if the group did not start.
          if (overridePathChanged)
            CDBaseIntegration.CheckAndUpdateActiveSdb(document, false);
        }

        if (overridePathChanged)
          AnalysisDesignWorkflow.UpdateAllDesignStatesByCheckingFiles(document);
      }
      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Handles only the design code: the dialog gets no common settings, yet the settings read from
  /// the document are still written back conditionally.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  class ProjectSettingsRXACmd : AnalysisCommand
  {
    protected override Result subExecute(
      ExternalCommandData revit,
      ref string message,
      ElementSet elements)
    {
      Document document = revit.Application.ActiveUIDocument.Document;
      if (CheckAndNotify.IsInvalidPathName(
            BrareRio.Application.Instance.MainSystemPathName(document)))
        return Result.Failed;

      FeaxProjectCommonSettings projectSettings = new FeaxProjectCommonSettings();
      projectSettings.ReadFromDocument(document);

      DesignCodeSelectionCtrlData designCodeSetting = new DesignCodeSelectionCtrlData();
      CDBaseIntegration.CheckAndUpdateActiveSdb(document, false);
      ICdb sdb = BrarerioDB.Instance(document)?.Work;
      if (sdb is null)
        throw new Exception("Unable to create working database");
      DesignCodeProvider dcp = DesignCodeProvider.Create(sdb);
      designCodeSetting.SelectedCountryCode = dcp.Country;
      DesignCodeCountry oldDesignCodeCountryCode = designCodeSetting.IsCountryCodeKnown ?
                                                     designCodeSetting.SelectedCountryCode :
                                                     DesignCodeCountry.CountryUnknown;

      // show dialog
      ProjectSettingsDlg dlg = new ProjectSettingsDlg(null, designCodeSetting);

      RevitProcess.instance().setMainWindowAsOwner(dlg);
      WindowPlacingManager.Instance.Manage(dlg);
      if (dlg.ShowDialog() == true)
      {
        using (var tg = new TransactionGroup(document))
        {
          if (TransactionStatus.Started == tg.Start("Store Settings"))
          {
            using (var trans = new Transaction(document))
            {
              if (TransactionStatus.Started == trans.Start("Store Common Settings"))
              {
                if (projectSettings.WriteToDocumentConditionally(document))
                  trans.Commit();
                else
                  trans.RollBack();
              }
            }

            // Same initialize-or-switch logic as the first command, with no override path
            // handling.
            if (!CdbHelper.hasSystemInfoData(sdb))
            {
              dcp = DesignCodeProvider.Create(designCodeSetting.SelectedCountryCode);
              BrarerioCdbInitializer init = new BrarerioCdbInitializer(sdb);
              if (!init.Initialize(dcp, GravityDirectionEnum.AxisZ))
                throw new Exception("Failed to initialize BrareRio db");
            }
            else if (designCodeSetting.IsCountryCodeKnown &&
                     designCodeSetting.SelectedCountryCode != oldDesignCodeCountryCode)
            {
              // a dialog is shown, which asks whether the user really wants to switch the design code
              // if yes the country code is switched otherwise not
              // OK means delete all existing cdb data and reinitialize with new code!
              bool performTheDesignCodeSwitch =
                MessageBox.criticalwarning.Invoke(
                  String.Empty,
                  "FEAX_PROJECT_DESIGN_CODE_CHANGE_WARNING");

              if (performTheDesignCodeSwitch)
              {
                // Confirmed switch: stored database data is removed before the design items are
                // marked and the database reinitialized.
                CDBaseIntegration.RemoveCdbDataFromDocumentAndSdb(document);

                // update state of design items
                foreach (DesignItemBase item in AnalysisDesignManager.Instance.GetDesignItems())
                {
                  if (item.CalculationState == DesignCalculationState.Calculated)
                    item.CalculationState = DesignCalculationState.CalculationOutOfDate;
                }

                // correct also on disk
                AnalysisDesignWorkflow.StoreAnalysisDesignManagerData(document);

                // reinitialize cdb
                if (sdb != null)
                {
                  DesignCodeProvider newDcp =
                    DesignCodeProvider.Create(designCodeSetting.SelectedCountryCode);
                  BrarerioCdbInitializer init = new BrarerioCdbInitializer(sdb);
                  init.Initialize(newDcp, GravityDirectionEnum.AxisZ);
                }
              }
            }

            tg.Assimilate();
          }
        }
      }
      return Result.Succeeded;
    }
  }
}
