/*
 * Wraps a native effective-length task. Callers set an upper and a lower degree, each as a
 * translational and a rotational value, call Calculate and read beta with GetBeta. Every
 * forwarding method checks the native pointer first. When it is null, the setters and Calculate do
 * nothing and GetBeta returns 0.0. Dispose and the finalizer both release the pointer through
 * DeleteUnmanagedObject.
 */
using System;
using System.Runtime.ExceptionServices;
using elbenor.desi;

namespace elbenor.desi.wrapper
{
    /// <summary>
    /// C# wrapper class for the unmanaged class <see cref="elbenor.desi.EffectiveLengthTask"/>.
    /// </summary>
    public partial class EffectiveLengthTask : IDisposable
    {
        #region Fields

        unsafe private elbenor.desi.EffectiveLengthTask* m_pEffectiveLengthTask = null;
        #endregion

        #region Destructor
        ~EffectiveLengthTask()
        {
            DeleteUnmanagedObject();
        }
        #endregion

        #region Private members
        unsafe private void DeleteUnmanagedObject()
        {
            if (m_pEffectiveLengthTask != null)
            {
                elbenor.desi.EffectiveLengthTask* pThis = m_pEffectiveLengthTask;
                EffectiveLengthTask_delete(pThis);
                delete(pThis);
            }
            // The field is nulled outside the check, so after a release every method takes its
            // null branch and a second release is skipped.
            m_pEffectiveLengthTask = null;
        }
        #endregion

        #region Methods
        unsafe public void SetUpperDegree(double translational_degree, double rotational_degree)
        {
            if (m_pEffectiveLengthTask != null)
            {
                EffectiveLengthTask_SetUpperDegree(m_pEffectiveLengthTask, translational_degree, rotational_degree);
            }
        }

        unsafe public void SetLowerDegree(double translational_degree, double rotational_degree)
        {
            if (m_pEffectiveLengthTask != null)
            {
                EffectiveLengthTask_SetLowerDegree(m_pEffectiveLengthTask, translational_degree, rotational_degree);
            }
        }

        unsafe public void Calculate()
        {
            if (m_pEffectiveLengthTask != null)
            {
                EffectiveLengthTask_Calculate(m_pEffectiveLengthTask);
            }
        }

        /// <summary>
        /// Returns 0.0 when no native task exists, a value that looks the same as a computed beta
        /// of 0.0.
        /// </summary>
        unsafe public double GetBeta()
        {
            if (m_pEffectiveLengthTask != null)
            {
                return EffectiveLengthTask_GetBeta(m_pEffectiveLengthTask);
            }
            return 0.0;
        }
        #endregion

        #region Implementation of IDisposable
        /// <summary>
        /// Releases the native task whether or not disposing is true, since the pointer is the only
        /// resource this class holds.
        /// </summary>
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
