// Stand-in for the Revit API (Autodesk.Revit.DB.DefinitionFile): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>
  /// A shared parameter file: tab-separated text with a header line per record kind
  /// ("*GROUP ID NAME", "*PARAM GUID NAME DATATYPE DATACATEGORY GROUP VISIBLE DESCRIPTION USERMODIFIABLE")
  /// followed by the records ("GROUP ...", "PARAM ...").
  /// </summary>
  public class DefinitionFile
  {
    private DefinitionFile(string filename)
    {
      Filename = filename;
      Groups = new DefinitionGroups(this);
    }

    public string Filename { get; }
    public DefinitionGroups Groups { get; }
    /// <summary>
    /// Always true in this stub, unlike Revit, where the object stops being valid once it is
    /// disposed.
    /// </summary>
    public bool IsValidObject => true;

    private bool m_loading;

    /// <summary>Spec type ids for the data type names of the file.</summary>
    private static readonly Dictionary<string, ForgeTypeId> s_dataTypes = new Dictionary<string, ForgeTypeId>(StringComparer.OrdinalIgnoreCase)
    {
      { "TEXT", SpecTypeId.String.Text },
      { "URL", SpecTypeId.String.Text },
      { "INTEGER", SpecTypeId.Int.Integer },
      { "YESNO", SpecTypeId.Boolean.YesNo },
      { "NUMBER", SpecTypeId.Number },
      { "LENGTH", SpecTypeId.Length },
      { "AREA", SpecTypeId.Area },
      { "VOLUME", SpecTypeId.Volume },
      { "ANGLE", SpecTypeId.Angle },
      { "FORCE", SpecTypeId.Force },
      { "MOMENT", SpecTypeId.Moment },
      { "MATERIAL", new ForgeTypeId("spec:reference.material") },
    };

    internal static DefinitionFile Open(string filename)
    {
      if (string.IsNullOrEmpty(filename) || !System.IO.File.Exists(filename))
        return null;
      var file = new DefinitionFile(filename) { m_loading = true };
      var headers = new Dictionary<string, string[]>();
      var groups = new Dictionary<int, DefinitionGroup>();
      var parameters = new List<Dictionary<string, string>>();
      foreach (string raw in System.IO.File.ReadAllLines(filename))
      {
        string line = raw.TrimEnd('\r');
        if (line.Length == 0 || line.StartsWith("#"))
          continue;
        string[] cells = line.Split('\t');
        if (cells[0].StartsWith("*"))
        {
          headers[cells[0].Substring(1)] = cells;
          continue;
        }
        if (!headers.TryGetValue(cells[0], out string[] header))
          continue;
        var record = new Dictionary<string, string>();
        for (int i = 1; i < header.Length && i < cells.Length; i++)
          record[header[i]] = cells[i];
        if (cells[0] == "GROUP")
        {
          var group = new DefinitionGroup(record["NAME"], int.Parse(record["ID"]), file);
          groups[group.Id] = group;
          file.Groups.Add(group);
        }
        else if (cells[0] == "PARAM")
          parameters.Add(record);
      }
      foreach (var record in parameters)
      {
        if (!groups.TryGetValue(int.Parse(record["GROUP"]), out DefinitionGroup group))
          continue;
        // A DATATYPE name that s_dataTypes lacks is read here as text, and Save then writes it
        // back as TEXT; Revit itself knows many more spec types and keeps them.
        s_dataTypes.TryGetValue(record.TryGetValue("DATATYPE", out string type) ? type : "TEXT", out ForgeTypeId dataType);
        var definition = new ExternalDefinition(record["NAME"], dataType ?? SpecTypeId.String.Text, new Guid(record["GUID"]), group)
        {
          Description = record.TryGetValue("DESCRIPTION", out string description) ? description : "",
          Visible = !record.TryGetValue("VISIBLE", out string visible) || visible != "0",
          UserModifiable = !record.TryGetValue("USERMODIFIABLE", out string modifiable) || modifiable != "0"
        };
        group.Definitions.Add(definition);
      }
      file.m_loading = false;
      return file;
    }

    /// <summary>Writes the groups and definitions back to the file.</summary>
    internal void Save()
    {
      if (m_loading || string.IsNullOrEmpty(Filename))
        return;
      var lines = new List<string>
      {
        "*META\tVERSION\tMINVERSION",
        "META\t2\t1",
        "*GROUP\tID\tNAME"
      };
      foreach (DefinitionGroup group in Groups)
        lines.Add("GROUP\t" + group.Id + "\t" + group.Name);
      lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
      foreach (DefinitionGroup group in Groups)
        foreach (ExternalDefinition definition in group.Definitions.OfType<ExternalDefinition>())
        {
          string type = s_dataTypes.FirstOrDefault(p => p.Value == definition.GetDataType()).Key ?? "TEXT";
          lines.Add(string.Join("\t", "PARAM", definition.GUID.ToString(), definition.Name, type, "", group.Id.ToString(),
            definition.Visible ? "1" : "0", definition.Description, definition.UserModifiable ? "1" : "0"));
        }
      System.IO.File.WriteAllLines(Filename, lines);
    }
  }
}
