// Part of the CAD host stand-in (RevitHost): reads the add-ins' .addin manifests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RevitHost
{
    /// <summary>One AddIn entry of a manifest: an application or a command.</summary>
    public class AddInEntry
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string Assembly { get; set; }
        public string FullClassName { get; set; }
        public Guid AddInId { get; set; }
        public string VendorId { get; set; }
        public string ManifestPath { get; set; }

        public bool IsApplication => string.Equals(Type, "Application", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// An entry of Type DBApplication is neither an application nor a command here, so it is
        /// never started, unlike in Revit.
        /// </summary>
        public bool IsCommand => string.Equals(Type, "Command", StringComparison.OrdinalIgnoreCase);

        /// <summary>The assembly path: a relative path is taken from the manifest's folder.</summary>
        public string AssemblyPath => Path.IsPathRooted(Assembly) ? Assembly : Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ManifestPath), Assembly));
    }

    /// <summary>Reads the RevitAddIns/AddIn entries of the .addin files in a folder.</summary>
    public static class AddInManifest
    {
        public static List<AddInEntry> ReadFolder(string folder)
        {
            var entries = new List<AddInEntry>();
            foreach (string file in Directory.GetFiles(folder, "*.addin").OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase))
                entries.AddRange(Read(file));
            return entries;
        }

        public static List<AddInEntry> Read(string file)
        {
            XDocument xml = XDocument.Load(file);
            if (xml.Root == null || xml.Root.Name.LocalName != "RevitAddIns")
                throw new FormatException(file + ": the root element is not RevitAddIns.");
            return xml.Root.Elements().Where(e => e.Name.LocalName == "AddIn").Select(e => new AddInEntry
            {
                Type = (string)e.Attribute("Type"),
                Name = child(e, "Name"),
                Text = child(e, "Text"),
                Assembly = child(e, "Assembly"),
                FullClassName = child(e, "FullClassName"),
                AddInId = Guid.TryParse(child(e, "AddInId") ?? child(e, "ClientId"), out Guid id) ? id : Guid.Empty,
                VendorId = child(e, "VendorId"),
                ManifestPath = Path.GetFullPath(file),
            }).ToList();
        }

        private static string child(XElement element, string name)
        {
            return element.Elements().FirstOrDefault(c => c.Name.LocalName == name)?.Value.Trim();
        }
    }
}
