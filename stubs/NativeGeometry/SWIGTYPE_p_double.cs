// Stand-in for the maker's native geometry library (BrareRio.Geometry.SWIGTYPE_p_double, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Geometry
{
  /// <summary>
  /// Pointer to native double values (an array of them).
  /// </summary>
  public class SWIGTYPE_p_double
  {
    private HandleRef swigCPtr;

    internal SWIGTYPE_p_double(IntPtr cPtr, bool futureUse)
    {
      swigCPtr = new HandleRef(this, cPtr);
    }

    protected SWIGTYPE_p_double()
    {
      swigCPtr = new HandleRef(null, IntPtr.Zero);
    }

    internal static HandleRef getCPtr(SWIGTYPE_p_double obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }
  }
}
