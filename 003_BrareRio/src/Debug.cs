using System;

namespace BrareRio
{
  /// <summary>Assertions and traces of the BrareRio code: they go to the log, never stop the program.</summary>
  public static class Debug
  {
    public static void rvt_assert(bool condition)
    {
      if (!condition)
        Application.Instance.logDebug("Assertion failed: " + Environment.StackTrace);
    }

    public static void rvt_assert(bool condition, string message)
    {
      if (!condition)
        Application.Instance.logDebug("Assertion failed: " + message + Environment.NewLine + Environment.StackTrace);
    }

    public static void rvt_trace(string message)
    {
      System.Diagnostics.Trace.WriteLine(message);
    }
  }
}
