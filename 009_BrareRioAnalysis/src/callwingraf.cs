/*
 * Opens the analysis result viewer wingraf.exe for the current system, which is read from the
 * active Revit application. The result file is derived from the system's full name by swapping the
 * extension. A .gra file takes precedence over the .cdb, but the .cdb must exist either way. A
 * missing .cdb is the only failure here that the user is told about.
 */
using System;
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
  [Transaction(TransactionMode.ReadOnly)]
  public class CallWinGraf : 
    AnalysisCommand
  {
    override protected Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
    {
      // Only lanuch result display if result cdb file exists
      var fullname = SubsystemIntegration.GetCurrentSystemFullname(cmdData.Application);
      if (String.IsNullOrWhiteSpace(fullname))
      {
        return Result.Failed;
      }

      // For a full name such as C:\p\sys.xyz this checks C:\p\sys.cdb.
      var cdb_filename = System.IO.Path.ChangeExtension(fullname, "cdb");
      if (!System.IO.File.Exists(cdb_filename))
      {
        MessageBox.notification("STR_INFORMATION", "WARNING_MISSING_CDB_WITH_ANALYSIS_SYSTEM");
        return Result.Failed;
      }

      // maybe there's already a created gra-file, if so display this one
      var gra_filename = System.IO.Path.ChangeExtension(fullname, "gra");
      // A .gra is used only after the .cdb check has passed, so a .gra alone never launches the
      // viewer.
      if (System.IO.File.Exists(gra_filename))
      {
        cdb_filename = gra_filename;
      }
  
      var winrgaf_exe_pathname = Plugin.instance().GetAnalysisExecutablePath();

      var helper = new ProcessHelper(winrgaf_exe_pathname);
      Process wingraf_proc = helper.createProcess("wingraf.exe", cdb_filename);
      if (wingraf_proc == null)
      {
        return Result.Failed;
      }

      {
        var wingraf_start_ok = wingraf_proc.Start();
        if (wingraf_start_ok == false)
        {
          return Result.Failed;
        }
      }

      return Result.Succeeded;
    }

  }
}
