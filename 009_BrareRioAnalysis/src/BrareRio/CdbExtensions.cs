using System;
using System.Collections.Generic;
using BrareRio.DB;

namespace BrareRio.Util
{
  /// <summary>
  /// The CDB helpers in the call form the analysis code uses (source.copy(target, ...)): written
  /// from its callers (CDBaseIntegration); they forward to CdbHelper and CdbRawDataHelper.
  /// </summary>
  public static class CdbExtensions
  {
    /// <summary>Copies every record of the key group kwh.</summary>
    public static void copy(this ICdb source, ICdb target, int kwh)
    {
      CdbHelper.copy(source, target, kwh);
    }

    /// <summary>Copies the record kwh/kwl.</summary>
    public static void copy(this ICdb source, ICdb target, int kwh, int kwl)
    {
      CdbHelper.copy(source, target, kwh, kwl);
    }

    /// <summary>Copies the records kwh/kwl for each kwl given.</summary>
    public static void copy(this ICdb source, ICdb target, int kwh, IEnumerable<int> kwls)
    {
      CdbHelper.copy(source, target, kwh, kwls);
    }

    /// <summary>
    /// Copies the items of the record kwh/kwl whose id the filter accepts; the target's record is
    /// replaced. Nothing is written when no item is accepted.
    /// </summary>
    public static void copy(this ICdb source, ICdb target, int kwh, int kwl, Predicate<int> id_filter)
    {
      byte[] raw = CdbRawDataHelper.readRawDataFromCDB(source, kwh, kwl, id_filter);
      if ((raw?.Length ?? 0) == 0)
        return;
      target.del(kwh, kwl);
      CdbRawDataHelper.writeRawDataToCDB(target, kwh, kwl, raw);
    }

    /// <summary>True when the database holds the system information (key 10).</summary>
    public static bool hasSystemInfoData(this ICdb cdb)
    {
      return CdbHelper.hasSystemInfoData(cdb);
    }
  }
}
