// Stand-in for the Revit API (Autodesk.Revit.DB.FailureMessageAccessor): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>
  /// Built directly here; Revit has no public constructor and gives these only from
  /// FailuresAccessor.
  /// </summary>
  public class FailureMessageAccessor
  {
    public FailureMessageAccessor(FailureSeverity severity, string description) { m_severity = severity; m_description = description; }
    private readonly FailureSeverity m_severity;
    private readonly string m_description;
    public FailureSeverity GetSeverity() => m_severity;
    public string GetDescriptionText() => m_description;
    public FailureMessageAccessor(FailureDefinitionId id, FailureSeverity severity, string description) : this(severity, description) { m_id = id; }
    private readonly FailureDefinitionId m_id;
    public FailureDefinitionId GetFailureDefinitionId() => m_id;
  }
}
