// Members of CdbRawDataHelper that its callers use and the first commit lacks: written from the callers.
// The raw data of a key is kept opaque by its callers (stored in the model, hashed, written back):
// it holds the key's records one after the other, each as int length + bytes.
using System;
using System.Collections.Generic;

namespace BrareRio.DB
{
public partial class CdbRawDataHelper
{
	/// <summary>
	/// The records of the key as raw data. With a filter, only records whose first integer (the
	/// record's id) it accepts. Null when no record is taken.
	/// </summary>
	public static byte[] readRawDataFromCDB(ICdb cdb, int kwh, int kwl, Predicate<int> id_filter)
	{
		List<byte> data = new List<byte>();
		foreach (byte[] record in CdbHelper.readRecords(cdb, kwh, kwl))
		{
			if (id_filter != null && (record.Length < 4 || !id_filter(BitConverter.ToInt32(record, 0))))
				continue;
			data.AddRange(BitConverter.GetBytes(record.Length));
			data.AddRange(record);
		}
		return data.Count > 0 ? data.ToArray() : null;
	}

	/// <summary>Writes raw data from readRawDataFromCDB back as the key's records, replacing the ones there. False when the data is malformed or a write fails.</summary>
	public static unsafe bool writeRawDataToCDB(ICdb cdb, int kwh, int kwl, byte[] rawData)
	{
		CdbReadWriteMode mode = CdbReadWriteMode.kNew;
		int pos = 0;
		while (pos < rawData.Length)
		{
			if (rawData.Length - pos < 4)
				return false;
			int length = BitConverter.ToInt32(rawData, pos);
			pos += 4;
			if (length < 0 || length > rawData.Length - pos)
				return false;
			fixed (byte* p = &rawData[pos])
			{
				if (cdb.write(kwh, kwl, p, (ulong)length, mode) != CdbError.NONE)
					return false;
			}
			pos += length;
			mode = CdbReadWriteMode.kNext;
		}
		return pos > 0;
	}
}
}
