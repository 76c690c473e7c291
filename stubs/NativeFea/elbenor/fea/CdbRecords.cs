// Stand-in helper of the native elbenor::fea code for reading and writing CDB records by database index: not the maker's code; goes through the CDB stand-in (stubs/NativeCdb).
using System;
using System.Collections.Generic;
using NativeCdb;

namespace elbenor.fea
{
    /// <summary>A key holds a sequence of records; each row of type T is one record.</summary>
    public static class CdbRecords
    {
        private const int First = 0, Next = 1;

        private static unsafe byte[] Get(int cdb_index, int kwh, int kwl, int mode)
        {
            int length = 0;
            cd_error_t err = CdbLibrary.elbenor_cdb_get(cdb_index, kwh, kwl, null, &length, mode);
            if (err == cd_error_t.CD_NOTFOUND || (err != cd_error_t.CD_OK && length <= 0))
                return null;
            byte[] data = new byte[length];
            fixed (byte* b = data)
            {
                // The size query above already moved the read position onto this record.
                if (CdbLibrary.elbenor_cdb_get(cdb_index, kwh, kwl, b, &length, 3) != cd_error_t.CD_OK)
                    return null;
            }
            return data;
        }

        private static unsafe void Put(int cdb_index, int kwh, int kwl, byte[] data, int mode)
        {
            int length = data.Length;
            fixed (byte* b = data)
                CdbLibrary.elbenor_cdb_put(cdb_index, kwh, kwl, b, &length, mode);
        }

        /// <summary>All records of the key, in order; empty if the key is missing.</summary>
        public static List<byte[]> GetAll(int cdb_index, int kwh, int kwl)
        {
            var list = new List<byte[]>();
            for (byte[] r = Get(cdb_index, kwh, kwl, First); r != null; r = Get(cdb_index, kwh, kwl, Next))
                list.Add(r);
            return list;
        }

        /// <summary>Replaces the records of the key by the given ones.</summary>
        public static void PutAll(int cdb_index, int kwh, int kwl, IList<byte[]> records)
        {
            CdbLibrary.elbenor_cdb_del(cdb_index, kwh, kwl);
            for (int i = 0; i < records.Count; i++)
                Put(cdb_index, kwh, kwl, records[i], i == 0 ? First : Next);
        }

        public static bool Delete(int cdb_index, int kwh, int kwl)
        {
            return CdbLibrary.elbenor_cdb_del(cdb_index, kwh, kwl) == cd_error_t.CD_OK;
        }

        /// <summary>The kwl of every stored key of the kwh, ascending.</summary>
        public static unsafe List<int> Keys(int cdb_index, int kwh)
        {
            var keys = new List<int>();
            if (CdbLibrary.elbenor_cdb_kexist_ex(cdb_index, kwh, 0) > 0)
                keys.Add(0);
            int h = kwh, l = 0;
            while (true)
            {
                CdbLibrary.elbenor_cdb_kenq_ex(cdb_index, &h, &l, 0);
                if (h != kwh)
                    break;
                keys.Add(l);
            }
            return keys;
        }

        public static unsafe T[] ReadRows<T>(int cdb_index, int kwh, int kwl) where T : unmanaged
        {
            List<byte[]> records = GetAll(cdb_index, kwh, kwl);
            var rows = new List<T>();
            foreach (byte[] r in records)
            {
                T row = default(T);
                fixed (byte* src = r)
                    Buffer.MemoryCopy(src, &row, sizeof(T), Math.Min(r.Length, sizeof(T)));
                rows.Add(row);
            }
            return rows.ToArray();
        }

        public static unsafe void WriteRows<T>(int cdb_index, int kwh, int kwl, T[] rows) where T : unmanaged
        {
            var records = new List<byte[]>();
            foreach (T row in rows)
            {
                byte[] r = new byte[sizeof(T)];
                T copy = row;
                fixed (byte* dst = r)
                    Buffer.MemoryCopy(&copy, dst, r.Length, r.Length);
                records.Add(r);
            }
            PutAll(cdb_index, kwh, kwl, records);
        }
    }
}
