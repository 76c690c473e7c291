// Stand-in for the Revit API (Autodesk.Revit.DB.Events.DocumentChangedEventArgs): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Events
{
    /// <summary>What a committed, undone or redone transaction changed.</summary>
    public class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document m_document;
        private readonly ICollection<ElementId> m_added;
        private readonly ICollection<ElementId> m_modified;
        private readonly ICollection<ElementId> m_deleted;

        /// <summary>
        /// Revit creates these arguments itself and offers no public constructor; this stub's
        /// constructor lets tests raise the event, and it takes null collections as empty.
        /// </summary>
        public DocumentChangedEventArgs(Document document, UndoOperation operation, IList<string> transactionNames,
            ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
        {
            m_document = document;
            Operation = operation;
            m_transactionNames = transactionNames ?? new List<string>();
            m_added = added ?? new List<ElementId>();
            m_modified = modified ?? new List<ElementId>();
            m_deleted = deleted ?? new List<ElementId>();
        }

        private readonly IList<string> m_transactionNames;

        public UndoOperation Operation { get; }

        public Document GetDocument() => m_document;

        public ICollection<ElementId> GetAddedElementIds() => new List<ElementId>(m_added);

        /// <summary>The added elements that pass the filter.</summary>
        public ICollection<ElementId> GetAddedElementIds(ElementFilter filter)
        {
            var ids = new List<ElementId>();
            foreach (ElementId id in m_added)
                if (filter.PassesFilter(m_document, id))
                    ids.Add(id);
            return ids;
        }

        public ICollection<ElementId> GetModifiedElementIds() => new List<ElementId>(m_modified);

        public ICollection<ElementId> GetDeletedElementIds() => new List<ElementId>(m_deleted);
    }
}
