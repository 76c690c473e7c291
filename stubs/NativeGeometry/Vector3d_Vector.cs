// Stand-in for the maker's native geometry library (BrareRio.Geometry.Vector3d_Vector, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A list of vectors in space (items are copied in and out).
  /// </summary>
  public class Vector3d_Vector : IDisposable, IEnumerable<Vector3d>
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal Vector3d_Vector(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(Vector3d_Vector obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~Vector3d_Vector()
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

    public Vector3d_Vector() : this(NativeHeap.Alloc(new List<object>()), true) { }

    private List<object> Items => NativeHeap.Get<List<object>>(swigCPtr);

    public int Count => Items.Count;

    public void Clear() => Items.Clear();

    public Vector3d this[int index]
    {
      get => new Vector3d(NativeHeap.Alloc(((V3)Items[index]).Copy()), true);
      set => Items[index] = NativeHeap.Get<V3>(Vector3d.getCPtr(value)).Copy();
    }

    public void Add(Vector3d item) => Items.Add(NativeHeap.Get<V3>(Vector3d.getCPtr(item)).Copy());

    /// <summary>
    /// Unlike a SWIG std::vector proxy, whose enumerator stops and whose Current throws once Count
    /// changes mid-loop, this iterator rereads Count and keeps going.
    /// </summary>
    public IEnumerator<Vector3d> GetEnumerator()
    {
      for (int i = 0; i < Count; i++)
        yield return this[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
