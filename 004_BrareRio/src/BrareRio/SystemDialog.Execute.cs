// Members of SystemDialog that its callers use and the first commit lacks: written from the callers; the dialog itself is the native library's.
using System;

namespace BrareRio
{
    public partial class SystemDialog
    {
        /// <summary>
        /// Shows the native system settings dialog for the CDB with this index (named cdbName, owned by
        /// the window parent). True when the user confirmed changes, false when cancelled.
        /// </summary>
        public bool execute(string cdbName, int cdbIndex, IntPtr parent)
        {
            return NativeCdb.SystemDialogService.Execute(cdbName, cdbIndex, parent);
        }
    }
}
