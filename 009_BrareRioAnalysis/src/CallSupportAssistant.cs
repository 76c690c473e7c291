/*
 * Starts the support assistant from a fixed install folder and hands it a JSON file. The file
 * names the current system file, the application log file and the location of the calling
 * assembly. The JSON is assembled by hand with a StringBuilder, written to a fixed name in the
 * temp folder, and passed through --cli-input-json. If the executable is missing, the user is
 * notified and the command returns Failed; otherwise it returns once the process starts, without
 * waiting.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Carries the three values written into the JSON; the property names match the JSON keys
    /// written below.
    /// </summary>
    public class SupportAssistantProgramOptions
    {
        public string main_filename { get; set; }
        public List<string> additional_files { get; set; }
        public string calling_program_filename { get; set; }
    }

    /// <summary>
    /// Calls the Support Assistant from Design
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.ReadOnly)]
    public class CallSupportAssistant : NoLicCommand
    {
        protected override Autodesk.Revit.UI.Result subExecute(Autodesk.Revit.UI.ExternalCommandData cmdData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            string sofilic_exe_dir = Plugin.instance().GetAnalysisExecutablePath();
            string sofportal_dir = @"C:\Program Files\BrareRio\common\BrareRio Application Manager (SAM)";
            string exe_path = Path.Combine(sofportal_dir, "supportassistant.exe");
            // The install folder is fixed, so a different install location reports the assistant
            // as unavailable.
            if(!File.Exists(exe_path))
            {
                MessageBox.notification("", "The BrareRio Support Assistant is not available.");
                return Autodesk.Revit.UI.Result.Failed;
            }

            string model_fn = SubsystemIntegration.GetCurrentSystemFullname(cmdData.Application);
            if (string.IsNullOrWhiteSpace(model_fn))
            {
                model_fn = BrareRio.Application.Instance.MainSystemPathName();
            }

            // Returns the assembly of the method that called subExecute, which is not necessarily
            // this assembly.
            var caller = Assembly.GetCallingAssembly();
            var options = new SupportAssistantProgramOptions();
            options.main_filename = model_fn;
            options.additional_files = new List<string>();
            // The list always has exactly one entry here, so First() below has an element to read.
            options.additional_files.Add(BrareRio.Application.Instance.LogFilePath);
            options.calling_program_filename = caller.Location;

            // write JSON configuration file
            string maskDirectorySeparator(string filepath)
            {
                // Only backslashes are doubled, e.g. C:\work\a.log becomes C:\\work\\a.log, so the
                // path reads back unchanged from a JSON string.
                return filepath.Replace(@"\", @"\\");
            }
            string json_key_template = "\"{0}\": ";
            string json_string_template = "\"{0}\"";
            StringBuilder json_sb = new StringBuilder(1024);
            json_sb.AppendLine("{");
            json_sb.Indent(1).AppendFormat(json_key_template, "main_filename");
            json_sb.AppendFormat(json_string_template, maskDirectorySeparator(options.main_filename)).AppendLine(",");
            json_sb.Indent(1).AppendFormat(json_key_template, "additional_files").AppendLine("[");
            // The first path is written without a comma, and each later one is preceded by ",", so
            // the array never ends with a trailing comma. Two files give "a", newline, "b".
            json_sb.Indent(2).AppendFormat(json_string_template, maskDirectorySeparator(options.additional_files.First()));
            foreach (string add_filepath in options.additional_files.Skip(1))
            {
                json_sb.AppendLine(",").Indent(2).AppendFormat(json_string_template, maskDirectorySeparator(add_filepath));
            }
            // Ends the last array line before the closing bracket.
            json_sb.AppendLine();
            json_sb.Indent(1).AppendLine("],");
            json_sb.Indent(1).AppendFormat(json_key_template, "calling_program_filename");
            json_sb.AppendFormat(json_string_template, maskDirectorySeparator(options.calling_program_filename)).AppendLine();
            json_sb.AppendLine("}");
            // The name is fixed, so each run overwrites the file from the previous call.
            string cmd_arg_json_path = Path.Combine(Path.GetTempPath(), @"supportassistant_cmd_args.json");
            File.WriteAllText(cmd_arg_json_path, json_sb.ToString());
            // Quotes keep a temp path with spaces as one argument, e.g. --cli-input-json
            // "C:\Temp\supportassistant_cmd_args.json".
            string cmd_args = string.Format("--cli-input-json \"{0}\"", cmd_arg_json_path);

            var start_info = new ProcessStartInfo
            {
                FileName = exe_path,
                Arguments = cmd_args,
                WorkingDirectory = Path.GetDirectoryName(cmd_arg_json_path),
                UseShellExecute = false
            };

            Process process = new Process
            {
                StartInfo = start_info,
            };
            if (process == null)
            {
                return Autodesk.Revit.UI.Result.Failed;
            }
            // Process.Start returns false when no new process was started, which is reported as
            // Failed.
            bool started = process.Start();
            if (started == false)
                return Autodesk.Revit.UI.Result.Failed;

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
