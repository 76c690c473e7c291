// Stand-in for the maker's native geometry library (BrareRio.Geometry.VtbCalculatedSegment_Vector, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A list of calculated elevation profile segments (AlignmentCurve3d.VtbCalculatedSegment).
  /// </summary>
  public class VtbCalculatedSegment_Vector : IDisposable
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal VtbCalculatedSegment_Vector(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(VtbCalculatedSegment_Vector obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~VtbCalculatedSegment_Vector()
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

    public VtbCalculatedSegment_Vector() : this(NativeHeap.Alloc(new List<object>()), true) { }

    private List<object> Items => NativeHeap.Get<List<object>>(swigCPtr);

    public int Count => Items.Count;

    public void Clear() => Items.Clear();
  }
}
