// Stand-in for the Revit API (Autodesk.Revit.DB.DefinitionGroups): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class DefinitionGroups : IEnumerable<DefinitionGroup>
  {
    private readonly List<DefinitionGroup> m_items = new List<DefinitionGroup>();
    private readonly DefinitionFile m_file;

    internal DefinitionGroups(DefinitionFile file) { m_file = file; }

    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;
    public DefinitionGroup get_Item(string name) => m_items.FirstOrDefault(g => g.Name == name);

    public DefinitionGroup Create(string name)
    {
      var group = new DefinitionGroup(name, m_items.Count == 0 ? 1 : m_items.Max(g => g.Id) + 1, m_file);
      m_items.Add(group);
      m_file?.Save();
      return group;
    }

    internal void Add(DefinitionGroup group) => m_items.Add(group);

    public IEnumerator<DefinitionGroup> GetEnumerator() => m_items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_items.GetEnumerator();
  }
}
