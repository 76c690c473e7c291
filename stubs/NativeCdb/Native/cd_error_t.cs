// Stand-in for the error code of the maker's native CDB library (cd_error_t): not the maker's code, the codes the stand-in CdbLibrary returns.
public enum cd_error_t
{
    /// <summary>The call succeeded.</summary>
    CD_OK = 0,
    /// <summary>No record under the key, or no further record at the read position.</summary>
    CD_NOTFOUND = 1,
    /// <summary>The database is not open, the arguments are wrong, or the caller's buffer is too small.</summary>
    CD_ERROR = 2,
}
