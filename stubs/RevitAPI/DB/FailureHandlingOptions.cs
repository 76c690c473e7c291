// Stand-in for the Revit API (Autodesk.Revit.DB.FailureHandlingOptions): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FailureHandlingOptions
  {
    public IFailuresPreprocessor Preprocessor { get; private set; }
    public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }
  }
}
