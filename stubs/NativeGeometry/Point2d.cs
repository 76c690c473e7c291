// Stand-in for the maker's native geometry library (BrareRio.Geometry.Point2d, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A point in the plane.
  /// </summary>
  public class Point2d : IDisposable
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal Point2d(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(Point2d obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~Point2d()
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

    public Point2d() : this(NativeHeap.Alloc(new V2()), true) { }

    public Point2d(double x, double y) : this(NativeHeap.Alloc(new V2(x, y)), true) { }

    public double x() => NativeHeap.Get<V2>(swigCPtr).x;

    public double y() => NativeHeap.Get<V2>(swigCPtr).y;
  }
}
