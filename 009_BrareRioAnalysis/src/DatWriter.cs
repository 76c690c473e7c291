/*
 * Writes the text lines of a .dat input file through one StreamWriter. The path constructor
 * creates the directory if needed, replaces any existing file and owns the stream. The joining
 * constructor borrows another writer's stream, so several writers can append to one file while
 * only the owner closes it. FormatOf builds composite format strings from a record's attribute
 * dictionary.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;

namespace BrareRio.Analysis
{

    public class DatWriter : IDisposable
    {
        protected StreamWriter _sw;
        private bool _isJoinedTo;

        /// <summary>
        /// An en-US format with user overrides off keeps '.' as the decimal separator whatever the
        /// machine's culture is.
        /// </summary>
        public NumberFormatInfo NF { get; private set; } = new CultureInfo("en-US", useUserOverride: false).NumberFormat;

        /// <summary>
        /// The .dat variant of the name is deleted before writing, and the stream opens that same
        /// .dat variant.
        /// </summary>
        public DatWriter(string datfilename)
        {
            // make sure directory exists...
            string dat_file = Path.ChangeExtension(datfilename, ".dat");
            string dat_dir = Path.GetDirectoryName(dat_file);
            DirectoryInfo di = new(dat_dir);
            if (!di.Exists)
            {
                di.Create();

                // DirectoryInfo caches its state, so Refresh is needed before Exists reports
                // whether Create worked.
                di.Refresh();
                if (!di.Exists)
                    throw new Exception("Cannot create File");
            }

            FileInfo fi = new(dat_file);
            if (fi.Exists) fi.Delete();

            // Encoding.UTF8 makes the writer emit a byte order mark at the start of the file.
            _sw = new StreamWriter(dat_file, false, Encoding.UTF8);
            if (_sw == null)
                throw new OperationCanceledException("DatFileWriter was not able to open StreamWriter!");
        }

        /// <summary>
        /// The joined writer shares the stream without owning it, so the owner must stay open as
        /// long as any joined writer still writes.
        /// </summary>
        public DatWriter(DatWriter joined_dw)
        {
            _sw = joined_dw._sw ?? throw new ArgumentException("Can't join to closed DatFileWriter");
            _isJoinedTo = true;
        }

        public virtual void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Only the owning writer closes the stream; a joined one just drops its reference. Setting
        /// the field to null makes a second Close do nothing, and any write after Close throws.
        /// </summary>
        public void Close()
        {
            if (_sw != null)
            {
                if (!_isJoinedTo)
                {
                    _sw.Close();
                    _sw.Dispose();
                }
                _sw = default;
            }
        }

        protected void WritePROG(string prog, bool hide_result = false)
        {
            if (hide_result)
                _sw.WriteLine("+PROG " + prog + " urs:xxx");
            else
                _sw.WriteLine("+PROG " + prog);
        }

        public void WriteHEAD(string head)
        {
            _sw.WriteLine("HEAD " + (head ?? string.Empty));
        }

        public void WriteEnd()
        {
            _sw.WriteLine("END");
        }

        public void WritePAGE()
        {
            int lang_no = ResourceProvider.getCurrentBrarerioLanguageCode(ResourceProvider.RevitAddin.RVT_ADDIN_REVIT);
            _sw.WriteLine("PAGE UNII 0 LANO {0}", lang_no);
        }

        public virtual void WriteTEST()
        {
            // make no output of time step by default
            _sw.WriteLine("TEST 1 1");
        }

        public void WriteCommentLine(string comment)
        {
            _sw.WriteLine("!" + comment);
        }

        public void WriteChapterLine(string text)
        {
            _sw.WriteLine("!#!Chapter " + text);
        }

        public void WriteLabelLine(string comment)
        {
            _sw.WriteLine("!*!Label " + comment);
        }

        public void WriteRawLine(string rawtext)
        {
            _sw.WriteLine(rawtext);
        }

        public void WriteLine()
        {
            _sw.WriteLine();
        }

        /// <summary>
        /// Builds a leading-space composite format for one item from the (format, unit,
        /// description) tuple, ignoring the description. Item "nr" with format "0." and unit "m"
        /// gives " nr {0:0.}[m]". An empty format with that unit gives " nr {0}[m]", and an item
        /// missing from the dictionary gives " nr {0}".
        /// </summary>
        public static string FormatOf(IDatInputRecord data, string item)
        {
            StringBuilder sb = new(" ", 16);



            sb.Append(item).Append(" {0");
            if (data.AttributeDictionary.ContainsKey(item))
            {
                if (!string.IsNullOrWhiteSpace(data.AttributeDictionary[item].Item1))
                    sb.Append(":").Append(data.AttributeDictionary[item].Item1);
                sb.Append("}");
                if (!string.IsNullOrWhiteSpace(data.AttributeDictionary[item].Item2))
                    sb.Append("[").Append(data.AttributeDictionary[item].Item2).Append("]");
            }
            else
                sb.Append("}");


            return sb.ToString();
        }
    }
}
