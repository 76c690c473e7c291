// Stand-in for the native prestressing system dialogs of the maker's library: not the maker's code. The host has no native dialogs: the dialog is not shown and counts as cancelled, leaving the CDB unchanged.
using System;

namespace BrareRio.Analysis.Data
{
    public static class NativePrestressSystemDialogs
    {
        /// <summary>True when a prestressing system was created in the CDB, false when cancelled.</summary>
        public static bool CreateNewPrestressSystem(IntPtr parent, int cdbIndex)
        {
            return false;
        }

        /// <summary>True when the user confirmed changes of the system, false when cancelled.</summary>
        public static bool EditPrestressSystem(IntPtr parent, int cdbIndex, int number)
        {
            return false;
        }
    }
}
