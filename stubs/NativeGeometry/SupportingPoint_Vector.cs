// Stand-in for the maker's native geometry library (BrareRio.Geometry.SupportingPoint_Vector, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A list of support points (SegmentalBezierFunction.SupportingPoint).
  /// </summary>
  public class SupportingPoint_Vector : IDisposable
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal SupportingPoint_Vector(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(SupportingPoint_Vector obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~SupportingPoint_Vector()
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

    public SupportingPoint_Vector() : this(NativeHeap.Alloc(new List<object>()), true) { }

    private List<object> Items => NativeHeap.Get<List<object>>(swigCPtr);

    public int Count => Items.Count;

    public void Clear() => Items.Clear();
  }
}
