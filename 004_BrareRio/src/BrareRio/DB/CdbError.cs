// Result codes of the CDB access (ICdb): written from the callers, which name the success code in many ways.
namespace BrareRio.DB
{
    public enum CdbError
    {
        NONE = 0,
        NOTFOUND = 1,
        CDB_ERROR = 2,

        // Other names the callers use for NONE.
        None = NONE,
        NoError = NONE,
        NO_ERROR = NONE,
        no_error = NONE,
        CdbError_NoError = NONE,
        ncNoError = NONE,
        OK = NONE,
        Ok = NONE,
        Okay = NONE,
        CE_OK = NONE,
        SUCCESS = NONE,
        Success = NONE,
        SucCdbOk = NONE,
        succeeded = NONE,
    }

    /// <summary>
    /// How a record is read or written. Reading: kNew gives the key's first record, kLocked the
    /// record at the read position, the others the next record. Writing: kNew replaces the key's
    /// records by this one, kLocked overwrites the record at the position, the others append.
    /// </summary>
    public enum CdbReadWriteMode
    {
        kNew = 0,
        kNext = 1,
        Open = 2,
        kLocked = 3,

        // Other names the callers use.
        NextRecord = kNext,
        Continue = Open,
    }

    /// <summary>Lock state of a FileCdb.</summary>
    public enum CdbLockMode
    {
        Unlocked = 0,
        Locked = 1,
    }
}
