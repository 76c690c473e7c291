// Stand-in for one database of the maker's native CDB library: not the maker's code, written from the callers: a keyed record store in a file (records under kwh/kwl keys, several records per key, an update count per key).
using System;
using System.Collections.Generic;
using System.IO;

namespace NativeCdb
{
    public sealed class CdbFile
    {
        private const int Magic = 0x53424443; // "CDBS"

        private sealed class Key
        {
            public readonly List<byte[]> Records = new List<byte[]>();
            public int Update;
            public int Position = -1;
        }

        private readonly SortedDictionary<long, Key> m_keys = new SortedDictionary<long, Key>();

        public string Path { get; }

        private CdbFile(string path)
        {
            Path = path;
        }

        private static long Id(int kwh, int kwl)
        {
            return ((long)kwh << 32) | (uint)kwl;
        }

        private static int Kwh(long id) { return (int)(id >> 32); }
        private static int Kwl(long id) { return (int)(uint)id; }

        /// <summary>Opens the file, reading its records when it exists; a missing file starts empty and is created on the first save.</summary>
        public static CdbFile Open(string path)
        {
            CdbFile cdb = new CdbFile(path);
            if (File.Exists(path) && new FileInfo(path).Length > 0)
            {
                using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
                {
                    if (r.ReadInt32() != Magic)
                        throw new InvalidDataException("Not a CDB file: " + path);
                    int count = r.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        int kwh = r.ReadInt32();
                        int kwl = r.ReadInt32();
                        Key key = new Key();
                        key.Update = r.ReadInt32();
                        int records = r.ReadInt32();
                        for (int j = 0; j < records; j++)
                            key.Records.Add(r.ReadBytes(r.ReadInt32()));
                        cdb.m_keys[Id(kwh, kwl)] = key;
                    }
                }
            }
            else
            {
                string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
                if (!Directory.Exists(dir))
                    throw new DirectoryNotFoundException(dir);
            }
            return cdb;
        }

        public void Save()
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(Path)))
            {
                w.Write(Magic);
                w.Write(m_keys.Count);
                foreach (KeyValuePair<long, Key> entry in m_keys)
                {
                    w.Write(Kwh(entry.Key));
                    w.Write(Kwl(entry.Key));
                    w.Write(entry.Value.Update);
                    w.Write(entry.Value.Records.Count);
                    foreach (byte[] record in entry.Value.Records)
                    {
                        w.Write(record.Length);
                        w.Write(record);
                    }
                }
            }
        }

        /// <summary>Number of records under the key, 0 when it does not exist.</summary>
        public int Count(int kwh, int kwl)
        {
            Key key;
            return m_keys.TryGetValue(Id(kwh, kwl), out key) ? key.Records.Count : 0;
        }

        public int UpdateNo(int kwh, int kwl)
        {
            Key key;
            return m_keys.TryGetValue(Id(kwh, kwl), out key) ? key.Update : 0;
        }

        /// <summary>Reads a record: the first one (mode 0), the one at the read position (mode 3), or the next one (any other mode). Null when there is none.</summary>
        public byte[] Read(int kwh, int kwl, int mode)
        {
            Key key;
            if (!m_keys.TryGetValue(Id(kwh, kwl), out key))
                return null;
            int pos = mode == 0 ? 0 : mode == 3 ? Math.Max(key.Position, 0) : key.Position + 1;
            if (pos >= key.Records.Count)
            {
                key.Position = key.Records.Count;
                return null;
            }
            key.Position = pos;
            return key.Records[pos];
        }

        /// <summary>Writes a record: mode 0 replaces the key's records by this one, mode 3 overwrites the record at the read position, any other mode appends.</summary>
        public void Write(int kwh, int kwl, byte[] data, int mode)
        {
            Key key;
            if (!m_keys.TryGetValue(Id(kwh, kwl), out key))
            {
                key = new Key();
                m_keys[Id(kwh, kwl)] = key;
            }
            if (mode == 0)
            {
                key.Records.Clear();
                key.Records.Add(data);
                key.Position = 0;
            }
            else if (mode == 3 && key.Position >= 0 && key.Position < key.Records.Count)
            {
                key.Records[key.Position] = data;
            }
            else
            {
                key.Records.Add(data);
                key.Position = key.Records.Count - 1;
            }
            key.Update++;
        }

        /// <summary>Deletes one key, or every key of the kwh when kwl is negative. False when nothing was there.</summary>
        public bool Delete(int kwh, int kwl)
        {
            if (kwl >= 0)
                return m_keys.Remove(Id(kwh, kwl));
            List<long> ids = new List<long>();
            foreach (long id in m_keys.Keys)
                if (Kwh(id) == kwh)
                    ids.Add(id);
            foreach (long id in ids)
                m_keys.Remove(id);
            return ids.Count > 0;
        }

        /// <summary>Resets the read positions of a key, of every key of a kwh (kwl -1) or of all keys (kwh -1).</summary>
        public void Rewind(int kwh, int kwl)
        {
            foreach (KeyValuePair<long, Key> entry in m_keys)
                if ((kwh < 0 || Kwh(entry.Key) == kwh) && (kwl < 0 || Kwl(entry.Key) == kwl))
                    entry.Value.Position = -1;
        }

        /// <summary>The first stored key after (kwh, kwl), ordered by kwh then kwl; false when there is none.</summary>
        public bool NextKey(ref int kwh, ref int kwl)
        {
            long after = Id(kwh, kwl);
            foreach (long id in m_keys.Keys)
            {
                if (id > after)
                {
                    kwh = Kwh(id);
                    kwl = Kwl(id);
                    return true;
                }
            }
            return false;
        }

    }
}
