// Stand-in for the Revit API (Autodesk.Revit.DB.UpdaterData): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>What an updater is told about a change of a document.</summary>
  public class UpdaterData
  {
    private readonly Document m_document;
    private readonly ICollection<ElementId> m_added;
    private readonly ICollection<ElementId> m_modified;
    private readonly ICollection<ElementId> m_deleted;

    public UpdaterData(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
    {
      m_document = document;
      m_added = added ?? new List<ElementId>();
      m_modified = modified ?? new List<ElementId>();
      m_deleted = deleted ?? new List<ElementId>();
    }

    public Document GetDocument() => m_document;
    public ICollection<ElementId> GetAddedElementIds() => m_added.ToList();
    public ICollection<ElementId> GetModifiedElementIds() => m_modified.ToList();
    public ICollection<ElementId> GetDeletedElementIds() => m_deleted.ToList();
  }
}
