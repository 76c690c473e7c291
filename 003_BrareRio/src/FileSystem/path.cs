using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace BrareRio.FileSystem
{
    public class Utils
    {
        /// <summary>
        /// Returns a path like the input path, but where the last directory in the
        /// path has a trailing directory separator slah.
        /// If no directory separator could be found, then a backslash is just added
        /// to the end of the input.
        /// </summary>
        public static string ensureTrailingBackslash(string path)
        {
            // Null or empty input gives an empty string, never a lone separator.
            if (path == null || path.Length == 0) { return ""; }

            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString())) { return path + Path.DirectorySeparatorChar; }

            return path;
        }


        /// <summary>
        /// Returns the path (directory) part of the given absolute path that includes
        /// a file name, too. If no file name is included, then the last subdirectory
        /// of the path is removed. The result ends with a backslash.
        /// The function should be safe so that it always returns a result and never
        /// crashes.
        /// </summary>
        public static string extractPath(string fullPath)
        {
            if (fullPath == null || fullPath.Length == 0) { return ""; }

            // For "C:\a\b.txt" the last separator is at index 4, so the result is "C:\a\". A path
            // that already ends in a separator only loses that separator, so "C:\a\" gives "C:\a\"
            // again.
            int idx = fullPath.LastIndexOf(Path.DirectorySeparatorChar, fullPath.Length - 1);
            if (idx >= 0) { return ensureTrailingBackslash(fullPath.Substring(0, idx)); }

            // With no separator at all, the whole input is treated as a directory.
            return ensureTrailingBackslash(fullPath);
        }


        /// <summary>
        /// Returns the file name part of the given path.
        /// If fullPath does not contain a file name, then an empty string is returned.
        /// The file extension is thrown away by this function!
        /// The function is safe and always returns something.
        /// </summary>
        public static string extractFname(string fullPath)
        {
            if (fullPath == null || fullPath.Length == 0) { return ""; }

            int idx = fullPath.LastIndexOf(Path.DirectorySeparatorChar, fullPath.Length - 1);

            string fn = fullPath;
            if (idx >= 0) { fn = fullPath.Substring(idx + 1); }

            // Only the last dot is cut, so "a.b.txt" gives "a.b", and a name like ".cfg" becomes
            // empty.
            idx = fn.LastIndexOf(".", fn.Length - 1);
            if (idx >= 0) { fn = fn.Substring(0, idx); }

            return fn;
        }


        /// <summary>
        /// Converts a path to forward slash separators and removes any double
        /// slashes.
        ///
        /// Throws an exception, if the path is null.
        /// </summary>
        public static string toSlashSeparators(string path)
        {
            if (path == null) { throw new System.ArgumentNullException(); }

            // On Windows the separator is the backslash, so input without a backslash is returned
            // as it is, forward slashes included.
            if (!path.Contains(Path.DirectorySeparatorChar.ToString())) { return path; }


            string s = path;
            // This single pass turns each pair of backslashes into one, so "a\\\\b" (four) becomes
            // "a\\b" and then "a/b"; a leading UNC "\\" is collapsed as well.
            s = s.Replace("\\\\", "\\");
            s = s.Replace("\\", "/");

            return s;
        }


        /// <summary>
        /// Compares two paths and returns true if they are equal.
        /// Throws an exception if one of the input paths is null or a path is invalid.
        /// </summary>
        public static bool comparePaths(string path1, string path2)
        {
            if (path1 == null || path2 == null) { throw new System.ArgumentNullException(); }

            Debug.rvt_assert(path1.Length > 0 && path2.Length > 0);

            // Both paths are made full first, so a relative path is resolved against the current
            // directory; a trailing separator and letter case are ignored.
            return
                string.Compare(Path.GetFullPath(path1).TrimEnd(Path.DirectorySeparatorChar),
                               Path.GetFullPath(path2).TrimEnd(Path.DirectorySeparatorChar), StringComparison.InvariantCultureIgnoreCase) == 0;
        }


        public static bool hasWriteAccess(string sFileFullPath)
        {
            try
            {
                // An existing file is opened for writing with no sharing, so the file's content is
                // not changed. A file that is already open elsewhere also counts as not writable.
                if (File.Exists(sFileFullPath))
                {
                    Stream outputStream = new FileStream(sFileFullPath,
                                                         FileMode.Open, FileAccess.Write, FileShare.None);
                    outputStream.Close();
                }
                else
                {
                    // For a file that does not exist, writing is tested with a file that has a
                    // random GUID name in the target folder, which is then deleted.
                    string testFile = Path.Combine(Path.GetDirectoryName(sFileFullPath), Guid.NewGuid().ToString());
                    TextWriter tw = new StreamWriter(testFile);
                    tw.WriteLine(DateTime.Now.ToString());
                    tw.Close();
                    File.Delete(testFile);
                }
                return true;
            }
            catch
            {
                // write access denied
            }
            // Every failure, including a missing folder or an invalid path, shows the write access
            // dialog before returning false.
            UI.Dialogs.WriteAccessDenied(sFileFullPath);
            return false;
        }


        public static bool isValidFileName(string fileName)
        {
            return (!string.IsNullOrWhiteSpace(fileName) && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0);
        }



        public static bool isBIM360CloudDrive(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path)) return false;
                string pathRoot = Path.GetPathRoot(path);
                // Local and UNC paths have a root; only rootless paths of the form "scheme:rest"
                // are checked further.
                if (string.IsNullOrEmpty(pathRoot))
                {
                    string[] _path = path.Split(':');
                    if (_path.Length == 2)
                    {
                        // Any prefix before the colon that is longer than one character counts as
                        // a cloud path, so the protocol check below only runs for one-character
                        // prefixes and can never match.
                        if (_path[0].Length > 1)
                        {
                            return true;
                        }
                        else
                        {
                            string _protocol = _path[0].ToLower();
                            if (_protocol == "bim 360" || _protocol == "a360")
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }



        /// <summary>
        /// Returns true if the given path is absolute, otherwise it returns false.
        /// Only throws an exception if the path is null or empty.
        /// </summary>
        public static bool isAbsolutePath(string path)
        {
            if (path == null) { throw new System.ArgumentNullException("path"); }
            // Whitespace-only input throws, as the summary says for empty paths.
            if (string.IsNullOrWhiteSpace(path)) { throw new System.ArgumentException("path"); }

            return Path.IsPathRooted(path);
        }


        /// <summary>
        /// Makes an absolute path relative to the given other path and returns the
        /// result.
        ///
        /// The first path can be an absolute or relative path. It returns the path as
        /// a relative path, if it is not null and not a valid absolute path. Otherwise
        /// the result is guaranteed to be absolute.
        ///
        /// The second path needs to be a valid absolute path. Otherwise an exception
        /// will be thrown.
        /// </summary>
        public static string makeRelativePath(string path, string toPath)
        {
            if (path == null || toPath == null) { throw new System.ArgumentNullException(); }

            // A relative path is returned unchanged, so isAbsolutePath on path below only ever
            // sees absolute or empty input.
            if (!string.IsNullOrWhiteSpace(path) && !isAbsolutePath(path)) { return path; } // is already a relative path
            if (string.IsNullOrWhiteSpace(toPath)) { throw new System.ArgumentException("toPath"); } // string is empty
            if (!isAbsolutePath(toPath)) { throw new System.ArgumentException("toPath"); } // path base is no absolute path

            // empty path results in the base path
            if (string.IsNullOrWhiteSpace(path)) { return toPath; }

            // make sure to path ends with a backslash
            toPath = ensureTrailingBackslash(toPath);

            System.Uri uri = new System.Uri(path, System.UriKind.Absolute);
            System.Uri uriToPath = new System.Uri(toPath, System.UriKind.Absolute);

            System.Uri relativeUri = uriToPath.MakeRelativeUri(uri);
            // paths on different drives or shares cannot be made relative; keep the absolute path
            if (relativeUri.IsAbsoluteUri) { return path; }

            // MakeRelativeUri escapes characters such as spaces and uses forward slashes;
            // unescaping restores the characters, but the slashes stay forward.
            string relativePath = System.Uri.UnescapeDataString(relativeUri.ToString());

            Debug.rvt_assert(!isAbsolutePath(relativePath));
            return relativePath;
        }


        /// <summary>
        /// Makes a relative path absolute, if it is indeed a relative path.
        /// It works on the path string and does not check if the path exists.
        /// </summary>
        public static string makeAbsolutePath(string relative, string toPath)
        {
            if (relative == null || toPath == null) { throw new System.ArgumentNullException(); }

            // is already an absolute path
            if (!string.IsNullOrWhiteSpace(relative) && isAbsolutePath(relative)) { return relative; }
            // path base is empty or no absolute path
            if (string.IsNullOrWhiteSpace(toPath) || !isAbsolutePath(toPath)) { throw new System.ArgumentException("toPath"); }
            // empty path results in the base path
            if (string.IsNullOrWhiteSpace(relative)) { return toPath; }


            try
            {
                // Path.Combine then GetFullPath, so "..\x" against "C:\a\b" becomes "C:\a\x".
                string full = Path.Combine(toPath, relative);
                string absolutePath = Path.GetFullPath(full); // this resolves .. and .
                return absolutePath;
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false);

                Application.Instance.logError("makeAbsolutePath:", e);
                // When the path cannot be combined or resolved, the error is logged and an empty
                // string is returned instead of throwing.
                return "";
            }
        }


        /// <summary>
        /// Returns the passed path without any file extension.
        /// </summary>
        public static string getPathWithoutExtension(string path)
        {
            if (path == null) { throw new System.ArgumentNullException(); }
            if (string.IsNullOrWhiteSpace(path)) { return ""; }

            try
            {
                // GetDirectoryName returns null for a root such as "C:\", and Path.Combine then
                // throws; the catch turns that into an empty string.
                return Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false);

                Application.Instance.logError("Exception in getPathWithoutExtension()", e);
                return "";
            }
        }
    }



    public class PathList : IEnumerable
    {
        private List<string> m_paths;

        public PathList()
        {
            m_paths = new List<string>();
        }

        public PathList(List<string> dirs)
        {
            m_paths = new List<string>();

            foreach (string s in dirs)
            {
                add(s);
            }
        }

        public PathList(string dirs)
        {
            m_paths = new List<string>();
            add(dirs);
        }


        public string asString()
        {
            string result = "";
            foreach (string s in m_paths)
            {
                string dir = s;

                // remove trailing directory separator indicating directory
                if (dir.EndsWith(Path.DirectorySeparatorChar.ToString())) { dir = dir.Substring(0, dir.Length - 1); }

                if (result == string.Empty) { result = dir; }
                else { result = result + ";" + dir; }
            }
            return result;
        }

        public void clear()
        {
            m_paths.Clear();
        }

        public void add(PathList dirs)
        {
            if (m_paths == null) { m_paths = new List<string>(); }

            foreach (string s in dirs)
            {
                add(s);
            }
        }


        public void add(string dir)
        {
            if (string.IsNullOrWhiteSpace(dir)) { return; }

            if (m_paths == null) { m_paths = new List<string>(); }

            // One string may hold several folders separated by ';'. Each one is normalised to
            // backslashes and a trailing separator, and compared without regard to case, so "C:/a"
            // and "c:\A\" count as the same entry.
            string[] newPaths = dir.Split(';');
            foreach (string np in newPaths)
            {
                if (!string.IsNullOrWhiteSpace(np))
                {
                    string newPath = np.Replace('/', Path.DirectorySeparatorChar);
                    if (!newPath.EndsWith(Path.DirectorySeparatorChar.ToString())) { newPath = newPath + Path.DirectorySeparatorChar; }

                    // check for duplicates
                    bool duplicate = false;
                    foreach (string s in m_paths)
                    {
                        if (string.Compare(newPath, s, true) == 0)
                        {
                            duplicate = true;
                            break;
                        }
                    }

                    // no duplicate found -> add
                    if (!duplicate) { m_paths.Add(newPath); }
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable)m_paths).GetEnumerator();
        }
    }



    public class FindResult
    {
        private bool m_found;
        private string m_path;
        private string m_fullpath;
        private string m_filename;


        public string path { get { return m_path; } }
        public string fullpath { get { return m_fullpath; } }
        public string filename { get { return m_filename; } }
        public bool found { get { return m_found; } }


        // override bool type operator, so it is possible to use the type in if statements
        public static bool operator true(FindResult res) { return res.m_found; }
        public static bool operator false(FindResult res) { return !res.m_found; }

        public FindResult(bool found_, string filename)
        {
            m_found = found_;
            m_filename = filename;
        }


        public FindResult(bool found, string filename, string fullpath, string path)
        {
            m_found = found;
            m_filename = filename;
            m_fullpath = fullpath;
            m_path = path;
        }
    }

    public class FindFile
    {
        private PathList m_dirs = new PathList();


        public FindFile(List<string> dirs)
        {
            m_dirs = new PathList(dirs);
        }

        public FindFile(PathList paths)
        {
            m_dirs = paths;

            if (m_dirs == null)
            {
                m_dirs = new PathList();
            }
        }

        /// <summary>
        /// A null string throws here; empty parts are also skipped by PathList.add.
        /// </summary>
        public FindFile(string paths) // paths separated by ;
        {
            string[] p = paths.Split(';');
            foreach (string s in p)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    m_dirs.add(s);
                }
            }
        }

        public FindResult find(string filename)
        {
            if (filename == null || m_dirs == null) { return new FindResult(false, filename); }

            foreach (string s in m_dirs)
            {
                // Plain concatenation works because every PathList entry ends with a separator.
                // The folders are searched in the order they were added and the first match wins.
                string file = s + filename;
                if (File.Exists(file))
                {
                    return new FindResult(true, filename, file, s);
                }
            }
            return new FindResult(false, filename);
        }
    }
}
