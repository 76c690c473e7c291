// Stand-in for the maker's native geometry library (BrareRio.Geometry.SWIGTYPE_p_tagCDB_AXIS_PLC, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Geometry
{
  /// <summary>
  /// Pointer to an axis placement record (CDB_AXIS_PLC).
  /// </summary>
  public class SWIGTYPE_p_tagCDB_AXIS_PLC
  {
    private HandleRef swigCPtr;

    internal SWIGTYPE_p_tagCDB_AXIS_PLC(IntPtr cPtr, bool futureUse)
    {
      swigCPtr = new HandleRef(this, cPtr);
    }

    protected SWIGTYPE_p_tagCDB_AXIS_PLC()
    {
      swigCPtr = new HandleRef(null, IntPtr.Zero);
    }

    internal static HandleRef getCPtr(SWIGTYPE_p_tagCDB_AXIS_PLC obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }
  }
}
