// Stand-in for the maker's native geometry library (BrareRio.Geometry.SWIGTYPE_p_std__vectorT_typeCDB_GAXD_VTB_t, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Geometry
{
  /// <summary>
  /// Pointer to a native vector of elevation point records.
  /// </summary>
  public class SWIGTYPE_p_std__vectorT_typeCDB_GAXD_VTB_t
  {
    private HandleRef swigCPtr;

    internal SWIGTYPE_p_std__vectorT_typeCDB_GAXD_VTB_t(IntPtr cPtr, bool futureUse)
    {
      swigCPtr = new HandleRef(this, cPtr);
    }

    protected SWIGTYPE_p_std__vectorT_typeCDB_GAXD_VTB_t()
    {
      swigCPtr = new HandleRef(null, IntPtr.Zero);
    }

    internal static HandleRef getCPtr(SWIGTYPE_p_std__vectorT_typeCDB_GAXD_VTB_t obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }
  }
}
