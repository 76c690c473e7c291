/*
 * Reads update numbers from a FileCdb so callers can tell whether system or reinforcement data
 * changed since a stored snapshot. SetCurrentState builds a TimeStampCdb from one system-wide
 * number plus three per-design-case dictionaries. HasChangesSystem and HasChangesReinforcement
 * re-read the same numbers and compare them with that snapshot. The design-case keys come from the
 * CDBResults passed to the constructor, so the snapshot and later checks cover the same cases only
 * while that collection stays unchanged.
 */
using BrareRio.Analysis.Data.Info;
using BrareRio.DB;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Analysis;

public class CdbUpdateManager
{
    /// <summary>
    /// Supplies the design cases whose keys decide which per-case update numbers are read and
    /// stored.
    /// </summary>
    private readonly CDBResults _cdbResults;

    public TimeStampCdb TimeStamp { get; set; }

    public TimeStampCases TimeStampLc { get; set; }

    public CdbUpdateManager(CDBResults cdbResults)
    {
        // Until SetCurrentState runs, every comparison is made against Unset.
        TimeStamp = TimeStampCdb.Unset;
        TimeStampLc = TimeStampCases.Unset;

        _cdbResults = cdbResults;
    }

    public bool HasChangesCases(FileCdb cdb)
    {
        return true;
    }

    public bool HasChangesSystem(FileCdb cdb)
    {
        int upNoSystem = getUpdateNumberSystem(cdb);
        return TimeStamp.TimeStampSystem != upNoSystem;
    }

    public bool HasChangesReinforcement(FileCdb cdb)
    {
        // Need to check for all designcases respectively.
        var upNoBeam = getUpdateNumbersBeam(cdb);
        var upNoDesign = getUpdateNumbersDesign(cdb);
        var upNoArea = getUpdateNumbersArea(cdb);

        // Any one differing group makes the result true, so a beam entry going from 3 to 4 is
        // enough on its own.
        bool beam = !TimeStampCdb.IsDictEqual(TimeStamp.TimeStampBeamReinforcement, upNoBeam);
        bool design = !TimeStampCdb.IsDictEqual(TimeStamp.TimeStampDesignReinforcement, upNoDesign);
        bool area = !TimeStampCdb.IsDictEqual(TimeStamp.TimeStampAreaReinforcement, upNoArea);

        return beam || design || area;
    }

    public void SetCurrentState(FileCdb cdb)
    {
        // Replaces the whole snapshot, so later HasChanges calls only report changes made after
        // this point.
        TimeStamp = getTimeStamp(cdb);
    }

    public void SetCurrentStateCases(FileCdb cdb)
    {
        TimeStampLc = getTimeStampCases(cdb);
    }

    private TimeStampCdb getTimeStamp(FileCdb cdb)
    {
        int upNoSys = getUpdateNumberSystem(cdb);
        var upNoBeam = getUpdateNumbersBeam(cdb);
        var upNoDesign = getUpdateNumbersDesign(cdb);
        var upNoArea = getUpdateNumbersArea(cdb);

        return new TimeStampCdb(upNoSys, upNoBeam, upNoDesign, upNoArea);
    }

    private int getUpdateNumberSystem(FileCdb cdb)
    {
        return cdb.getUpdateNo(20, 0);
    }

    private Dictionary<int, int> getUpdateNumbersBeam(FileCdb cdb)
    {
        Dictionary<int, int> updateNumbers = new();
        foreach (var designCase in _cdbResults.DesignCases)
        {
            // A case key gets an entry only if at least one of its design cases is beam steel or
            // beam concrete; other keys are absent, not zero.
            if (designCase.Value.Where(dc => dc.Type == DesignCase.DesignType.BeamSteel || dc.Type == DesignCase.DesignType.BeamConcrete).Any())
            {
                updateNumbers.Add(designCase.Key, cdb.getUpdateNo(106, designCase.Key));
            }
        }
        return updateNumbers;
    }

    private Dictionary<int, int> getUpdateNumbersDesign(FileCdb cdb)
    {
        Dictionary<int, int> updateNumbers = new();
        foreach (var designCase in _cdbResults.DesignCases)
        {
            // Only keys with a Connections design case are included, and the numbers are read with
            // table 126 instead of 106.
            if (designCase.Value.Where(dc => dc.Type == DesignCase.DesignType.Connections).Any())
            {
                updateNumbers.Add(designCase.Key, cdb.getUpdateNo(126, designCase.Key));
            }
        }
        return updateNumbers;
    }

    private Dictionary<int, int> getUpdateNumbersArea(FileCdb cdb)
    {
        Dictionary<int, int> updateNumbers = new();
        foreach (var designCase in _cdbResults.DesignCases)
        {
            // Deflection or punching cases select the keys here, and each entry is read with 261.
            if (designCase.Value.Where(dc => dc.Type == DesignCase.DesignType.Deflection || dc.Type == DesignCase.DesignType.Punching).Any())
            {
                updateNumbers.Add(designCase.Key, cdb.getUpdateNo(261, designCase.Key));
            }
        }
        return updateNumbers;
    }

    private TimeStampCases getTimeStampCases(FileCdb cdb)
    {
        return TimeStampCases.Unset;
    }
}
