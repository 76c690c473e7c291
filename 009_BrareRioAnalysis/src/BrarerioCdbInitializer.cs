using System;
using System.Text;

namespace BrareRio.DB
{
    /// <summary>
    /// Sets a database up for the analysis: its system record (key 10/0: a general 3D system,
    /// title, group divisor and gravity axis, as BrarerioSystem reads it) and its design code.
    /// </summary>
    public class BrarerioCdbInitializer
    {
        private readonly ICdb _cdb;

        public BrarerioCdbInitializer(ICdb cdb)
        {
            _cdb = cdb ?? throw new ArgumentNullException(nameof(cdb));
        }

        /// <summary>
        /// Brings an open database's records up to the current format. Failed when the database is
        /// not open or the upgrade fails; Upgraded when its format version changed.
        /// </summary>
        public static CdbUpgradeResult CheckAndUpgrade(ICdb cdb)
        {
            if (cdb == null || !cdb.isOpen())
                return CdbUpgradeResult.Failed;
            int version = cdb.getVersion();
            if (!CdbHelper.upgradeCdb(cdb))
                return CdbUpgradeResult.Failed;
            return cdb.getVersion() == version ? CdbUpgradeResult.UpToDate : CdbUpgradeResult.Upgraded;
        }

        public bool HasSystemInfo()
        {
            return CdbHelper.hasSystemInfoData(_cdb);
        }

        /// <summary>Sets the design code and gravity; the title and group divisor stay as the database has them.</summary>
        public bool Initialize(DesignCodeProvider designCode, GravityDirectionEnum gravity)
        {
            BrarerioSystem system = new BrarerioSystem();
            bool known = system.UpdateFrom(_cdb);
            return Initialize(designCode, gravity, known ? system.SystemName : string.Empty, system.GroupDivisor);
        }

        public bool Initialize(DesignCodeProvider designCode, GravityDirectionEnum gravity, string projectTitle, int groupDivisor)
        {
            if (designCode == null || !designCode.WriteTo(_cdb))
                return false;
            return UpdateSystem(gravity, projectTitle, groupDivisor);
        }

        /// <summary>Writes the system record: gravity, title (at most 128 characters) and group divisor.</summary>
        public unsafe bool UpdateSystem(GravityDirectionEnum gravity, string projectTitle, int groupDivisor)
        {
            byte[] record = new byte[BrarerioSystem.RecordSize];
            BitConverter.GetBytes((int)BrarerioSystem.SystemTypeEnum.General3D).CopyTo(record, 0);
            string title = projectTitle ?? string.Empty;
            if (title.Length > BrarerioSystem.TitleChars)
                title = title.Substring(0, BrarerioSystem.TitleChars);
            Encoding.Unicode.GetBytes(title).CopyTo(record, 4);
            BitConverter.GetBytes(groupDivisor).CopyTo(record, 4 + 2 * BrarerioSystem.TitleChars);
            BitConverter.GetBytes((int)gravity).CopyTo(record, 8 + 2 * BrarerioSystem.TitleChars);
            fixed (byte* p = record)
            {
                if (_cdb.write(BrarerioSystem.SystemKwh, BrarerioSystem.SystemKwl, p, (ulong)record.Length, CdbReadWriteMode.kNew) != CdbError.NONE)
                    return false;
            }
            _cdb.flush();
            return true;
        }
    }
}
