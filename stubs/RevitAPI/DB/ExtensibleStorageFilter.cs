// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorageFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Passes the elements holding an entity of the schema.</summary>
  public class ExtensibleStorageFilter : ElementQuickFilter
  {
    private readonly Guid m_schemaGuid;
    public ExtensibleStorageFilter(Guid schemaGuid) : this(schemaGuid, false) { }
    public ExtensibleStorageFilter(Guid schemaGuid, bool inverted) : base(inverted) { m_schemaGuid = schemaGuid; }
    internal override bool Passes(Element element) => element.GetEntitySchemaGuids().Contains(m_schemaGuid);
  }
}
