/*
 * Wraps a native design-element pointer given at construction and forwards Id() to
 * DesignElement_Id with it. Neither the finalizer nor Dispose frees that pointer, because
 * DeleteUnmanagedObject and Dispose(bool) have empty bodies.
 */
using System;
using System.Runtime.ExceptionServices;

namespace elbenor.desi.wrapper
{
  /// <summary>
  /// C# wrapper class for the unmanaged class <see cref="elbenor.desi.DesignElement"/>.
  /// </summary>
  public partial class DesignElement : IDisposable
  {
    #region Fields

    unsafe private elbenor.desi.DesignElement* _pData = null;
    #endregion

    #region Destructor
    ~DesignElement()
    {
      DeleteUnmanagedObject();
    }
    #endregion

    #region Private members
    unsafe private void DeleteUnmanagedObject()
    {
    }
    #endregion

    #region Methods

    unsafe public int Id()
    {
      return DesignElement_Id(_pData);
    }
    #endregion

    /// <summary>
    /// Rejects a null pointer with an ArgumentNullException. _pData is cleared before the check, so
    /// it stays null if the check throws.
    /// </summary>
    unsafe public DesignElement(elbenor.desi.DesignElement* pValue)
    {
      _pData = null;
      if (pValue == null)
      {
        throw (new ArgumentNullException());
      }
      _pData = pValue;
    }

    #region Implementation of IDisposable
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
