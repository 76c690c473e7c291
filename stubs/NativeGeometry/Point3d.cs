// Stand-in for the maker's native geometry library (BrareRio.Geometry.Point3d, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A point in space.
  /// </summary>
  public class Point3d : IDisposable
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal Point3d(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(Point3d obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~Point3d()
    {
      Dispose();
    }

    public virtual void Dispose()
    {
      lock (this)
      {
        NativeHeap.Release(ref swigCPtr, ref swigCMemOwn);
        GC.SuppressFinalize(this);
      }
    }

    public Point3d() : this(NativeHeap.Alloc(new V3()), true) { }

    public Point3d(double x, double y, double z) : this(NativeHeap.Alloc(new V3(x, y, z)), true) { }

    public double x() => NativeHeap.Get<V3>(swigCPtr).x;

    public double y() => NativeHeap.Get<V3>(swigCPtr).y;

    public double z() => NativeHeap.Get<V3>(swigCPtr).z;
  }
}
