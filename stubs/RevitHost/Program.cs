// Part of the CAD host stand-in (RevitHost): the command line.
using System;
using System.IO;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// RevitHost.exe &lt;model&gt; list [--addins &lt;folder&gt;]
    /// RevitHost.exe &lt;model&gt; run &lt;command class&gt; [--addins &lt;folder&gt;]
    /// The add-ins folder holds the .addin manifests; it is this program's folder unless given.
    /// Exit code: 0 when the command succeeded (or the list was written), 1 when it failed or was
    /// cancelled, 2 on a usage or host error.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            int addins = Array.IndexOf(args, "--addins");
            if (addins >= 0)
            {
                if (addins + 1 >= args.Length)
                    return usage();
                folder = args[addins + 1];
                var rest = new string[args.Length - 2];
                Array.Copy(args, 0, rest, 0, addins);
                Array.Copy(args, addins + 2, rest, addins, args.Length - addins - 2);
                args = rest;
            }
            if (args.Length < 2 || (args[1] == "list" && args.Length != 2) || (args[1] == "run" && args.Length != 3) || (args[1] != "list" && args[1] != "run"))
                return usage();

            var host = new Host(Console.Out);
            try
            {
                host.StartAddIns(folder);
                host.OpenModel(args[0]);
                int code = 0;
                if (args[1] == "list")
                    host.List();
                else
                    code = host.Run(args[2]) == Result.Succeeded ? 0 : 1;
                return code;
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException)
            {
                Console.Error.WriteLine("RevitHost: " + e.Message);
                return 2;
            }
            finally
            {
                host.Close();
            }
        }

        private static int usage()
        {
            Console.Error.WriteLine("usage: RevitHost.exe <model> list [--addins <folder>]");
            Console.Error.WriteLine("       RevitHost.exe <model> run <command class> [--addins <folder>]");
            return 2;
        }
    }
}
