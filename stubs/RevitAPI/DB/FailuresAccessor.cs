// Stand-in for the Revit API (Autodesk.Revit.DB.FailuresAccessor): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>The failures of a transaction; the stand-in raises none.</summary>
  public class FailuresAccessor
  {
    private readonly List<FailureMessageAccessor> m_messages = new List<FailureMessageAccessor>();
    public IList<FailureMessageAccessor> GetFailureMessages() => m_messages.ToList();
    public IList<FailureMessageAccessor> GetFailureMessages(FailureSeverity severity) => m_messages.Where(m => m.GetSeverity() == severity).ToList();
    public void DeleteWarning(FailureMessageAccessor failure) => m_messages.Remove(failure);
    public FailureSeverity GetSeverity() => m_messages.Count == 0 ? FailureSeverity.None : m_messages.Max(m => m.GetSeverity());
  }
}
