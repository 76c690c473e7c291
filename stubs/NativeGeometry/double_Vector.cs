// Stand-in for the maker's native geometry library (BrareRio.Geometry.double_Vector, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A list of doubles.
  /// </summary>
  public class double_Vector : IDisposable, IEnumerable<double>
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal double_Vector(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(double_Vector obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~double_Vector()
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

    public double_Vector() : this(NativeHeap.Alloc(new List<object>()), true) { }

    private List<object> Items => NativeHeap.Get<List<object>>(swigCPtr);

    public int Count => Items.Count;

    public void Clear() => Items.Clear();

    public double this[int index]
    {
      get => (double)Items[index];
      set => Items[index] = value;
    }

    public void Add(double item) => Items.Add(item);

    /// <summary>
    /// Count is reread on each step, so a change made mid-loop is followed; a SWIG std::vector
    /// proxy's enumerator instead stops, and its Current throws.
    /// </summary>
    public IEnumerator<double> GetEnumerator()
    {
      for (int i = 0; i < Count; i++)
        yield return this[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
