// Stand-in for the Revit API (Autodesk.Revit.DB.Parameter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A value of an element, described by its definition.</summary>
  public class Parameter
  {
    private object m_value;

    public Parameter(Element element, Definition definition)
    {
      Element = element;
      Definition = definition ?? throw new ArgumentNullException(nameof(definition));
    }

    public Element Element { get; }
    public Definition Definition { get; }
    public StorageType StorageType => Definition.StorageType;
    public bool IsReadOnly { get; set; }
    public bool HasValue => m_value != null;
    public bool IsShared => Definition is ExternalDefinition || (Definition as InternalDefinition)?.SharedGuid != null;
    public Guid GUID
    {
      get
      {
        if (Definition is ExternalDefinition external)
          return external.GUID;
        Guid? guid = (Definition as InternalDefinition)?.SharedGuid;
        if (guid == null)
          throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is not shared.");
        return guid.Value;
      }
    }
    public ElementId Id => (Definition as InternalDefinition)?.Id ?? ElementId.InvalidElementId;
    public bool IsValidObject => true;
    public bool UserModifiable => !IsReadOnly;

    public string AsString() => StorageType == StorageType.String ? (string)m_value : null;
    public int AsInteger() => StorageType == StorageType.Integer && m_value != null ? (int)m_value : 0;
    public double AsDouble() => StorageType == StorageType.Double && m_value != null ? (double)m_value : 0.0;
    public ElementId AsElementId() => StorageType == StorageType.ElementId ? (m_value as ElementId ?? ElementId.InvalidElementId) : ElementId.InvalidElementId;

    public string AsValueString()
    {
      switch (StorageType)
      {
        case StorageType.String: return AsString();
        case StorageType.Integer: return HasValue ? AsInteger().ToString(System.Globalization.CultureInfo.InvariantCulture) : null;
        case StorageType.Double: return HasValue ? AsDouble().ToString(System.Globalization.CultureInfo.InvariantCulture) : null;
        case StorageType.ElementId:
          Element element = Element?.Document?.GetElement(AsElementId());
          return element != null ? element.Name : (HasValue ? AsElementId().ToString() : null);
        default: return null;
      }
    }

    public bool Set(string value) => StorageType == StorageType.String && SetValue(value);
    public bool Set(int value) => StorageType == StorageType.Integer && SetValue(value);
    public bool Set(double value) => StorageType == StorageType.Double && SetValue(value);
    public bool Set(ElementId value) => StorageType == StorageType.ElementId && SetValue(value);

    /// <summary>Stores the value without type dispatch; the stand-in uses it to fill models.</summary>
    public bool SetValue(object value)
    {
      if (IsReadOnly)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is read-only.");
      object previous = m_value;
      m_value = value;
      Element?.Document?.RecordUndo(() => m_value = previous, Element.Id);
      return true;
    }
  }
}
