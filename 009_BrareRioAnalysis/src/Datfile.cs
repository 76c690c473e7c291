/*
 * Holds one StreamWriter on a fixed path together with a number format for writing values. The
 * format uses a point as decimal separator, six decimal digits and no group separator. The
 * constructors open the writer at once. close and Dispose release it and leave Writer null until
 * reopen is called.
 */
using System;
using System.IO;
using System.Text;

namespace BrareRio.Analysis
{
	class DatFile : IDisposable
	{
        private System.IO.StreamWriter m_writer;
        /// <summary>
        /// A CultureInfo created with new is writable, so initNumberFormat can change this format
        /// in place.
        /// </summary>
        private System.Globalization.NumberFormatInfo m_numberFormat = new System.Globalization.CultureInfo("de-DE", false).NumberFormat;
        private string m_path;

        private System.Text.Encoding m_encoding = System.Text.Encoding.UTF8;

        public System.IO.StreamWriter Writer { get { return m_writer; } }
        public System.Globalization.NumberFormatInfo NumberFormat { get { return m_numberFormat; } }
        public string Path { get { return m_path; } }

        public DatFile(string path) {
            m_path = path;
            initNumberFormat();
            reopen();
        }

        public void Dispose() {
            if(m_writer != null) close();
        }

        public DatFile(string path, System.Text.Encoding enc) {
            m_path = path;
            m_encoding = enc;
            initNumberFormat();
            reopen();
        }

        public void reopen(){
            if(m_writer != null) close();
            // Passing false as the append flag truncates the file, so each reopen discards
            // everything written earlier.
            m_writer = new StreamWriter(m_path, false, m_encoding);
        }

        public void close(){
            // Calling close twice, or after Dispose, does nothing.
            if(m_writer == null) return;
            m_writer.Close();
            m_writer = null;
        }

        public string getPath() {
            return m_path;
        }

        private void initNumberFormat() {
            m_numberFormat.NumberDecimalSeparator = ".";
            m_numberFormat.NumberDecimalDigits = 6;
            m_numberFormat.NumberGroupSeparator = "";
        }
	}
}
