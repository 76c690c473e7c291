/*
 * Text writer for the DAT output that writes to the base stream of an existing writer. Through a
 * private custom formatter, it formats double arguments of composite Write calls as fixed-point
 * text. Its zero checks let exporters skip values that would print as zero.
 */
using System;
using System.IO;
using System.Globalization;

using Autodesk.Revit.DB;

using BrareRio;

namespace BrareRio.Analysis.Export
{
	internal class DatStreamWriter : StreamWriter
	{
        /* ------- members ---------- */
        private readonly IFormatProvider m_formatter;
        
        /// <summary>
        /// The given writer is flushed first so its buffered text lands in the stream before
        /// anything this writer adds; AutoFlush then pushes each write straight through.
        /// </summary>
        public DatStreamWriter(StreamWriter streamWriter, NumberFormatInfo nfi, bool leaveOpen)
            : base(streamWriter.BaseStream)
        {
            streamWriter.Flush();
            AutoFlush = true;
            m_formatter = new DatFormatter(nfi);
        }

        /// <summary>
        /// Disposing does nothing, so the shared base stream stays open for the writer it was taken
        /// from.
        /// </summary>
        protected override void Dispose(bool disposing) { }

        public override IFormatProvider FormatProvider { get { return m_formatter; } }

        /// <summary>
        /// Reports whether val prints as zero by formatting and reparsing it with the same
        /// provider. For example, with two fixed decimals 0.004 becomes 0.00, which parses to 0.
        /// Any exception is logged and gives false.
        /// </summary>
        public bool isZeroString(double val)
        {
            try
            {
                string str = val.ToString("F", m_formatter);
                double over = double.Parse(str, m_formatter);
                return Utils.Math.isZero(over);
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("DatStreamWriter.isZeroString(): Unexpected exception", e);
                return false;
            }
        }

        public bool isZeroString(XYZ xyz)
        {
            if (xyz == null || xyz.IsZeroLength()) { return true; }
            if (isZeroString(xyz.X) == false) { return false; }
            if (isZeroString(xyz.Y) == false) { return false; }
            if (isZeroString(xyz.Z) == false) { return false; }

            return true;
        }

        /// <summary>
        /// Removes every double quote; for example, a"b"c becomes abc.
        /// </summary>
        public static string makeStringDatCompatible(string name)
        {
            while (name.IndexOf("\"") >= 0)
            {
                name = name.Remove(name.IndexOf("\""), 1);
            }
            return name;
        }

        /* -------- typs -------- */
        private class DatFormatter : IFormatProvider, ICustomFormatter
        {
            /* -------- members ------- */
            private NumberFormatInfo m_nfi;

            /* ------- methods -------- */
            public DatFormatter(NumberFormatInfo nfi) { m_nfi = nfi; }

            public object GetFormat(Type formatType)
            {
                if (formatType == typeof(ICustomFormatter))
                {
                    return this;
                }
                return null;
            }

            /// <summary>
            /// The format string is ignored, and doubles always get the fixed-point F format with
            /// the stored NumberFormatInfo. Alignment such as {0,12} is still applied by the
            /// caller's composite formatting.
            /// </summary>
            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                if (arg is double)
                {
                    return ((double)arg).ToString("F", m_nfi);
                }
                else
                {
                    return arg.ToString();
                }
            }
        }
	}
}
