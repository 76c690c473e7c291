// Stand-in for the maker's native geometry library (BrareRio.Geometry.Point3d_value_vector, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A list of points with values.
  /// </summary>
  public class Point3d_value_vector : IDisposable, IEnumerable<Point3d_value>
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal Point3d_value_vector(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(Point3d_value_vector obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~Point3d_value_vector()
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

    public Point3d_value_vector() : this(NativeHeap.Alloc(new List<object>()), true) { }

    private List<object> Items => NativeHeap.Get<List<object>>(swigCPtr);

    public int Count => Items.Count;

    public void Clear() => Items.Clear();

    public Point3d_value this[int index]
    {
      get => new Point3d_value(NativeHeap.Alloc(Items[index]), false);
      set => Items[index] = NativeHeap.Get<NPoint3dValue>(Point3d_value.getCPtr(value)).Copy();
    }

    public void Add(Point3d_value item) => Items.Add(NativeHeap.Get<NPoint3dValue>(Point3d_value.getCPtr(item)).Copy());

    public IEnumerator<Point3d_value> GetEnumerator()
    {
      // This loop reads Count afresh each turn; a SWIG vector's enumerator stops once the size
      // differs from the size at its start.
      for (int i = 0; i < Count; i++)
        yield return this[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
