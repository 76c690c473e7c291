// Stand-in for the native system settings dialog of the maker's library: not the maker's code. The host has no native dialogs: the dialog is not shown and counts as cancelled, leaving the CDB unchanged.
using System;

namespace NativeCdb
{
    public static class SystemDialogService
    {
        public static bool Execute(string cdbName, int cdbIndex, IntPtr parent)
        {
            return false;
        }
    }
}
