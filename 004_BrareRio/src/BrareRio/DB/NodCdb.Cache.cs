// Members of NodCdb that its callers use and the first commit lacks: written from the callers, over the cache the first commit's members fill and flush.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BrareRio.DB
{
    public sealed partial class NodCdb
    {
        private int m_readKwh;
        private int m_readKwl;
        private int m_readIdx = -1;

        /// <summary>A database kept in the project information of the document whose main system path is revitDocumentPath.</summary>
        public NodCdb(string revitDocumentPath)
        {
            m_revitDocumentPath = revitDocumentPath;
            m_cachedNOD = new Dictionary<int, Dictionary<int, Dictionary<int, string>>>();
        }

        public override string getPath()
        {
            return m_revitDocumentPath;
        }

        public override HashSet<int> GetKeysForKwh(int kwh)
        {
            HashSet<int> kwls = new HashSet<int>();
            getKeysForKwh(kwh, kwls);
            return kwls;
        }

        /// <summary>Moves kwh/kwl to the next cached key, ordered by kwh then kwl; NOTFOUND (and both 0) when there is none.</summary>
        public override CdbError getNextKey(ref int kwh, ref int kwl)
        {
            int bestKwh = 0, bestKwl = 0;
            bool found = false;
            foreach (KeyValuePair<int, Dictionary<int, Dictionary<int, string>>> h in m_cachedNOD)
            {
                foreach (int l in h.Value.Keys)
                {
                    bool after = h.Key > kwh || (h.Key == kwh && l > kwl);
                    bool before = !found || h.Key < bestKwh || (h.Key == bestKwh && l < bestKwl);
                    if (after && before)
                    {
                        bestKwh = h.Key;
                        bestKwl = l;
                        found = true;
                    }
                }
            }
            kwh = bestKwh;
            kwl = bestKwl;
            return found ? CdbError.NONE : CdbError.NOTFOUND;
        }

        public override unsafe CdbError getKeysForKwhAndRange(int kwh, std.KwlFlagBuffer* kwls, int kwlFrom, int kwlTo)
        {
            return this.flagExistingKeys(kwh, kwls, kwlFrom, kwlTo);
        }

        public override bool exists(int kwh, int kwl)
        {
            Dictionary<int, Dictionary<int, string>> kwl_data;
            return m_cachedNOD.TryGetValue(kwh, out kwl_data) && kwl_data.ContainsKey(kwl) && kwl_data[kwl].Count > 0;
        }

        /// <summary>
        /// Reads a record of the key: kNew the first, kLocked the one read last, any other mode the
        /// next one. *len holds the buffer size and receives the record size; a too small buffer gets
        /// CDB_ERROR and no data.
        /// </summary>
        public override unsafe CdbError read(int kwh, int kwl, void* data, ulong* len, CdbReadWriteMode mode)
        {
            Dictionary<int, Dictionary<int, string>> kwl_data;
            if (!m_cachedNOD.TryGetValue(kwh, out kwl_data) || !kwl_data.ContainsKey(kwl))
                return CdbError.NOTFOUND;
            List<int> indices = new List<int>(kwl_data[kwl].Keys);
            indices.Sort();
            bool sameKey = m_readKwh == kwh && m_readKwl == kwl;
            int idx;
            if (mode == CdbReadWriteMode.kLocked && sameKey && m_readIdx >= 0)
                idx = kwl_data[kwl].ContainsKey(m_readIdx) ? m_readIdx : -1;
            else if (mode == CdbReadWriteMode.kNew || !sameKey || m_readIdx < 0)
                idx = indices.Count > 0 ? indices[0] : -1;
            else
            {
                int pos = indices.FindIndex(i => i > m_readIdx);
                idx = pos < 0 ? -1 : indices[pos];
            }
            m_readKwh = kwh;
            m_readKwl = kwl;
            if (idx < 0)
            {
                m_readIdx = int.MaxValue;
                return CdbError.NOTFOUND;
            }
            m_readIdx = idx;
            byte[] bytes = Convert.FromBase64String(kwl_data[kwl][idx]);
            ulong capacity = *len;
            *len = (ulong)bytes.Length;
            if ((ulong)bytes.Length > capacity || (data == null && bytes.Length > 0))
                return CdbError.CDB_ERROR;
            if (bytes.Length > 0)
                Marshal.Copy(bytes, 0, new IntPtr(data), bytes.Length);
            return CdbError.NONE;
        }

        /// <summary>Fills the cache from the stored "kwh-kwl-idx//data" strings; a string that cannot be split is skipped.</summary>
        private unsafe void writeEntityDataToCache(IList<string> recordList)
        {
            foreach (string entityString in recordList)
            {
                string recordIdString = null, dataString = null;
                if (!splitRecordString(entityString, ref recordIdString, ref dataString))
                    continue;
                int kwh, kwl, recordIdx;
                if (!splitRecordIdentifier(recordIdString, &kwh, &kwl, &recordIdx))
                    continue;
                writeSingleRecordToCache(kwh, kwl, recordIdx, dataString);
            }
        }
    }
}
