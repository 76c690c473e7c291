// Stand-in for the maker's native action dialogs (the load case manager window of the native
// library): not the maker's code, written from its caller (ActionMappingDlg). A native window is
// not rebuilt: the stand-in shows nothing and leaves the database as it is.
using System;

namespace BrareRio.Analysis
{
    public static class NativeActionDialogs
    {
        /// <summary>Opens the load case manager on the database of the given index, owned by the window.</summary>
        public static void OpenLoadCaseManger(IntPtr owner, int cdbIndex)
        {
        }
    }
}
