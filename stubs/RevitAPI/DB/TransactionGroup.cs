// Stand-in for the Revit API (Autodesk.Revit.DB.TransactionGroup): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>
  /// Groups transactions: Assimilate keeps what they did as one, RollBack undoes everything done
  /// in the document since Start.
  /// </summary>
  public class TransactionGroup : IDisposable
  {
    private readonly Document m_document;
    private int m_undoMark;
    private TransactionStatus m_status = TransactionStatus.Uninitialized;

    /// <summary>
    /// A null document throws System.ArgumentNullException in this stub, while Revit throws
    /// Autodesk.Revit.Exceptions.ArgumentNullException, so a catch for the Revit type will not see
    /// it.
    /// </summary>
    public TransactionGroup(Document document) { m_document = document ?? throw new ArgumentNullException(nameof(document)); }
    public TransactionGroup(Document document, string name) : this(document) { m_name = name; }

    private string m_name;

    /// <summary>
    /// Always true in this stub, even after Dispose, while in Revit a disposed group reports false.
    /// </summary>
    public bool IsValidObject => true;

    public TransactionStatus Start() => Start(m_name);

    public TransactionStatus Start(string name)
    {
      if (m_status == TransactionStatus.Started)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction group has already been started.");
      if (m_document.IsModifiable)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction group cannot start while a transaction is open.");
      m_name = name;
      m_undoMark = m_document.UndoMark;
      m_document.OpenGroups++;
      m_status = TransactionStatus.Started;
      return m_status;
    }

    public string GetName() => m_name;
    public void SetName(string name) { m_name = name; }
    public TransactionStatus GetStatus() => m_status;
    public bool HasStarted() => m_status == TransactionStatus.Started;

    public TransactionStatus Assimilate() { end(TransactionStatus.Committed); m_document.RaiseDocumentChanged(m_undoMark, m_name); return m_status; }
    public TransactionStatus Commit() => end(TransactionStatus.Committed);

    public TransactionStatus RollBack()
    {
      if (m_status != TransactionStatus.Started)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction group has not been started.");
      m_document.UndoTo(m_undoMark);
      return end(TransactionStatus.RolledBack);
    }

    private TransactionStatus end(TransactionStatus status)
    {
      if (m_status != TransactionStatus.Started)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction group has not been started.");
      if (m_document.IsModifiable)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction inside the group is still open.");
      m_document.OpenGroups--;
      m_status = status;
      return m_status;
    }

    public void Dispose()
    {
      if (m_status == TransactionStatus.Started && !m_document.IsModifiable)
        RollBack();
    }
  }
}
