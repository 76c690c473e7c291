// Members of FileCdb that its callers use and the first commit lacks: written from the callers, over the native CDB functions of the glue (Module1).
using System.Collections.Generic;
using msclr.interop;

namespace BrareRio.DB
{
  public sealed partial class FileCdb
  {
    public FileCdb()
    {
      m_index = 0;
      m_lockMode = CdbLockMode.Unlocked;
    }

    public FileCdb(string filePath) : this()
    {
      open(filePath);
    }

    private static CdbError toCdbError(cd_error_t error)
    {
      switch (error)
      {
        case cd_error_t.CD_OK: return CdbError.NONE;
        case cd_error_t.CD_NOTFOUND: return CdbError.NOTFOUND;
        default: return CdbError.CDB_ERROR;
      }
    }

    /// <summary>Opens (or creates) the database file; a FileCdb that is open already is closed first.</summary>
    public override unsafe CdbError open(string name)
    {
      if (this.isOpen())
        this.close();
      if (string.IsNullOrWhiteSpace(name))
        return CdbError.CDB_ERROR;
      std.bl path;
      char* text;
      using (UnicodeStringMarshaler marshaler = new UnicodeStringMarshaler(&text, name))
      {
        path._Ptr = text;
        int index = global::Module1.elbenor_cdb_init_wstring(&path, 0);
        if (index <= 0)
          return CdbError.CDB_ERROR;
        this.m_index = index;
      }
      this.m_filePath = name;
      return CdbError.NONE;
    }

    public override bool isOpen()
    {
      return this.m_index > 0 && global::Module1.elbenor_cdb_status(this.m_index) != 0;
    }

    /// <summary>Writes the records to the file and closes it; a closed FileCdb stays closed.</summary>
    public override CdbError close()
    {
      if (this.m_index > 0)
      {
        global::Module1.elbenor_cdb_close(this.m_index);
        this.m_index = 0;
        this.m_lockMode = CdbLockMode.Unlocked;
      }
      return CdbError.NONE;
    }

    public override int getUpdateNo(int kwh, int kwl)
    {
      return global::Module1.elbenor_cdb_getupdate_ex(this.m_index, kwh, kwl);
    }

    /// <summary>Moves kwh/kwl to the next stored key (both 0 when there is none).</summary>
    public override unsafe CdbError getNextKey(ref int kwh, ref int kwl)
    {
      int h = kwh, l = kwl;
      global::Module1.elbenor_cdb_kenq_ex(this.m_index, &h, &l, 0);
      kwh = h;
      kwl = l;
      return h == 0 && l == 0 ? CdbError.NOTFOUND : CdbError.NONE;
    }

    public override CdbError getKeysForKwh(int kwh, HashSet<int> kwls)
    {
      kwls.Clear();
      if (!this.isOpen())
        return CdbError.CDB_ERROR;
      // The walk starts after the last key of the kwh before, so it meets every key of this kwh.
      int h = kwh - 1, l = -1;
      while (this.getNextKey(ref h, ref l) == CdbError.NONE && h == kwh)
        kwls.Add(l);
      return kwls.Count > 0 ? CdbError.NONE : CdbError.NOTFOUND;
    }

    public override unsafe CdbError getKeysForKwhAndRange(int kwh, std.KwlFlagBuffer* kwls, int kwlFrom, int kwlTo)
    {
      return this.flagExistingKeys(kwh, kwls, kwlFrom, kwlTo);
    }

    public override bool exists(int kwh, int kwl)
    {
      return global::Module1.elbenor_cdb_kexist_ex(this.m_index, kwh, kwl) > 0;
    }

    public override CdbError @lock(int kwh, int kwl)
    {
      CdbError error = toCdbError(global::Module1.elbenor_cdb_lock_ex(this.m_index, kwh, kwl));
      if (error == CdbError.NONE)
        this.m_lockMode = CdbLockMode.Locked;
      return error;
    }

    public override CdbError unlock(int kwh, int kwl)
    {
      CdbError error = toCdbError(global::Module1.elbenor_cdb_readlock_release(this.m_index, kwh, kwl));
      if (error == CdbError.NONE)
        this.m_lockMode = CdbLockMode.Unlocked;
      return error;
    }

    /// <summary>Reads one record; *len holds the buffer size and receives the record size. A too small buffer gets CDB_ERROR.</summary>
    public override unsafe CdbError read(int kwh, int kwl, void* dataBuffer, ulong* len, CdbReadWriteMode readWriteMode)
    {
      int size = *len > int.MaxValue ? int.MaxValue : (int)*len;
      CdbError error = toCdbError(global::Module1.elbenor_cdb_get(this.m_index, kwh, kwl, dataBuffer, &size, (int)readWriteMode));
      *len = (ulong)size;
      return error;
    }

    public override unsafe CdbError write(int kwh, int kwl, void* dataBuffer, ulong len, CdbReadWriteMode readWriteMode)
    {
      int size = (int)len;
      return toCdbError(global::Module1.elbenor_cdb_put(this.m_index, kwh, kwl, dataBuffer, &size, (int)readWriteMode));
    }

    public override CdbError del(int kwh, int kwl)
    {
      return toCdbError(global::Module1.elbenor_cdb_del(this.m_index, kwh, kwl));
    }

    /// <summary>Deletes every key of the kwh.</summary>
    public override CdbError del(int kwh)
    {
      return toCdbError(global::Module1.elbenor_cdb_del(this.m_index, kwh, -1));
    }
  }
}
