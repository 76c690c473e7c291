// Stand-in for the Revit API (Autodesk.Revit.DB.Definitions): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>The definitions of one group of a shared parameter file.</summary>
  public class Definitions : IEnumerable<Definition>
  {
    private readonly List<Definition> m_items = new List<Definition>();
    private readonly DefinitionGroup m_group;

    internal Definitions(DefinitionGroup group) { m_group = group; }

    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;
    public Definition get_Item(string name) => m_items.FirstOrDefault(d => d.Name == name);
    public bool Contains(Definition definition) => m_items.Contains(definition);

    public Definition Create(ExternalDefinitionCreationOptions options)
    {
      var definition = new ExternalDefinition(options.Name, options.DataType, options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID, m_group)
      {
        Description = options.Description,
        Visible = options.Visible,
        UserModifiable = options.UserModifiable
      };
      m_items.Add(definition);
      m_group.File?.Save();
      return definition;
    }

    internal void Add(Definition definition) => m_items.Add(definition);

    public IEnumerator<Definition> GetEnumerator() => m_items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_items.GetEnumerator();
  }
}
