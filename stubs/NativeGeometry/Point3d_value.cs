// Stand-in for the maker's native geometry library (BrareRio.Geometry.Point3d_value, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A point with a value (a control point and its weight).
  /// </summary>
  public class Point3d_value : IDisposable
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal Point3d_value(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(Point3d_value obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~Point3d_value()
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

    public Point3d_value(Point3d first, double second)
      : this(NativeHeap.Alloc(new NPoint3dValue { first = NativeHeap.Get<V3>(Point3d.getCPtr(first)).Copy(), second = second }), true) { }

    /// <summary>View of the point inside the pair.</summary>
    public Point3d first => new Point3d(NativeHeap.Alloc(NativeHeap.Get<NPoint3dValue>(swigCPtr).first), false);

    public double second => NativeHeap.Get<NPoint3dValue>(swigCPtr).second;
  }
}
