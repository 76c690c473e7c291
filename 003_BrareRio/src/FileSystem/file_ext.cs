/*
 * Adds two file helpers. MoveToTrash sends a file to the recycle bin through the shell delete
 * operation, with undo allowed and all prompts and error dialogs suppressed. PathExtension decides
 * whether an extension belongs to the program's recognized set, using regular expressions for
 * extensions beginning with ".$" and a case-insensitive list lookup for all others.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace BrareRio.FileSystem
{
    public static class FileInfoExtension
    {
        [DllImport("shell32")]
        static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        /// <summary>
        /// Managed mirror of the shell operation record passed by reference to SHFileOperation; the
        /// field order defines the marshalled layout.
        /// </summary>
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        public static void MoveToTrash(this FileInfo fileInfo)
        {
            const uint FO_DELETE = 3;
            const ushort FOF_SILENT = 0x0004;
            const ushort FOF_ALLOWUNDO = 0x40;
            const ushort FOF_NOCONFIRMATION = 0x0010;
            const ushort FOF_NOCONFIRMMKDIR = 0x0200;
            const ushort FOF_NOERRORUI = 0x0400;

            // pFrom is read as a list of names, each ended by a null character, with one more null
            // closing the list, so a single path needs two trailing nulls; FOF_ALLOWUNDO is what
            // sends the file to the recycle bin instead of removing it.
            SHFILEOPSTRUCT fileOp = new SHFILEOPSTRUCT
            {
                wFunc = FO_DELETE,
                pFrom = fileInfo.FullName + '\0' + '\0',
                fFlags = FOF_SILENT | FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_NOCONFIRMMKDIR | FOF_NOERRORUI
            };
            SHFileOperation(ref fileOp);
        }
    }

    public static class PathExtension
    {
        private static string[] _brarerioExtensions = null;
        public static string[] BrarerioFileExtensions
        {
            get
            {
                // Built on first access and reused afterwards; the last two entries are pattern
                // strings kept in the same list.
                return _brarerioExtensions ?? (_brarerioExtensions = new[] {
                    ".cdb",
                    ".dat",
                    ".brarerio",
                    ".pririvia",
                    ".gra",
                    ".results",
                    ".lst",
                    ".erg",
                    ".prt",
                    ".plb",
                    ".cde",
                    ".urs",
                    "\\.\\$[a-zA-Z][0-9]",
                    "\\.\\$0[0-9]",
                });
            }
        }

        public static bool IsBrarerioFileExtension( string extension )
        {
            // For example ".$a1" (letter then digit) and ".$05" match, while ".$ab" fails both and
            // returns false without reaching the list lookup; a null extension throws here.
            if ( extension.StartsWith( ".$" ) )
            {
                var is_match = Regex.IsMatch( extension, @"\.\$[a-zA-Z][0-9]" );
                if ( !is_match )
                    is_match = Regex.IsMatch( extension, @"\.\$0[0-9]" );
                return is_match;
            }

            // Case-insensitive exact comparison, so ".DAT" matches ".dat".
            return BrarerioFileExtensions.FirstOrDefault( ext => string.Compare( extension, ext, true ) == 0 ) != null;
        }
    }
}
