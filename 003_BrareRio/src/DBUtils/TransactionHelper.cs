/*
 * Wraps Revit transaction objects with logging. TransactionHelper starts and assimilates
 * transaction groups, returning null or the failing status instead of throwing when the document
 * is read-only or already inside a transaction. The Transaction class holds either a Revit
 * Transaction or, when the document already has an open transaction, a SubTransaction. commit and
 * rollBack go to whichever one start created. Callers call start before commit or rollBack, then
 * dispose the wrapper to release the Revit object.
 */
using System;

using Autodesk.Revit.DB;


namespace BrareRio.DBUtils
{
  public static class TransactionHelper
  {
    public static TransactionGroup createAndStartTransactionGroup(Document doc, String transactionName)
    {
      if (doc == null)
        throw new ArgumentNullException();

      if (doc.IsReadOnly)
      {
        Application.Instance.logMessage("TransactionHelper.createAndStartTransactionGroup(): Skipping transaction group, because document is read-only.");
        return null;
      }

      // A group cannot start while a transaction is open. In that case callers get null and
      // continue without a group.
      if (doc.IsModifiable)
      {
        Application.Instance.logMessage("TransactionHelper.createAndStartTransactionGroup(): Skipping transaction group, because document has open transaction(s).");
        return null;
      }

      String name = transactionName;
      if (String.IsNullOrWhiteSpace(name))
      {
        Debug.rvt_assert(false);
        Application.Instance.logWarning("TransactionHelper.createAndStartTransactionGroup(): Empty group name.");
        // An empty or whitespace name asserts, and then the group uses a default label.
        name = "BrareRio command";
      }

      TransactionGroup trans = new TransactionGroup(doc);
      TransactionStatus result = trans.Start(name);
      if (result == TransactionStatus.Started)
      {
        Application.Instance.logDebug(String.Format("TransactionHelper.createAndStartTransactionGroup(): Successfully started transaction group {0}.", name));
      }
      else
      {
        Debug.rvt_assert(false);
        Application.Instance.logError(String.Format("TransactionHelper.createAndStartTransactionGroup(): Failed to start transaction group {0}. TransactionGroup.Start() returned {1}", name, result));
        // When Start does not report Started, null is returned instead of the group object.
        trans = null;
      }

      return trans;
    }


    public static TransactionStatus assimilateTransactionGroup(TransactionGroup transactionGroup)
    {
      if (transactionGroup == null)
        throw new ArgumentNullException();

      // Assimilate merges the group's committed transactions into a single undo entry. Any status
      // other than Committed is logged and returned unchanged.
      TransactionStatus result = transactionGroup.Assimilate();
      if (result == TransactionStatus.Committed)
      {
        Application.Instance.logDebug("TransactionHelper.assimilateTransactionGroup(): Successfully assimilated transaction group.");
      }
      else
      {
        Debug.rvt_assert(false);
        Application.Instance.logError(String.Format("TransactionHelper.assimilateTransactionGroup(): Failed to assimilate transaction group. TransactionGroup.Assimilate() returned {0}", result));
      }
      return result;
    }
  }


  /// <summary>
  /// Shares its name with Autodesk.Revit.DB.Transaction, so the Revit types are written fully
  /// qualified inside.
  /// </summary>
  public class Transaction : IDisposable
  {
    private Autodesk.Revit.DB.Transaction m_transaction = null;
    private Autodesk.Revit.DB.SubTransaction m_subTransaction = null;
    private readonly Document m_doc = null;

    public Transaction(Document doc)
    {
      if (doc == null)
        throw new ArgumentNullException();

      m_doc = doc;
    }

    /// <summary>
    /// Fields are nulled after disposal, so repeated calls do nothing more.
    /// </summary>
    public void Dispose()
    {
      if (m_transaction != null)
      {
        m_transaction.Dispose();
        m_transaction = null;
      }

      if (m_subTransaction != null)
      {
        m_subTransaction.Dispose();
        m_subTransaction = null;
      }
    }


    public TransactionStatus start(String name)
    {
      // The name is required for the Revit transaction. The SubTransaction fallback takes no name.
      if (String.IsNullOrEmpty(name))
        throw new ArgumentException("Name must not be empty.");

      m_transaction = new Autodesk.Revit.DB.Transaction(m_doc);
      try
      {
        return m_transaction.Start(name);
      }
      catch (Autodesk.Revit.Exceptions.InvalidOperationException)
      {
        // Starting a transaction fails while the document is already modifiable. Fall back to sub transaction.

        if (m_doc.IsReadOnly || !m_doc.IsModifiable)
          throw;
      }

      // Reached only when Start threw and the document is writable and already modifiable; other
      // cases are rethrown above.
      Application.Instance.logMessage("Transaction.start(): Falling back to SubTransaction.");

      if (m_transaction != null)
      {
        m_transaction.Dispose();
        m_transaction = null;
      }

      // The sub-transaction nests inside the transaction that is already open. Committing it does
      // not close that outer transaction.
      m_subTransaction = new Autodesk.Revit.DB.SubTransaction(m_doc);
      try
      {
        
        return m_subTransaction.Start();
      }
      catch (Autodesk.Revit.Exceptions.InvalidOperationException e)
      {
        Application.Instance.logError("Transaction.start(): Falling back to SubTransaction failed.", e);
        throw;
      }
    }


    public TransactionStatus commit()
    {
      // Commits whichever object start created. Calling this before start throws
      // InvalidOperationException.
      if (m_transaction != null)
        return m_transaction.Commit();
      else if (m_subTransaction != null)
        return m_subTransaction.Commit();

      throw new InvalidOperationException();
    }


    public TransactionStatus rollBack()
    {
      // Rolls back whichever object start created. Calling this before start throws
      // InvalidOperationException.
      if (m_transaction != null)
        return m_transaction.RollBack();
      else if (m_subTransaction != null)
        return m_subTransaction.RollBack();

      throw new InvalidOperationException();
    }
  }
}
