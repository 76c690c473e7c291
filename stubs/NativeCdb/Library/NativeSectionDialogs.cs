// Stand-in for the native cross-section dialogs of the maker's library: not the maker's code. The host has no native dialogs: the dialog is not shown and counts as cancelled, leaving the CDB unchanged.
using System;

namespace BrareRio.Analysis.Data
{
    public static class NativeSectionDialogs
    {
        /// <summary>The number of the section created in the CDB, 0 when cancelled.</summary>
        public static int CreateNewSection(IntPtr parent, int cdbIndex)
        {
            return 0;
        }

        /// <summary>The number of the edited section, 0 when cancelled.</summary>
        public static int EditSection(IntPtr parent, int cdbIndex, int number)
        {
            return 0;
        }
    }
}
