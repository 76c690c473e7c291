// Stand-in for the maker's native geometry library (BrareRio.Geometry.Point2d_Vector, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A list of points in the plane (items are copied in and out).
  /// </summary>
  public class Point2d_Vector : IDisposable, IEnumerable<Point2d>
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal Point2d_Vector(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(Point2d_Vector obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~Point2d_Vector()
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

    public Point2d_Vector() : this(NativeHeap.Alloc(new List<object>()), true) { }

    private List<object> Items => NativeHeap.Get<List<object>>(swigCPtr);

    public int Count => Items.Count;

    public void Clear() => Items.Clear();

    public Point2d this[int index]
    {
      get => new Point2d(NativeHeap.Alloc(((V2)Items[index]).Copy()), true);
      set => Items[index] = NativeHeap.Get<V2>(Point2d.getCPtr(value)).Copy();
    }

    public void Add(Point2d item) => Items.Add(NativeHeap.Get<V2>(Point2d.getCPtr(item)).Copy());

    public IEnumerator<Point2d> GetEnumerator()
    {
      for (int i = 0; i < Count; i++)
        yield return this[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
