// Stand-in for the Revit API (Autodesk.Revit.DB.SubTransaction): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A nested step inside an open transaction; RollBack undoes its changes only.</summary>
  public class SubTransaction : IDisposable
  {
    private readonly Document m_document;
    private int m_undoMark;
    private TransactionStatus m_status = TransactionStatus.Uninitialized;

    public SubTransaction(Document document) { m_document = document ?? throw new ArgumentNullException(nameof(document)); }

    public TransactionStatus Start()
    {
      if (!m_document.IsModifiable)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("A sub-transaction needs an open transaction.");
      // This Start does not check its own status, so a second Start on a started sub-transaction
      // only moves its undo mark, whereas Revit throws InvalidOperationException for that.
      m_undoMark = m_document.UndoMark;
      m_status = TransactionStatus.Started;
      return m_status;
    }

    public TransactionStatus GetStatus() => m_status;
    public bool HasStarted() => m_status == TransactionStatus.Started;

    public TransactionStatus Commit()
    {
      if (m_status != TransactionStatus.Started)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The sub-transaction has not been started.");
      m_status = TransactionStatus.Committed;
      return m_status;
    }

    public TransactionStatus RollBack()
    {
      if (m_status != TransactionStatus.Started)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The sub-transaction has not been started.");
      m_document.UndoTo(m_undoMark);
      m_status = TransactionStatus.RolledBack;
      return m_status;
    }

    public void Dispose()
    {
      if (m_status == TransactionStatus.Started)
        RollBack();
    }
  }
}
