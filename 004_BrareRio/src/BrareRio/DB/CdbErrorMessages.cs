using System.Collections.Generic;

namespace BrareRio.DB
{
  /// <summary>
  /// Container class that stores multiple BrareRio link errors.
  /// </summary>
  public partial class CdbErrorMessages
  {
    /// <summary>
    /// Gets the list of error messages
    /// </summary>
    public IList<CdbErrorData> Errors => _errors;
    /// <summary>
    /// Created once and exposed through Errors, so callers add to this list.
    /// </summary>
    private List<CdbErrorData> _errors = new List<CdbErrorData>();
  }
}
