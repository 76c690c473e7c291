// Stand-in for the native elbenor::desi::DesignElement: not the maker's code; a design element record of a CDB.
using System.Runtime.InteropServices;
using elbenor.fea;

namespace elbenor.desi
{
    /// <summary>
    /// A design element as stored at (FeaKeys.DesignElement, id): its section, length [m] and local
    /// z direction; its sections (stations) are at (FeaKeys.DesignSections, id), the Guids of the
    /// members it is made of at (FeaKeys.DesignMembers, id).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct DesignElement
    {
        public int id;
        public int section_id;
        public double length;
        public double zx, zy, zz;
        public fixed char guid[48];
        public fixed char title[64];

        public string Title
        {
            get { fixed (char* t = title) return new string(t); }
            set { fixed (char* t = title) RecordText.Put(t, 64, value); }
        }

        public string Guid
        {
            get { fixed (char* t = guid) return new string(t); }
            set { fixed (char* t = guid) RecordText.Put(t, 48, value); }
        }

        public static int Id(DesignElement* p)
        {
            return p->id;
        }

        /// <summary>Reads design element id from the database into p; false if it is not stored.</summary>
        public static bool Read(DesignElement* p, int cdb_index, int id)
        {
            DesignElement[] rows = CdbRecords.ReadRows<DesignElement>(cdb_index, FeaKeys.DesignElement, id);
            if (rows.Length == 0) return false;
            *p = rows[0];
            return true;
        }

        public static void Store(DesignElement* p, int cdb_index)
        {
            CdbRecords.WriteRows(cdb_index, FeaKeys.DesignElement, p->id, new[] { *p });
        }
    }
}
