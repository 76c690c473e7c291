// Stand-in for the CDB functions of the maker's native library (elbenor_cdb_*, elbenor_lc_*, elbenor_test_and_upgrade_cdb) that the 004 glue imports: not the maker's code, written from the callers over CdbFile.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NativeCdb
{
    public static class CdbLibrary
    {
        private static readonly Dictionary<int, CdbFile> s_open = new Dictionary<int, CdbFile>();
        private static int s_lastIndex;

        private static CdbFile Get(int index)
        {
            CdbFile cdb;
            lock (s_open)
                return s_open.TryGetValue(index, out cdb) ? cdb : null;
        }

        /// <summary>Opens the database file named by path (a name without extension gets ".cdb"); returns its index (1, 2, ...) or a negative value when it cannot be opened.</summary>
        public static unsafe int elbenor_cdb_init_wstring(std.bl* path, int mode)
        {
            string name = path == null ? null : path->ToString();
            if (string.IsNullOrWhiteSpace(name))
                return -1;
            if (!System.IO.Path.HasExtension(name))
                name += ".cdb";
            try
            {
                CdbFile cdb = CdbFile.Open(name);
                lock (s_open)
                {
                    int index = ++s_lastIndex;
                    s_open[index] = cdb;
                    return index;
                }
            }
            catch (Exception)
            {
                return -2;
            }
        }

        /// <summary>1 while the index names an open database, else 0.</summary>
        public static int elbenor_cdb_status(int index)
        {
            return Get(index) != null ? 1 : 0;
        }

        /// <summary>Saves and closes the database; index 0 closes all of them.</summary>
        public static void elbenor_cdb_close(int index)
        {
            List<int> indices = new List<int>();
            lock (s_open)
            {
                if (index == 0) indices.AddRange(s_open.Keys);
                else if (s_open.ContainsKey(index)) indices.Add(index);
            }
            foreach (int i in indices)
            {
                CdbFile cdb = Get(i);
                cdb.Save();
                lock (s_open)
                    s_open.Remove(i);
            }
        }

        public static void elbenor_cdb_flush(int index)
        {
            Get(index)?.Save();
        }

        /// <summary>Reads one record into buffer; *length holds the buffer size and receives the record size. A too small buffer gets nothing and CD_ERROR.</summary>
        public static unsafe cd_error_t elbenor_cdb_get(int index, int kwh, int kwl, void* buffer, int* length, int mode)
        {
            CdbFile cdb = Get(index);
            if (cdb == null || length == null)
                return cd_error_t.CD_ERROR;
            byte[] record = cdb.Read(kwh, kwl, mode);
            if (record == null)
                return cd_error_t.CD_NOTFOUND;
            int capacity = *length;
            *length = record.Length;
            if (record.Length > capacity || (buffer == null && record.Length > 0))
                return cd_error_t.CD_ERROR;
            if (record.Length > 0)
                Marshal.Copy(record, 0, (IntPtr)buffer, record.Length);
            return cd_error_t.CD_OK;
        }

        /// <summary>Writes *length bytes from buffer as one record of the key.</summary>
        public static unsafe cd_error_t elbenor_cdb_put(int index, int kwh, int kwl, void* buffer, int* length, int mode)
        {
            CdbFile cdb = Get(index);
            if (cdb == null || length == null || *length < 0 || (buffer == null && *length > 0))
                return cd_error_t.CD_ERROR;
            byte[] record = new byte[*length];
            if (record.Length > 0)
                Marshal.Copy((IntPtr)buffer, record, 0, record.Length);
            cdb.Write(kwh, kwl, record, mode);
            return cd_error_t.CD_OK;
        }

        /// <summary>Deletes a key, or all keys of the kwh when kwl is negative.</summary>
        public static cd_error_t elbenor_cdb_del(int index, int kwh, int kwl)
        {
            CdbFile cdb = Get(index);
            if (cdb == null)
                return cd_error_t.CD_ERROR;
            return cdb.Delete(kwh, kwl) ? cd_error_t.CD_OK : cd_error_t.CD_NOTFOUND;
        }

        /// <summary>Number of records under the key (0: no such key).</summary>
        public static int elbenor_cdb_kexist_ex(int index, int kwh, int kwl)
        {
            CdbFile cdb = Get(index);
            return cdb == null ? 0 : cdb.Count(kwh, kwl);
        }

        /// <summary>Moves (*kwh, *kwl) to the next stored key; both become 0 when there is none.</summary>
        public static unsafe void elbenor_cdb_kenq_ex(int index, int* kwh, int* kwl, int mode)
        {
            CdbFile cdb = Get(index);
            int h = *kwh, l = *kwl;
            if (cdb == null || !cdb.NextKey(ref h, ref l))
            {
                h = 0;
                l = 0;
            }
            *kwh = h;
            *kwl = l;
        }

        public static int elbenor_cdb_getupdate_ex(int index, int kwh, int kwl)
        {
            CdbFile cdb = Get(index);
            return cdb == null ? -1 : cdb.UpdateNo(kwh, kwl);
        }

        /// <summary>Releases the read state of a key (kwh/kwl -1: all); the records stay in the database.</summary>
        public static void elbenor_cdb_free_ex(int index, int kwh, int kwl)
        {
            Get(index)?.Rewind(kwh, kwl);
        }

        /// <summary>Locks are accepted: one process uses the stand-in's files.</summary>
        public static cd_error_t elbenor_cdb_lock_ex(int index, int kwh, int kwl)
        {
            return Get(index) == null ? cd_error_t.CD_ERROR : cd_error_t.CD_OK;
        }

        public static cd_error_t elbenor_cdb_readlock_release(int index, int kwh, int kwl)
        {
            return Get(index) == null ? cd_error_t.CD_ERROR : cd_error_t.CD_OK;
        }

        /// <summary>The stand-in's files are always in the current format: nothing to upgrade.</summary>
        public static unsafe bool elbenor_test_and_upgrade_cdb(int index, ELBENOR_H_ProjectFile* project, QWidget* parent)
        {
            return Get(index) != null;
        }

        /// <summary>Writes an empty action record under kwh 7 (actions), kwl = the action's key.</summary>
        public static unsafe bool elbenor_lc_create_default_action(int index, int kwl)
        {
            CdbFile cdb = Get(index);
            if (cdb == null)
                return false;
            if (cdb.Count(ActionKwh, kwl) == 0)
                cdb.Write(ActionKwh, kwl, new byte[0], 0);
            return true;
        }

        /// <summary>kwh of the action records.</summary>
        public const int ActionKwh = 7;
    }
}
