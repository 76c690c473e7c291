// Stand-in for the maker's native geometry library (BrareRio.Geometry.CDB_GAXD_VTB_Vector, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A list of elevation point records.
  /// </summary>
  public class CDB_GAXD_VTB_Vector : IDisposable, IEnumerable<SWIGTYPE_p_tagCDB_GAXD_VTB>
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal CDB_GAXD_VTB_Vector(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(CDB_GAXD_VTB_Vector obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~CDB_GAXD_VTB_Vector()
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

    public CDB_GAXD_VTB_Vector() : this(NativeHeap.Alloc(new List<object>()), true) { }

    private List<object> Items => NativeHeap.Get<List<object>>(swigCPtr);

    public int Count => Items.Count;

    public void Clear() => Items.Clear();

    public SWIGTYPE_p_tagCDB_GAXD_VTB this[int index]
    {
      get => new SWIGTYPE_p_tagCDB_GAXD_VTB(NativeHeap.Alloc(Items[index]), false);
      set => Items[index] = NativeHeap.Get<NVtbRecord>(SWIGTYPE_p_tagCDB_GAXD_VTB.getCPtr(value));
    }

    public void Add(SWIGTYPE_p_tagCDB_GAXD_VTB item) => Items.Add(NativeHeap.Get<NVtbRecord>(SWIGTYPE_p_tagCDB_GAXD_VTB.getCPtr(item)));

    /// <summary>
    /// Unlike the enumerator of a SWIG-generated vector, which throws InvalidOperationException
    /// when the count changes during enumeration, this stub reads Count again at each step, so
    /// changes made inside the loop go unnoticed.
    /// </summary>
    public IEnumerator<SWIGTYPE_p_tagCDB_GAXD_VTB> GetEnumerator()
    {
      for (int i = 0; i < Count; i++)
        yield return this[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
