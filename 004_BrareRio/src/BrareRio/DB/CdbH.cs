/*
 * Defines an error record with its element entries, an abstract database interface whose records
 * are addressed by an integer pair (kwh, kwl), and static helpers that work through that interface
 * or hand a database's index to native routines. The copy and sync helpers collect the kwl keys
 * under one kwh with getKeysForKwh, then go key by key through copy or sync overloads that take
 * explicit keys. Subclasses of ICdb supply storage, locking and reading; the base class adds only
 * defaults and a key-flagging routine built on exists().
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using std;

namespace BrareRio.DB
{
/// <summary>
/// One error entry: severity level, error number, reporting program and the elements it concerns;
/// the constructor starts everything at zero or empty, and Elements is a list rather than null.
/// </summary>
public class CdbErrorData
{
public struct ElemData
{
	public int StructuralElementType;
	public int StructuralElementId;
	public string Guid;
	/// <summary>
	/// Only the type is set; id 0 and an empty Guid leave Undefined true until one of them is
	/// filled in.
	/// </summary>
	public ElemData( int type )
	{
		StructuralElementType = type;
		StructuralElementId = 0;
		Guid = string.Empty;
	}
	public bool Undefined
	{
		get
		{
			// Both must be blank to count as undefined: id 0 with a Guid, or a nonzero id with no
			// Guid, is defined.
			return (StructuralElementId == 0) && String.IsNullOrEmpty(Guid);
		}
	}
};
public int Level;
public int ErrorNumber;
public string ProgramName;
public List<ElemData> Elements;
public CdbErrorData()
{
	Level = 0;
	ErrorNumber = 0;
	ProgramName = string.Empty;
	Elements = new List<ElemData>();
}
};

public abstract partial class ICdb : System.IDisposable
{
/// <summary>
/// Defaults of -1; upgradeCdb and createDefaultActionFromName pass getIndex() to native code, so a
/// subclass that does not override it passes -1.
/// </summary>
public virtual int getIndex()
{
	return -1;
}

public virtual int Index
{
	get
	{
		return -1;
	}
}

public virtual int getUpdateNo(int kwh, int kwl)
{
	return -1;
}

public virtual int getUpdateNo()
{
	return -1;
}

public abstract CdbError open(string name);

public abstract bool isOpen();

public abstract CdbError close();
public abstract void flush();
public abstract void remove();
public abstract CdbError getNextKey(ref int kwh, ref int kwl);
public abstract CdbError getKeysForKwh(int kwh, HashSet<int> kwls);
public abstract HashSet<int> GetKeysForKwh(int kwh);
public abstract unsafe CdbError getKeysForKwhAndRange(int kwh, std.KwlFlagBuffer* kwls, int kwlFrom, int kwlTo);

/// <summary>
/// getKeysForKwhAndRange by exists(): one flag per kwl of the range; NOTFOUND when no key of
/// the range exists, CDB_ERROR when the buffer is missing or too small.
/// </summary>
protected unsafe CdbError flagExistingKeys(int kwh, std.KwlFlagBuffer* kwls, int kwlFrom, int kwlTo)
{
	// The buffer needs one flag per kwl of the inclusive range, e.g. kwlFrom 5 and kwlTo 8 need
	// count of at least 4; a reversed range is rejected too.
	if (kwls == null || kwlTo < kwlFrom || kwls->count < kwlTo - kwlFrom + 1)
		return CdbError.CDB_ERROR;
	bool any = false;
	for (int kwl = kwlFrom; kwl <= kwlTo; kwl++)
	{
		bool exists = this.exists(kwh, kwl);
		// Flags are stored relative to kwlFrom: in range 5..8, kwl 7 goes to flags[2].
		kwls->flags[kwl - kwlFrom] = (byte)(exists ? 1 : 0);
		any |= exists;
	}
	// One existing key is enough for NONE, even if every other flag is 0.
	return any ? CdbError.NONE : CdbError.NOTFOUND;
}

public abstract bool exists(int kwh, int kwl);
public abstract CdbError @lock(int kwh, int kwl);
public abstract CdbError unlock(int kwh, int kwl);
public abstract unsafe CdbError read(int kwh, int kwl, void *dataBuffer, ulong* len, CdbReadWriteMode readWriteMode);
public abstract unsafe CdbError write(int kwh, int kwl, void *dataBuffer, ulong len, CdbReadWriteMode readWriteMode);
public abstract CdbError del(int kwh, int kwl);
public abstract CdbError del(int kwh);
public abstract void free(int kwh, int kwl);


/// <summary>
/// The base version acts only when disposing is false, by routing through Dispose(); the true
/// passed by Dispose() does nothing here, so cleanup belongs in overrides.
/// </summary>
[HandleProcessCorruptedStateExceptions]
protected virtual void Dispose(bool disposing)
{
	if (!disposing)
	{
		this.Dispose();
	}
}

// Dispose() calls Dispose(true)
public void Dispose()
{
	// Calls the virtual overload so a subclass override runs before finalization is suppressed.
	Dispose(true);
	// take this object off the finalization queue
	// and prevent finalization code for this object
	// from executing a second time.
	System.GC.SuppressFinalize(this);
}
}


public static partial class CdbHelper
{
/// <summary>
/// Keys are taken from the target database, not the source, and handed to the overload that syncs
/// an explicit key list.
/// </summary>
public static void sync(ICdb from, ICdb to, int kwh)
{
    var kwls = new HashSet<int>();
    to.getKeysForKwh(kwh, kwls);
    var kwl_keys = new List<int>();
    foreach (var kwl in kwls) kwl_keys.Add(kwl);
    sync(from, to, kwh, kwl_keys);
}

/// <summary>
/// Each kwl is copied to the same key in the target.
/// </summary>
public static void copy(ICdb from, ICdb to, int kwh, IEnumerable<int> kwl_keys)
{
    foreach (var kwl in kwl_keys)
    {
        copy(from, to, kwh, kwl, kwl);
    }
}

public static void copy(ICdb from, ICdb to, int kwh, int kwl)
{
    copy(from, to, kwh, kwl, kwl);
}

/// <summary>
/// Copies every kwl the source holds under kwh, keeping the same keys in the target.
/// </summary>
public static void copy(ICdb from, ICdb to, int kwh)
{
    var kwls = new HashSet<int>();
    from.getKeysForKwh(kwh, kwls);
    foreach (var kwl in kwls)
    {
        copy(from, to, kwh, kwl, kwl);
    }
}


public static void getNextKey(ICdb cdb, ref int kwh, ref int kwl)
{
    cdb.getNextKey(ref kwh, ref kwl);
}

/// <summary>
/// Builds a CdbErrorMessages reader, fills it from cdb and returns its Errors list.
/// </summary>
public static IList<CdbErrorData> ReadErrorMessages(ICdb cdb)
{
	CdbErrorMessages em = new CdbErrorMessages();
	em.ReadErrors(cdb);
	return em.Errors;
}

public static bool hasSystemInfoData(ICdb cdb)
{
	if (cdb == null)
		throw new System.ArgumentNullException();
	// Reports whether the record at key pair 10, 0 exists.
	return cdb.exists(10, 0);
}
/// <summary>
///  Upgrade an existing CDB project file to have the latest record format.
/// </summary>
public static bool upgradeCdb(ICdb cdb)
{
	if( cdb == null )
		throw new System.ArgumentNullException();
	// Passes the database index and two zero values to the native upgrade routine and returns its
	// result.
	return NativeMethods.elbenor_test_and_upgrade_cdb(cdb.getIndex(), 0L, 0L);
}
}

public static partial class CdbActionHelper
{
public static bool existsAction(ICdb cdb, string name)
{
	if (cdb == null || name == null)
		throw new System.ArgumentNullException();

    // Linear scan of all actions; == compares Id and name ordinally and case-sensitively.
    foreach (ActionInfo info in getActions(cdb))
    {
        if( info.Id == name)
            return true;
    }

    return false;
}

public static bool createDefaultActionFromName(ICdb cdb, string name)
{
	if (cdb == null || name == null)
		throw new System.ArgumentNullException();
	// The key is derived from the name, so the native routine creates the default action at that
	// kwl.
	int kwl = createKwlFromName(name);
	return NativeMethods.elbenor_lc_create_default_action(cdb.getIndex(), kwl);
}
}
}
