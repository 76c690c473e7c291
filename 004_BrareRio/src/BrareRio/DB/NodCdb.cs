/*
 * Stores binary key/value records in a Revit extensible-storage entity on the Project Information
 * element of one open document, working through an in-memory cache. open loads the entity's string
 * list into the cache. write Base64-encodes each buffer into the cache under kwh, kwl and a record
 * index, and flush rebuilds the whole string list and replaces the entity. Reads and deletes act
 * only on the cache, so nothing reaches the document until flush runs, and close merely clears the
 * open flag. The host document is looked up again on each entity access by matching its full path
 * against the stored path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using sbyte_type = System.SByte;
using ubyte_type = System.Byte;
using int32_type = System.Int32;
using uint32_type = System.UInt32;
using int64_type = System.Int64;
using uint64_type = System.UInt64;
using int16_type = System.Int16;
using uint16_type = System.UInt16;
using std;
using BrareRio.DB;

using int16 = System.Int16;
using uint32 = System.UInt32;

namespace BrareRio.DB
{
    //! /ingroup rvt_elbenor_base_brarerio_fea_brareriosystem

    /// <summary>
    /// An NOD Cdb is a Cdb that uses a Revit ExtensibleStorage.Entity to store key/value pairs.
    /// </summary>
    public sealed partial class NodCdb : ICdb
    {
        #region Public members
        /// <summary>
        /// Opening an already open database is a no-op that keeps the current cache. Otherwise the
        /// cache and record index are reset before loading, so data from an earlier session is
        /// discarded. A missing entity is not an error: the database simply opens empty.
        /// </summary>
        public override CdbError open(string fileName)
        {
            if (m_isOpen)
            {
                return CdbError.NONE;
            }

            m_recordIdx = 0;
            m_cachedNOD.Clear();

            try
            {
                SchemaProvider schemaProvider = SchemaProvider.instance();
                Schema revitSchema = schemaProvider.getSchema(SchemaProvider.Schema.NOD);

                Element dbElement = getEntityElement();
                Entity entity = dbElement.GetEntity(revitSchema);
                if (entity.IsValid())
                {
                    try
                    {
                        // Each stored string has the form kwh-kwl-index//data, and the list is
                        // handed to writeEntityDataToCache to fill the cache. A read failure
                        // returns CDB_ERROR with m_isOpen still false.
                        IList<string> recordList = entity.Get<IList<string>>("RecordList");
                        writeEntityDataToCache(recordList);
                    }
                    catch (Exception ex)
                    {
                        Debug.rvt_assert(false);
                        Application.Instance.logError("Failed to read NOD entity.", ex);
                        return CdbError.CDB_ERROR;
                    }
                }

                m_isOpen = true;
                return CdbError.NONE;
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("Failed to open NOD.", ex);
                return CdbError.CDB_ERROR;
            }
        }

        public override unsafe bool isOpen() { return m_isOpen; }

        /// <summary>
        /// The cache is neither flushed nor cleared here, so writes made since the last flush
        /// remain only in memory.
        /// </summary>
        public override unsafe CdbError close()
        {
            m_isOpen = false;
            return CdbError.NONE;
        }

        public override unsafe void flush() { writeCacheToEntity(); }

        /// <summary>
        /// Deletes the stored entity from the document only; the cache and the open flag are left
        /// as they are. Any failure is logged and swallowed.
        /// </summary>
        public override unsafe void remove()
        {
            try
            {
                SchemaProvider schemaProvider = SchemaProvider.instance();
                Schema revitSchema = schemaProvider.getSchema(SchemaProvider.Schema.NOD);
                Element dbElement = getEntityElement();
                dbElement.DeleteEntity(revitSchema);
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("NodCdb: Failed to remove NOD.", ex);
            }
        }

        /// <summary>
        /// kwh must be positive. kwls is cleared first, so on NOTFOUND the caller gets an empty set
        /// rather than stale keys.
        /// </summary>
        public override CdbError getKeysForKwh(int kwh, HashSet<int> kwls)
        {
            if (kwh <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            kwls.Clear();

            if (!m_cachedNOD.ContainsKey(kwh))
            {
                return CdbError.NOTFOUND;
            }

            foreach (int key in m_cachedNOD[kwh].Keys)
            {
                kwls.Add(key);
            }

            return CdbError.NONE;
        }

        /// <summary>
        /// Locking is not tracked: both calls succeed without any effect, and free below does
        /// nothing either.
        /// </summary>
        public override unsafe CdbError @lock(int32_type kwh, int32_type kwl) { return CdbError.NONE; }
        public override unsafe CdbError unlock(int32_type kwh, int32_type kwl) { return CdbError.NONE; }

        public override unsafe CdbError write(int kwh, int kwl, void* data, ulong len, CdbReadWriteMode mode)
        {
            // Requires a non-null buffer, a positive length and at least one positive key;
            // otherwise control falls through to the ArgumentException at the end.
            if (data != null && len > 0 && (kwh > 0 || kwl > 0))
            {
                // m_recordIdx is a single counter shared by all keys. The sequence kNew, kNext,
                // kNext yields indexes 0, 1, 2, while kLocked and any other mode rewrite the slot
                // at the current index.
                switch (mode)
                {
                    case CdbReadWriteMode.kNew:
                        m_recordIdx = 0;
                        break;
                    case CdbReadWriteMode.kNext:
                        ++m_recordIdx;
                        break;
                    case CdbReadWriteMode.kLocked:
                    default:
                        break;
                }

                try
                {
                    int size = (int)len;
                    byte[] bytes = new byte[size];
                    System.IntPtr ptr = new System.IntPtr(data);
                    System.Runtime.InteropServices.Marshal.Copy(ptr, bytes, 0, size);
                    // Base64 turns the raw bytes into text that the string list can hold; for
                    // example, 3 bytes become 4 characters.
                    string dataString = Convert.ToBase64String(bytes);
                    writeSingleRecordToCache(kwh, kwl, (int)m_recordIdx, dataString);
                    return CdbError.NONE;
                }
                catch (Exception e)
                {
                    BrareRio.Application.Instance.logError($"NodCdb::write: An exception occurred:" + Environment.NewLine + e.Message);
                    return CdbError.CDB_ERROR;
                }
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Removes every record index under kwl but keeps the kwh entry even if it becomes empty;
        /// flush then emits no strings for that entry.
        /// </summary>
        public override CdbError del(int kwh, int kwl)
        {
            if (kwh <= 0) throw new ArgumentOutOfRangeException();
            if (!m_cachedNOD.ContainsKey(kwh)) return CdbError.NOTFOUND;

            Dictionary<int, Dictionary<int, string>> kwl_data = m_cachedNOD[kwh];
            if (!kwl_data.ContainsKey(kwl))
            {
                return CdbError.NOTFOUND;
            }

            kwl_data.Remove(kwl);
            return CdbError.NONE;
        }

        public override CdbError del(int kwh)
        {
            if (kwh <= 0) throw new ArgumentOutOfRangeException();
            if (!m_cachedNOD.ContainsKey(kwh)) return CdbError.NOTFOUND;

            m_cachedNOD.Remove(kwh);
            return CdbError.NONE;
        }

        public override unsafe void free(int32_type kwh, int32_type kwl) { }

        #endregion

        #region Private member functions
        /// <summary>
        /// The shortest identifier, such as 1-2-0, is five characters long, so a separator at index
        /// 4 or lower, or a missing one (-1), is rejected. Base64 data may contain '/' but the
        /// identifier does not, so the first "//" is the separator. For example, 12-3-0//abcd
        /// splits at position 6 into 12-3-0 and abcd.
        /// </summary>
        private static bool splitRecordString(string entityString, ref string recordIdString, ref string dataString)
        {
            string separator = "//";
            int splitPos = entityString.IndexOf(separator);
            if (splitPos <= 4)
            {
                Debug.rvt_assert(false);
                return false;
            }
            recordIdString = entityString.Substring(0, splitPos);
            dataString = entityString.Substring(separator.Length + splitPos);
            return true;
        }

        private static string createRecordString(string recordIdentifier, string dataString)
        {
            string separator = "//";
            return recordIdentifier + separator + dataString;
        }

        /// <summary>
        /// Exactly three dash-separated parts are required. An identifier with a negative key, like
        /// 5--1-0, yields four parts and is rejected, and non-numeric parts make int.Parse throw.
        /// </summary>
        private static unsafe bool splitRecordIdentifier(string recordIdentifier, int32_type* kwh, int32_type* kwl, int32_type* recordIdx)
        {
            string[] subStrings = recordIdentifier.Split(new char[] { '-' });
            if (subStrings.Length != 3)
            {
                Debug.rvt_assert(false);
                return false;
            }

            *kwh = int.Parse(subStrings[0]);
            *kwl = int.Parse(subStrings[1]);
            *recordIdx = int.Parse(subStrings[2]);

            return true;
        }

        private static string createRecordIdentifier(int32_type kwh, int32_type kwl, int32_type recordIdx)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(kwh.ToString());
            builder.Append("-");
            builder.Append(kwl.ToString());
            builder.Append("-");
            builder.Append(recordIdx.ToString());
            return builder.ToString();
        }

        /// <summary>
        /// Returns the ProjectInformation element of the open document whose main system path
        /// resolves to the same full path as m_revitDocumentPath. Exceptions during the scan are
        /// logged and then reported like a missing match, by throwing; open, remove and flush catch
        /// and log that exception.
        /// </summary>
        private Element getEntityElement()
        {
            // The element isn't always correct. We need to ensure that it points to the
            // document we expect it to point to.
            Document entityDocument = null;
            try
            {
                foreach (Document d in BrareRio.Application.Instance.RevitUIApplication.Application.Documents)
                {
                    string s = BrareRio.Application.Instance.MainSystemPathName(d);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        if (System.IO.Path.GetFullPath(s) == System.IO.Path.GetFullPath(m_revitDocumentPath))
                        {
                            entityDocument = d;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("NOD Cdb: Exception while retrieving associated document.", ex);
                entityDocument = null;
            }

            if (entityDocument == null)
            {
                throw new Exception("NOD Cdb: Failed to retrieve associated document.");
            }

            ProjectInfo info = entityDocument.ProjectInformation;
            if (info == null)
            {
                throw new Exception("NOD Cdb: Project Information is missing and should be re-initialized.");
            }

            return info;
        }

        /// <summary>
        /// Creates the kwh and kwl levels on demand; an existing entry at the same record index is
        /// overwritten.
        /// </summary>
        private void writeSingleRecordToCache(int kwh, int kwl, int recordIdx, string data)
        {
            if (!m_cachedNOD.ContainsKey(kwh))
            {
                m_cachedNOD[kwh] = new Dictionary<int, Dictionary<int, string>>();
            }

            Dictionary<int, Dictionary<int, string>> kwl_data = m_cachedNOD[kwh];
            if (!kwl_data.ContainsKey(kwl))
            {
                kwl_data[kwl] = new Dictionary<int, string>();
            }

            kwl_data[kwl][recordIdx] = data;
        }

        /// <summary>
        /// A new Entity replaces the whole stored one, so records removed from the cache with del
        /// also disappear from the document. Strings are emitted in dictionary enumeration order.
        /// Any failure, including a document that cannot be found, is logged and returns false.
        /// </summary>
        private bool writeCacheToEntity()
        {
            try
            {
                List<string> recordList = new List<string>();
                foreach (KeyValuePair<int, Dictionary<int, Dictionary<int, string>>> kwh_data in m_cachedNOD)
                {
                    int recordId = kwh_data.Key;
                    foreach (KeyValuePair<int, Dictionary<int, string>> kwl_data in kwh_data.Value)
                    {
                        int signalId = kwl_data.Key;
                        foreach (KeyValuePair<int, string> dataPair in kwl_data.Value)
                        {
                            int recordIdx = dataPair.Key;
                            string dataString = dataPair.Value;

                            string recordIdentifier = createRecordIdentifier(recordId, signalId, recordIdx);
                            string recordString = createRecordString(recordIdentifier, dataString);
                            recordList.Add(recordString);
                        }
                    }
                }

                // An empty cache of an open database deletes the stored entity rather than
                // writing an empty list; one that failed to open leaves the entity untouched.
                if (recordList.Count > 0)
                {
                    SchemaProvider schemaProvider = SchemaProvider.instance();
                    Schema revitSchema = schemaProvider.getSchema(SchemaProvider.Schema.NOD);
                    Entity entity = new Entity(revitSchema);
                    entity.Set<IList<string>>("RecordList", recordList);

                    Element info = getEntityElement();
                    info.SetEntity(entity);
                }
                else if (m_isOpen)
                {
                    SchemaProvider schemaProvider = SchemaProvider.instance();
                    Schema revitSchema = schemaProvider.getSchema(SchemaProvider.Schema.NOD);
                    Element info = getEntityElement();
                    info.DeleteEntity(revitSchema);
                }

                return true;
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("Failed to write NOD data to entity.", ex);
                return false;
            }
        }

        #endregion

        #region Member variables
        /// <summary>
        /// Compared after Path.GetFullPath, so a relative path to the same file still matches.
        /// </summary>
        private readonly string m_revitDocumentPath;
        /// <summary>
        /// Three levels of keys, kwh then kwl then record index, mapped to a Base64 data string.
        /// </summary>
        private Dictionary<int, Dictionary<int, Dictionary<int, string>>> m_cachedNOD;
        /// <summary>
        /// Last record index used by write; it is cast to int when stored.
        /// </summary>
        private ulong m_recordIdx;
        private bool m_isOpen;
        #endregion
    }
}
