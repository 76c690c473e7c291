/*
 * Wraps one raw database record, addressed by the key pair KWH/KWL, as serializable data that
 * StorableDataHelper can keep in a Revit document. Records are read from an ICdb as byte arrays,
 * written back unchanged by ExportToCDB, and reconciled by UpdateFromCDB, which marks duplicates
 * and records the database no longer has and appends new ones. Removal is signalled by a negative
 * ElementId rather than by dropping the object, and CDBaseEntityComparer matches records by key
 * pair alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.DB;
using BrareRio.DBUtils;
using System.Runtime.Serialization;
using BrareRio.Analysis.Data;

namespace BrareRio.Analysis
{
  /// <summary>
  /// Only the key pair and the raw bytes are serialized; ElementId is not written by GetObjectData.
  /// </summary>
  [Serializable]
  public class CDBaseEntity : IStorableData, ISerializable
  {
    private int     _kwh = 0;
    private int     _kwl = 0;
    public  byte[]  _rawData = null;
    
    public virtual Guid GetSchemaGuid()
    {
      return new Guid("506DBE23-2409-4DB7-8CB6-2943BB80F67B");
    }

    Guid              IStorableData.SchemaGUID      => this.GetSchemaGuid();
    int               IStorableData.ElementId       { get; set; }
    /// <summary>
    /// This "kwh/kwl" text, e.g. "9/12", is the key UpdateFromCDB uses to match document records
    /// against database records.
    /// </summary>
    string            IStorableData.ElementName     => $"{_kwh}/{_kwl}";
    System.Runtime.Serialization.SerializationBinder IStorableData.Binder => null;

    public int KWH => _kwh;
    public int KWL => _kwl;
    public string Name => ((IStorableData)this).ElementName;

    /// <summary>
    /// Throws unless this entity has a non-zero key, both keys equal the source's and the source
    /// carries bytes; the source's array reference is then shared, not copied.
    /// </summary>
    public void JoinData(CDBaseEntity source)
    {
      bool bOk = _kwh != 0 || _kwl != 0;
      if (bOk) bOk = _kwh == source._kwh && _kwl == source._kwl;
      if (bOk) bOk = (source._rawData?.Length ?? 0) > 0;
      if (!bOk)
      {
        throw new Exception("CDBaseEntity tries to join incompatible data");
      }
      _rawData = source._rawData;
    }

    /// <summary>
    /// Negating the absolute value makes repeated marking harmless; an ElementId of 0 stays 0 and
    /// never reads as marked.
    /// </summary>
    public void MarkForRemoval()
    {
      ((IStorableData)this).ElementId = -Math.Abs(((IStorableData)this).ElementId);
    }

    public bool IsMarkedForRemoval => ((IStorableData)this).ElementId < 0;

    public CDBaseEntity() { }

    /// <summary>
    /// Returns null instead of an empty entity when no bytes exist for the key, and sets the keys
    /// only on success.
    /// </summary>
    public static CDBaseEntity CreateFromCDB(ICdb cdb, int kwh, int kwl)
    {
      CDBaseEntity e = new CDBaseEntity();
      e._rawData = CdbRawDataHelper.readRawDataFromCDB(cdb, kwh, kwl);
      if ((e._rawData?.Length ?? 0) > 0)
      {
        e._kwh = kwh;  e._kwl = kwl;
        return e;
      }
      return null;
    }

    public static CDBaseEntity CreateFromCDB(ICdb cdb, int kwh, int kwl, Predicate<int> id_filter)
    {
      CDBaseEntity e = new CDBaseEntity();
      e._rawData = CdbRawDataHelper.readRawDataFromCDB(cdb, kwh, kwl, id_filter);
      if ((e._rawData?.Length ?? 0) > 0)
      {
        e._kwh = kwh;  e._kwl = kwl;
        return e;
      }
      return null;
    }

    /// <summary>
    /// A key lookup error or no keys gives an empty list; ids whose data comes back empty are
    /// skipped.
    /// </summary>
    public static List<CDBaseEntity> CreateFromCDB(ICdb cdb, int kwh)
    {
      List<CDBaseEntity> entities = new List<CDBaseEntity>();
      HashSet<int> ids = new HashSet<int>();
      CdbError err = cdb.getKeysForKwh(kwh, ids);
      if (err != CdbError.no_error || ids.Count == 0) return entities;
      foreach (int kwl in ids)
      {
        CDBaseEntity e = CreateFromCDB(cdb, kwh, kwl);
        if (e != null)
          entities.Add(e);
      }
      return entities;
    }

    /// <summary>
    /// The set of keys read here matches the set InitBrarerioDatabase copies, so a document round
    /// trip covers the same data; key 0/99 leaves out ids 0 and 1.
    /// </summary>
    public static List<CDBaseEntity> CreateAllForRevitDocumentFromCDB(ICdb cdb)
    {
      CDBaseEntity e = null;
      List<CDBaseEntity> entities = new List<CDBaseEntity>();
      entities.AddRange(CreateFromCDB(cdb, 10));
      if ((e = CreateFromCDB(cdb, 0, 99, (int id) => { return id > 1; })) != null)
        entities.Add(e);
      if ((e = CreateFromCDB(cdb, 0, 100)) != null)
        entities.Add(e);
      if ((e = CreateFromCDB(cdb, 0, 101)) != null)
        entities.Add(e);
      entities.AddRange(CreateFromCDB(cdb, 1));
      entities.AddRange(CreateFromCDB(cdb, 2));
      entities.AddRange(CreateFromCDB(cdb, 4));
      entities.AddRange(CreateFromCDB(cdb, 9));
      entities.AddRange(CreateFromCDB(cdb, 14));
      entities.AddRange(CreateFromCDB(cdb, 173));
      if ((e = CreateFromCDB(cdb, 200, 6)) != null)
        entities.Add(e);
      return entities;
    }

    private bool ExportToCDB(ICdb cdb)
    {
      if (_rawData == null || _rawData.Length == 0)
        throw new Exception("No Data to store to BrareRio CDBase!");
      if (_kwh == 0 && _kwl == 0)
        throw new Exception("Invalid keys to store to BrareRio CDBase!");

      bool bOk = CdbRawDataHelper.writeRawDataToCDB(cdb, _kwh, _kwl, _rawData);
      return bOk;
    }

    /// <summary>
    /// Stops at the first record that fails to write and returns false, leaving earlier writes in
    /// place; an empty list also yields false because bOk starts false. Throws from the private
    /// overload end here as false.
    /// </summary>
    public static bool ExportToCDB(ICdb cdb, List<CDBaseEntity> entities)
    {
      bool bOk = false;
      try
      {
        foreach (CDBaseEntity e in entities)
        {
          if (!(bOk = e.ExportToCDB(cdb)))
            break;
        }
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        bOk = false;
      }
      return bOk;
    }

    /// <summary>
    /// First pass marks duplicates so only the highest ElementId survives per key: ids 3 and 7 on
    /// 9/12 mark the 3 entry. Survivors then take the database's bytes or are marked if the
    /// database lacks their key, and database records with no surviving entry are appended. Marked
    /// entries stay in the list; an empty database leaves only the duplicate marks.
    /// </summary>
    public static void UpdateFromCDB(ICdb cdb, List<CDBaseEntity> entities)
    {
      int count = 0;
      CDBaseEntityComparer comparer = new CDBaseEntityComparer();
      CDBaseEntity[] doc_entities = entities.ToArray();
      for (int i = 0, ic = doc_entities.Count(); i < ic; i++)
      {
        CDBaseEntity doc_entity = doc_entities[i];
        if (doc_entity.IsMarkedForRemoval)
          continue;
        for (int j = i + 1; j < ic; j++)
        {
          CDBaseEntity other = doc_entities[j];
          if (other.IsMarkedForRemoval)
            continue;
          if (comparer.Equals(doc_entity, other))
          {
            ++count;
            if (((IStorableData)other).ElementId < ((IStorableData)doc_entity).ElementId)
              other.MarkForRemoval();
            else
            { 
              doc_entity.MarkForRemoval();
              break;
            }
          }
        }
      }
      Debug.rvt_assert(count == 0, "One or more double cdb entities found!");

      Dictionary<string, CDBaseEntity> cdb_entities = CreateAllForRevitDocumentFromCDB(cdb)
        .ToDictionary(e => $"{e.KWH}/{e.KWL}");

      if (cdb_entities.Count == 0)
        return;

      foreach (CDBaseEntity doc_entity in entities.Where(e => !e.IsMarkedForRemoval))
      {
        string key = $"{doc_entity.KWH}/{doc_entity.KWL}";
        if (cdb_entities.ContainsKey(key))
          doc_entity.JoinData(cdb_entities[key]);
        else
          doc_entity.MarkForRemoval();
      }
      List<CDBaseEntity> new_entities = new List<CDBaseEntity>();
      // ToDictionary throws on a repeated key, so this relies on the first pass leaving one
      // unmarked entry per key.
      Dictionary<string, CDBaseEntity> dict_entities = entities
        .Where(e => e.IsMarkedForRemoval == false)
        .ToDictionary(e => $"{e.KWH}/{e.KWL}");
      cdb_entities.Keys.ForEach( k => {
        if (!dict_entities.ContainsKey(k))
          new_entities.Add(cdb_entities[k]);
      });
      entities.AddRange(new_entities);
    }

    #region Serialization

    /// <summary>
    /// Resets fields before deserialization so a record with missing fields keeps zero keys and
    /// null data.
    /// </summary>
    [System.Runtime.Serialization.OnDeserializing]
    void SetDefaults(System.Runtime.Serialization.StreamingContext sc)
    {
      _kwh = 0;
      _kwl = 0;
      _rawData = null;
    }

    /// <summary>
    /// A SerializationException such as a missing field is swallowed, keeping what was read so far;
    /// a zero key pair or any other exception is asserted and rethrown.
    /// </summary>
    public CDBaseEntity(System.Runtime.Serialization.SerializationInfo info,
                        System.Runtime.Serialization.StreamingContext context)
    {
      try
      {
        _kwh = info.GetInt32("EntityType");
        _kwl = info.GetInt32("EntityId");
        if (_kwh == 0 && _kwl == 0)
          throw new Exception("Invalid BrareRio CDB data stored in revit document!");
        _rawData = info.GetValue("CdbData", typeof(byte[])) as byte[];
      }
      catch (System.Runtime.Serialization.SerializationException)
      { }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        throw;
      }
    }

    /// <summary>
    /// Refuses records without bytes or with both keys zero, the same checks ExportToCDB makes.
    /// </summary>
    public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      if (_rawData == null || _rawData.Length == 0)
        throw new System.Runtime.Serialization.SerializationException("No Data to serialize");
      if (_kwh == 0 && _kwl == 0)
        throw new System.Runtime.Serialization.SerializationException("Invalid key for BrareRio data record");
      info.AddValue("EntityType", _kwh);
      info.AddValue("EntityId", _kwl);
      info.AddValue("CdbData", _rawData, typeof(byte[]));
    }
    #endregion

    private static byte[] UnzipData(byte[] zipped)
    {
      using (var ms = new MemoryStream(zipped))
      using (var zs = new GZipStream(ms, CompressionMode.Decompress))
      using (var os = new MemoryStream())
      {
        zs.CopyTo(os);
        return os.ToArray();
      }
    }
  }

  /// <summary>
  /// Equality uses the key pair only, ignoring ElementId and data; null arguments throw.
  /// </summary>
  public class CDBaseEntityComparer : IEqualityComparer<CDBaseEntity>
  {
    public bool Equals(CDBaseEntity a, CDBaseEntity b)
    {
      if (a == null || b == null)
        throw new ArgumentNullException();
      return a.KWH == b.KWH && a.KWL == b.KWL;
    }

    public int GetHashCode(CDBaseEntity obj)
    {
      // XOR makes swapped keys collide, e.g. 1/2 and 2/1 both give 3; Equals still tells them
      // apart.
      return (obj.KWH ^ obj.KWL).GetHashCode();
    }
  }
}
