// Stand-in for the Revit API (Autodesk.Revit.DB.BindingMap): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>The parameters a document binds to categories, keyed by their definition.</summary>
  public class BindingMap : IEnumerable<Binding>
  {
    private readonly Document m_document;
    private readonly List<KeyValuePair<Definition, Binding>> m_items = new List<KeyValuePair<Definition, Binding>>();

    internal BindingMap(Document document) { m_document = document; }

    public int Size => m_items.Count;
    public bool IsEmpty => m_items.Count == 0;

    private int indexOf(Definition key) => m_items.FindIndex(p => p.Key == key || (key != null && p.Key.Name == key.Name));

    public bool Contains(Definition key) => indexOf(key) >= 0;

    public Binding get_Item(Definition key)
    {
      int index = indexOf(key);
      return index < 0 ? null : m_items[index].Value;
    }

    public bool Insert(Definition key, Binding item) => Insert(key, item, BuiltInParameterGroup.INVALID);

    /// <summary>False when a parameter of that name is already bound.</summary>
    public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
    {
      if (key == null || item == null)
        throw new Autodesk.Revit.Exceptions.ArgumentNullException();
      m_document.CheckModifiable();
      if (Contains(key))
        return false;
      Definition internalDefinition = key is ExternalDefinition external ? new InternalDefinition(external) : key;
      if (parameterGroup != BuiltInParameterGroup.INVALID)
        internalDefinition.ParameterGroup = parameterGroup;
      var entry = new KeyValuePair<Definition, Binding>(internalDefinition, item);
      m_items.Add(entry);
      m_document.RecordUndo(() => m_items.Remove(entry));
      // A shared parameter gets its element in the document; the element's id is the definition's id.
      if (key is ExternalDefinition shared)
        ((InternalDefinition)internalDefinition).Id = SharedParameterElement.Lookup(m_document, shared.GUID)?.Id ?? m_document.AddElement(new SharedParameterElement((InternalDefinition)internalDefinition, shared.GUID));
      return true;
    }

    public bool Remove(Definition key)
    {
      int index = indexOf(key);
      if (index < 0)
        return false;
      m_document.CheckModifiable();
      var previous = m_items[index];
      m_items.RemoveAt(index);
      if (previous.Key is InternalDefinition internalDefinition)
        internalDefinition.IsValidObject = false;
      m_document.RecordUndo(() => { m_items.Insert(index, previous); if (previous.Key is InternalDefinition d) d.IsValidObject = true; });
      return true;
    }

    public void Clear() => m_items.Clear();

    public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(m_items);

    /// <summary>The bound definitions that apply to the element: instance bindings to elements, type bindings to element types.</summary>
    internal IEnumerable<Definition> DefinitionsFor(Element element)
    {
      bool isType = element is ElementType;
      foreach (var pair in m_items)
      {
        var binding = pair.Value as ElementBinding;
        if (binding == null || (binding is TypeBinding) != isType)
          continue;
        if (binding.Categories.Cast<Category>().Any(c => c.Id == element.Category.Id))
          yield return pair.Key;
      }
    }

    public IEnumerator<Binding> GetEnumerator() => m_items.Select(p => p.Value).GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
