// Stand-in for the maker's native geometry library (BrareRio.Geometry.IFCurve3d, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A space curve that can be written to the CDB. The stand-in has no CDB behind it, so
  /// writeCdb writes nothing and returns false.
  /// </summary>
  public class IFCurve3d : Curve3d
  {
    private HandleRef swigCPtr;

    internal IFCurve3d(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn)
    {
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(IFCurve3d obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~IFCurve3d()
    {
      Dispose();
    }

    public override void Dispose()
    {
      lock (this)
      {
        swigCPtr = new HandleRef(null, IntPtr.Zero);
        GC.SuppressFinalize(this);
        base.Dispose();
      }
    }

    public virtual bool writeCdb(int icdb, int kwh, int kwl) => false;
  }
}
