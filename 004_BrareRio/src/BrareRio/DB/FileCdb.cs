using System;
using System.IO;
using System.Runtime.ExceptionServices;

namespace BrareRio.DB
{
  /// <summary>
  /// Represents a BrareRio database located on an actual file.
  /// </summary>
  public sealed partial class FileCdb : ICdb
  {
    private string m_filePath;
    private int m_index;
    private CdbLockMode m_lockMode;
    private void CloseOnDispose()
    {
      this.close();
    }
    private void CloseOnFinalize()
    {
      this.close();
    }
    /// <summary>
    /// Flushes all unsaved changes to the cdb file
    /// </summary>
    public sealed override void flush()
    {
      global::Module1.elbenor_cdb_flush(this.m_index);
    }
    /// <summary>
    /// Removes the cdb file from the file system.
    /// </summary>
    public sealed override void remove()
    {
      // With a null, empty or whitespace path, nothing is closed or deleted.
      if (!string.IsNullOrWhiteSpace(this.m_filePath))
      {
        // Copied before close so the delete still has the path afterwards.
        string filePath = this.m_filePath;
        this.close();
        try
        {
          // Delete failures are swallowed, so remove returns normally even if the file remains.
          System.IO.File.Delete(filePath);
        }
        catch (Exception)
        {
        }
      }
    }
    /// <summary>
    /// Gets all keys contained in the specified kw hundred.
    /// </summary>
    /// <param name="kwh">KW hundred to query</param>
    /// <returns>All keys that occurre in the specified khw hundred</returns>
    public sealed override System.Collections.Generic.HashSet<int> GetKeysForKwh(int kwh)
    {
      System.Collections.Generic.HashSet<int> hashSet = new System.Collections.Generic.HashSet<int>();
      // On any code other than Ok the partly filled set is cleared, so callers cannot tell a
      // failure from a group with no keys.
      CdbError errorCode = this.getKeysForKwh(kwh, hashSet);
      if (errorCode != CdbError.Ok)
      {
        hashSet.Clear();
      }
      return hashSet;
    }
    /// <summary>
    /// Removes every binary object from the database which occurred in the given KW hundred and is allocated with the given user ID.
    /// </summary>
    /// <param name="kwh">KW Hundred to target, pass -1 to target all</param>
    /// <param name="kwl">KW + to target, pass -1 to target all</param>
    public sealed override void free(int kwh, int kwl)
    {
      global::Module1.elbenor_cdb_free_ex(this.m_index, kwh, kwl);
    }
    /// <summary>
    /// Retrieves the internal cdb handle. This handle is needed for direct function access to the BrareRio CDB library.
    /// </summary>
    /// <returns>Returns an integer which identifies this database</returns>
    public override int Index
    {
      get
      {
        return this.m_index;
      }
    }
    public sealed override int getIndex()
    {
      return this.m_index;
    }
    public sealed override string getPath()
    {
      return this.m_filePath;
    }
    /// <summary>
    /// Path of the CDB database
    /// </summary>
    public override string Path
    {
      get
      {
        return this.m_filePath;
      }
    }
    [HandleProcessCorruptedStateExceptions]
    protected sealed override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        // The finally runs base disposal even when closing throws, so disposal completes on both
        // paths.
        try
        {
          this.CloseOnDispose();
        }
        finally
        {
          base.Dispose(true);
        }
      }
      else
      {
        // Finalizer path: closes the same way but passes false to the base.
        try
        {
          this.CloseOnFinalize();
        }
        finally
        {
          base.Dispose(false);
        }
      }
    }
  }
}
