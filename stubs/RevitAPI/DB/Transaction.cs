// Stand-in for the Revit API (Autodesk.Revit.DB.Transaction): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>
  /// Opens the document for changes; RollBack undoes every change made since Start.
  /// </summary>
  public class Transaction : IDisposable
  {
    private readonly Document m_document;
    private string m_name;
    private int m_undoMark;
    private TransactionStatus m_status = TransactionStatus.Uninitialized;

    public Transaction(Document document) { m_document = document ?? throw new ArgumentNullException(nameof(document)); }
    public Transaction(Document document, string name) : this(document) { m_name = name; }

    public bool IsValidObject => true;

    public TransactionStatus Start() => Start(m_name);

    public TransactionStatus Start(string name)
    {
      if (string.IsNullOrEmpty(name))
        throw new Autodesk.Revit.Exceptions.ArgumentException("A transaction needs a name.");
      if (m_document.IsReadOnly)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is read-only.");
      if (m_document.IsModifiable)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("Another transaction is already open.");
      m_name = name;
      m_undoMark = m_document.UndoMark;
      m_document.OpenTransactions++;
      m_status = TransactionStatus.Started;
      return m_status;
    }

    public string GetName() => m_name;
    public void SetName(string name) { m_name = name; }
    public TransactionStatus GetStatus() => m_status;
    public bool HasStarted() => m_status == TransactionStatus.Started;

    private FailureHandlingOptions m_failureHandlingOptions = new FailureHandlingOptions();
    public FailureHandlingOptions GetFailureHandlingOptions() => m_failureHandlingOptions;
    public void SetFailureHandlingOptions(FailureHandlingOptions options) { m_failureHandlingOptions = options; }

    /// <summary>
    /// This Commit always reports Committed and never reads the failure handling options stored
    /// above, whereas Revit's Commit runs failure processing under those options and can return
    /// RolledBack or Pending instead.
    /// </summary>
    public TransactionStatus Commit()
    {
      if (m_status != TransactionStatus.Started)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
      m_document.OpenTransactions--;
      m_status = TransactionStatus.Committed;
      m_document.RaiseDocumentChanged(m_undoMark, m_name);
      return m_status;
    }

    public TransactionStatus RollBack()
    {
      if (m_status != TransactionStatus.Started)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
      m_document.UndoTo(m_undoMark);
      m_document.OpenTransactions--;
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
