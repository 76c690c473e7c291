// Members of BrarerioSystem that its callers use and the first commit lacks: written from the callers.
using System;
using System.Runtime.InteropServices;
using System.Text;
using Autodesk.Revit.DB;

namespace BrareRio.DB
{
    public sealed partial class BrarerioSystem
    {
        /// <summary>Key of the system record.</summary>
        public const int SystemKwh = 10;
        public const int SystemKwl = 0;

        /// <summary>
        /// Layout of the system record: int system type, the title as 128 UTF-16 characters
        /// (zero-padded), int group divisor, int gravity axis (0: +Y, 1: +Z).
        /// </summary>
        public const int TitleChars = 128;
        public const int RecordSize = 4 + 2 * TitleChars + 4 + 4;

        /// <summary>Reads type, name, group divisor and gravity from the system record; false (and nothing changed) when it is missing or short.</summary>
        public bool UpdateFrom(ICdb cdb)
        {
            if (cdb == null)
                return false;
            byte[] record = CdbHelper.readRecord(cdb, SystemKwh, SystemKwl, CdbReadWriteMode.kNew);
            if (record == null || record.Length < RecordSize)
                return false;
            int type = BitConverter.ToInt32(record, 0);
            if (!Enum.IsDefined(typeof(SystemTypeEnum), type))
                return false;
            m_typeOfSystem = (SystemTypeEnum)type;
            m_systemName = Encoding.Unicode.GetString(record, 4, 2 * TitleChars).TrimEnd('\0');
            m_groupDivisor = BitConverter.ToInt32(record, 4 + 2 * TitleChars);
            m_gravityDirection = BitConverter.ToInt32(record, 8 + 2 * TitleChars) == 0 ? XYZ.BasisY : XYZ.BasisZ;
            m_initialized = true;
            return true;
        }
    }
}
