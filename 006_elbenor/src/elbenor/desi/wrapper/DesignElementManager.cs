/*
 * Owns a native design-element manager pointer and uses it for two calls: transferring results,
 * and storing design elements to the CDB at a given output index. DeleteUnmanagedObject releases
 * the pointer. It runs the native delete routine and then delete on it, and both Dispose and the
 * finalizer lead there. Dispose also suppresses finalization, so that path does not run twice for
 * one object.
 */
using System;
using System.Runtime.ExceptionServices;
using elbenor.desi;

namespace elbenor.desi.wrapper
{
    /// <summary>
    /// C# wrapper class for the unmanaged class <see cref="elbenor.desi.DesignElementManager"/>.
    /// </summary>
    public partial class DesignElementManager : IDisposable
    {
        #region Fields

        unsafe private elbenor.desi.DesignElementManager* _pData = null;
        #endregion

        #region Destructor
        ~DesignElementManager()
        {
            DeleteUnmanagedObject();
        }
        #endregion

        #region Private members
        unsafe private void DeleteUnmanagedObject()
        {
            if (_pData != null)
            {
                elbenor.desi.DesignElementManager* pThis = _pData;
                DesignElementManager_delete(pThis);
                delete(pThis);
                // Nulling the field makes any later call to DeleteUnmanagedObject, such as a
                // repeated Dispose, skip the release.
                _pData = null;
            }
        }
        #endregion

        #region Methods

        unsafe public void transferResults()
        {
            DesignElementManager_transferResults(_pData);
        }

        unsafe public void storeDesignElementsToCdb(int cdb_index_out)
        {
            DesignElementManager_storeDesignElementsToCdb(_pData, cdb_index_out);
        }
        #endregion

        /// <summary>
        /// The constructor is private and leaves _pData null, so only members of this class can
        /// create instances.
        /// </summary>
        unsafe private DesignElementManager()
        {
            this._pData = null;
        }

        #region Implementation of IDisposable
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            DeleteUnmanagedObject();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
