// Stand-in for the native material dialogs of the maker's library: not the maker's code. The host has no native dialogs: the dialog is not shown and counts as cancelled, leaving the CDB unchanged.
using System;

namespace BrareRio.Analysis.Data
{
    public static class NativeMaterialDialogs
    {
        /// <summary>The number of the material created in the CDB, 0 when cancelled.</summary>
        public static int CreateNewMaterial(IntPtr parent, int cdbIndex)
        {
            return 0;
        }

        /// <summary>True when the user confirmed changes of the material, false when cancelled.</summary>
        public static bool EditMaterial(IntPtr parent, int cdbIndex, int number)
        {
            return false;
        }
    }
}
