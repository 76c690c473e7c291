/*
 * Holds a native nominal-curvature task pointer and exposes only its release.
 * DeleteUnmanagedObject calls the native delete routine and delete on a non-null pointer, then
 * nulls the field. Both Dispose and the finalizer reach it.
 */
using System;
using System.Runtime.ExceptionServices;
using elbenor.desi;

namespace elbenor.desi.wrapper
{
    /// <summary>
    /// C# wrapper class for the unmanaged class <see cref="elbenor.desi.NominalCurvatureTask"/>.
    /// </summary>
    public partial class NominalCurvatureTask : IDisposable
    {
        #region Fields

        unsafe private elbenor.desi.NominalCurvatureTask* m_pNominalCurveTask = null;
        #endregion

        #region Destructor
        ~NominalCurvatureTask()
        {
            DeleteUnmanagedObject();
        }
        #endregion

        #region Private members
        unsafe private void DeleteUnmanagedObject()
        {
            if (m_pNominalCurveTask != null)
            {
                elbenor.desi.NominalCurvatureTask* pThis = m_pNominalCurveTask;
                NominalCurvatureTask_delete(pThis);
                delete(pThis);
            }
            // Nulling the field after the check means a second release finds null and does not
            // delete the same pointer twice.
            m_pNominalCurveTask = null;
        }
        #endregion

        #region Implementation of IDisposable
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            DeleteUnmanagedObject();
        }

        /// <summary>
        /// Suppressing finalization after the release stops the finalizer from running the cleanup
        /// again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
