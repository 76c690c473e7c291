// Members of ICdb, CdbHelper, CdbActionHelper and CdbErrorMessages that their callers use and the first commit lacks: written from the callers.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace BrareRio.DB
{
public abstract partial class ICdb
{
	/// <summary>Path of the database; null where it has none.</summary>
	public virtual string getPath()
	{
		return null;
	}

	public virtual string Path
	{
		get
		{
			return getPath();
		}
	}

	/// <summary>
	/// Reads one record as a T (see CdbReadWriteMode for which one). A record shorter than T
	/// leaves the rest zero, a longer one gives its first bytes. Null when there is no record.
	/// </summary>
	public T? readData<T>(int kwh, int kwl, CdbReadWriteMode mode = CdbReadWriteMode.kNew) where T : struct
	{
		byte[] record = CdbHelper.readRecord(this, kwh, kwl, mode);
		if (record == null)
			return null;
		int size = Marshal.SizeOf(typeof(T));
		IntPtr buffer = Marshal.AllocHGlobal(size);
		try
		{
			byte[] data = new byte[size];
			Array.Copy(record, data, Math.Min(size, record.Length));
			Marshal.Copy(data, 0, buffer, size);
			return (T)Marshal.PtrToStructure(buffer, typeof(T));
		}
		finally
		{
			Marshal.FreeHGlobal(buffer);
		}
	}
}

public static partial class CdbHelper
{
	/// <summary>
	/// Reads one record whatever its size: ICdb.read answers a too small buffer with CDB_ERROR and
	/// the record's length, and the record is read again at the read position (kLocked).
	/// Null when there is no record.
	/// </summary>
	internal static unsafe byte[] readRecord(ICdb cdb, int kwh, int kwl, CdbReadWriteMode mode)
	{
		ulong len = 0;
		CdbError err = cdb.read(kwh, kwl, null, &len, mode);
		if (err == CdbError.NOTFOUND)
			return null;
		byte[] record = new byte[len];
		if (err == CdbError.NONE)
			return record;
		fixed (byte* p = record)
		{
			if (len == 0 || cdb.read(kwh, kwl, p, &len, CdbReadWriteMode.kLocked) != CdbError.NONE)
				return null;
		}
		return record;
	}

	/// <summary>All records of the key, first to last.</summary>
	internal static List<byte[]> readRecords(ICdb cdb, int kwh, int kwl)
	{
		List<byte[]> records = new List<byte[]>();
		for (byte[] r = readRecord(cdb, kwh, kwl, CdbReadWriteMode.kNew); r != null; r = readRecord(cdb, kwh, kwl, CdbReadWriteMode.kNext))
			records.Add(r);
		return records;
	}

	public static T? readData<T>(ICdb cdb, int kwh, int kwl, CdbReadWriteMode mode = CdbReadWriteMode.kNew) where T : struct
	{
		return cdb.readData<T>(kwh, kwl, mode);
	}

	/// <summary>Copies the records of key (kwh, kwlFrom) of from into key (kwh, kwlTo) of to, replacing what to holds there.</summary>
	public static unsafe void copy(ICdb from, ICdb to, int kwh, int kwlFrom, int kwlTo)
	{
		List<byte[]> records = readRecords(from, kwh, kwlFrom);
		CdbReadWriteMode mode = CdbReadWriteMode.kNew;
		foreach (byte[] record in records)
		{
			fixed (byte* p = record)
				to.write(kwh, kwlTo, p, (ulong)record.Length, mode);
			mode = CdbReadWriteMode.kNext;
		}
	}

	/// <summary>Makes the given keys of to match from: keys from has are copied, keys it lacks are deleted from to.</summary>
	public static void sync(ICdb from, ICdb to, int kwh, IEnumerable<int> kwl_keys)
	{
		foreach (int kwl in kwl_keys)
		{
			if (from.exists(kwh, kwl))
				copy(from, to, kwh, kwl, kwl);
			else if (to.exists(kwh, kwl))
				to.del(kwh, kwl);
		}
	}

	/// <summary>Text packed four characters per integer (first character in the lowest byte), up to the first zero; trailing blanks dropped.</summary>
	public static string cunpack(int[] values)
	{
		StringBuilder text = new StringBuilder();
		foreach (int value in values)
		{
			for (int i = 0; i < 4; i++)
			{
				char c = (char)((value >> (8 * i)) & 0xFF);
				if (c == '\0')
					return text.ToString().TrimEnd(' ');
				text.Append(c);
			}
		}
		return text.ToString().TrimEnd(' ');
	}
}

/// <summary>An action (load nature) stored in a CDB; a value, so a missing one reads as empty.</summary>
public struct ActionInfo
{
	/// <summary>Short name; the action's kwl packs it.</summary>
	public string Id { get; set; }

	public string Title { get; set; }
}

public static partial class CdbActionHelper
{
	/// <summary>kwh of the action records.</summary>
	public const int ActionKwh = 7;

	/// <summary>kwl of an action: the first four characters of its name packed into an integer (see CdbHelper.cunpack).</summary>
	public static int createKwlFromName(string name)
	{
		int kwl = 0;
		for (int i = 0; i < 4 && i < name.Length; i++)
			kwl |= (name[i] & 0xFF) << (8 * i);
		return kwl;
	}

	/// <summary>The actions of the CDB; the record text is the title, the name where it is empty.</summary>
	public static IList<ActionInfo> getActions(ICdb cdb)
	{
		if (cdb == null)
			throw new System.ArgumentNullException();
		List<ActionInfo> actions = new List<ActionInfo>();
		HashSet<int> kwls = new HashSet<int>();
		cdb.getKeysForKwh(ActionKwh, kwls);
		List<int> sorted = new List<int>(kwls);
		sorted.Sort();
		foreach (int kwl in sorted)
		{
			string id = CdbHelper.cunpack(new int[] { kwl });
			byte[] record = CdbHelper.readRecord(cdb, ActionKwh, kwl, CdbReadWriteMode.kNew);
			string title = record == null ? string.Empty : Encoding.UTF8.GetString(record).TrimEnd('\0');
			actions.Add(new ActionInfo { Id = id, Title = title.Length > 0 ? title : id });
		}
		return actions;
	}

	/// <summary>
	/// The default actions the system offers, one per kind of load, each under its short name
	/// (the letter ExportInitializer maps to the kind) with its title.
	/// </summary>
	public static IList<ActionInfo> getDefaultActions(ICdb cdb)
	{
		if (cdb == null)
			throw new System.ArgumentNullException();
		return new List<ActionInfo>
		{
			new ActionInfo { Id = "G", Title = "dead load" },
			new ActionInfo { Id = "P", Title = "prestressing" },
			new ActionInfo { Id = "Q", Title = "variable load" },
			new ActionInfo { Id = "W", Title = "wind load" },
			new ActionInfo { Id = "S", Title = "snow load" },
			new ActionInfo { Id = "T", Title = "temperature loading" },
			new ActionInfo { Id = "E", Title = "earthquake" },
			new ActionInfo { Id = "R", Title = "earth pressure" },
			new ActionInfo { Id = "A", Title = "accidental loading" },
		};
	}

	public static bool deleteAction(ICdb cdb, string name)
	{
		if (cdb == null || name == null)
			throw new System.ArgumentNullException();
		return cdb.del(ActionKwh, createKwlFromName(name)) == CdbError.NONE;
	}
}

public partial class CdbErrorMessages
{
	/// <summary>kwh of the error records the analysis programs write.</summary>
	public const int ErrorKwh = 5;

	/// <summary>
	/// Adds the error records of the CDB (kwh ErrorKwh, one record per error) to Errors. A record
	/// holds int level, int number, the program name (int length + UTF-8), int element count and per
	/// element int type, int id, the guid (int length + UTF-8).
	/// </summary>
	public void ReadErrors(ICdb cdb)
	{
		HashSet<int> kwls = new HashSet<int>();
		cdb.getKeysForKwh(ErrorKwh, kwls);
		List<int> sorted = new List<int>(kwls);
		sorted.Sort();
		foreach (int kwl in sorted)
		{
			foreach (byte[] record in CdbHelper.readRecords(cdb, ErrorKwh, kwl))
			{
				using (System.IO.BinaryReader r = new System.IO.BinaryReader(new System.IO.MemoryStream(record)))
				{
					CdbErrorData error = new CdbErrorData();
					error.Level = r.ReadInt32();
					error.ErrorNumber = r.ReadInt32();
					error.ProgramName = Encoding.UTF8.GetString(r.ReadBytes(r.ReadInt32()));
					int count = r.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						CdbErrorData.ElemData elem = new CdbErrorData.ElemData(r.ReadInt32());
						elem.StructuralElementId = r.ReadInt32();
						elem.Guid = Encoding.UTF8.GetString(r.ReadBytes(r.ReadInt32()));
						error.Elements.Add(elem);
					}
					_errors.Add(error);
				}
			}
		}
	}
}
}
