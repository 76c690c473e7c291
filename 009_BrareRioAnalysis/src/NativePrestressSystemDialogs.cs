// Stand-in for the maker's native prestressing system dialogs (windows of the native library):
// not the maker's code, written from its callers (TendonDuctBusiness,
// InteractivePrestressingSystemManagement). A native window is not rebuilt: the stand-in shows
// nothing, writes nothing and answers as a cancelled dialog.
using System;

namespace BrareRio.Analysis
{
    public static class NativePrestressSystemDialogs
    {
        /// <summary>Lets the user define a new prestressing system in the database of the given index; false when cancelled.</summary>
        public static bool CreateNewPrestressSystem(IntPtr owner, int cdbIndex)
        {
            return false;
        }

        /// <summary>Lets the user edit the prestressing system with the given number; false when cancelled.</summary>
        public static bool EditPrestressSystem(IntPtr owner, int cdbIndex, int number)
        {
            return false;
        }
    }
}
