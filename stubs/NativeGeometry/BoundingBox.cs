// Stand-in for the maker's native geometry library (BrareRio.Geometry.BoundingBox, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// An axis-aligned box.
  /// </summary>
  public class BoundingBox : IDisposable
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal BoundingBox(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(BoundingBox obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~BoundingBox()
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

    public Point3d min() => new Point3d(NativeHeap.Alloc(NativeHeap.Get<NBox>(swigCPtr).min.Copy()), true);

    public Point3d max() => new Point3d(NativeHeap.Alloc(NativeHeap.Get<NBox>(swigCPtr).max.Copy()), true);
  }
}
