// Stand-in for the maker's native geometry library (BrareRio.Geometry.SWIGTYPE_p_tagCDB_GAXD_VTB, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Geometry
{
  /// <summary>
  /// Pointer to an elevation point record (CDB_GAXD_VTB), or to a vector of them.
  /// </summary>
  public class SWIGTYPE_p_tagCDB_GAXD_VTB
  {
    private HandleRef swigCPtr;

    internal SWIGTYPE_p_tagCDB_GAXD_VTB(IntPtr cPtr, bool futureUse)
    {
      swigCPtr = new HandleRef(this, cPtr);
    }

    protected SWIGTYPE_p_tagCDB_GAXD_VTB()
    {
      swigCPtr = new HandleRef(null, IntPtr.Zero);
    }

    internal static HandleRef getCPtr(SWIGTYPE_p_tagCDB_GAXD_VTB obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }
  }
}
