// Stand-in for the maker's native geometry library (BrareRio.Geometry.Interval, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A parameter range [start, end].
  /// </summary>
  public class Interval : IDisposable
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal Interval(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(Interval obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~Interval()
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

    public Interval(double start, double end) : this(NativeHeap.Alloc(new NInterval(start, end)), true) { }

    public double start() => NativeHeap.Get<NInterval>(swigCPtr).t0;

    public double end() => NativeHeap.Get<NInterval>(swigCPtr).t1;

    public double length() => NativeHeap.Get<NInterval>(swigCPtr).Length;
  }
}
