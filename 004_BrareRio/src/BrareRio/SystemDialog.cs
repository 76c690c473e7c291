/*
 * Implements the standard dispose pattern: Dispose calls the virtual Dispose(true), which is empty
 * here, then suppresses finalization.
 */
using System;

namespace BrareRio
{
    public partial class SystemDialog : IDisposable
    {
        public SystemDialog()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
