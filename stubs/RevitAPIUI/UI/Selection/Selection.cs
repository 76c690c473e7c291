// Stand-in for the Revit API (Autodesk.Revit.UI.Selection.Selection): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
  /// <summary>
  /// The selection of a document's window. There is no user to pick: the picks are answered from
  /// PickQueue (set by the host or a test), else they are cancelled as a user would by Esc.
  /// </summary>
  public class Selection
  {
    private List<ElementId> m_ids = new List<ElementId>();

    /// <summary>The answers to the next picks, in order.</summary>
    public Queue<Reference> PickQueue { get; } = new Queue<Reference>();

    public ICollection<ElementId> GetElementIds() => m_ids.ToList();
    public void SetElementIds(ICollection<ElementId> elementIds) => m_ids = elementIds.ToList();

    public Reference PickObject(ObjectType objectType) => next();
    public Reference PickObject(ObjectType objectType, string statusPrompt) => next();
    public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => next();
    public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) => next();

    public IList<Reference> PickObjects(ObjectType objectType)
    {
      var picked = PickQueue.ToList();
      PickQueue.Clear();
      if (picked.Count == 0)
        throw new Autodesk.Revit.Exceptions.OperationCanceledException("The pick was cancelled.");
      return picked;
    }

    public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt) => PickObjects(objectType);
    public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) => PickObjects(objectType);

    private Reference next()
    {
      if (PickQueue.Count == 0)
        throw new Autodesk.Revit.Exceptions.OperationCanceledException("The pick was cancelled.");
      return PickQueue.Dequeue();
    }
  }
}
