/*
 * Locates the .dat file stored beside the main system database file and starts ted.exe on it as a
 * separate process. The command stops with Failed at the first missing piece: an invalid path
 * name, no .dat file, no process object, or a start that returns false. Success means only that
 * the process started, since nothing waits for it to exit.
 */
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
  [Transaction(TransactionMode.ReadOnly)]
  public class CallTeddy
    :
    NoLicCommand
  {
    override protected Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
    {
      var cdb_pathname = Application.Instance.MainSystemPathName(RevitDocument);
      if (CheckAndNotify.IsInvalidPathName(cdb_pathname))
      {
        return Result.Failed;
      }

      // The .dat name reuses the database file's base name in the same folder, so C:\p\model.cdb
      // leads to C:\p\model.dat.
      var dat_filename = System.IO.Path.GetFileNameWithoutExtension(cdb_pathname) + ".dat";
      var dat_pathname = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(cdb_pathname), dat_filename);

      if (!System.IO.File.Exists(dat_pathname))
      {
        return Result.Failed;
      }

      var ted_exe_pathname = Plugin.instance().GetAnalysisExecutablePath();

      var helper = new ProcessHelper(ted_exe_pathname);
      // The extra argument passes the executable path in quotes after a /S switch.
      Process ted_proc = helper.createProcess("ted.exe", dat_pathname, " /S\"" + ted_exe_pathname + "\"");
      if (ted_proc == null)
      {
        return Result.Failed;
      }

      {
        var ted_start_ok = ted_proc.Start();
        if (ted_start_ok == false)
        {
          return Result.Failed;
        }
      }

      return Result.Succeeded;
    }

  }
}
