/*
 * Wraps a native Placement_value with two fields: first, a string, and second, a
 * SWIGTYPE_p_tagCDB_AXIS_PLC pointer. Unlike the curve wrappers it is a root class: it holds
 * swigCMemOwn itself, and its virtual Dispose has no base to call. Each constructor creates a
 * native value that the wrapper owns.
 */
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Geometry
{
  public class Placement_value : IDisposable
  {
    private HandleRef swigCPtr;
    /// <summary>
    /// Protected so subclasses can see whether this wrapper owns the native value; Dispose clears
    /// it before deleting.
    /// </summary>
    protected bool swigCMemOwn;

    internal Placement_value(global::System.IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
    }

    internal static global::System.Runtime.InteropServices.HandleRef getCPtr(Placement_value obj)
    {
      return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
    }

    ~Placement_value()
    {
      Dispose();
    }

    /// <summary>
    /// Virtual so a subclass can release its own handle and then call this one. The lock and the
    /// cleared flag keep a repeated call from deleting twice.
    /// </summary>
    public virtual void Dispose()
    {
      lock(this)
      {
        if(swigCPtr.Handle != global::System.IntPtr.Zero)
        {
          if(swigCMemOwn)
          {
            swigCMemOwn = false;
            geoPINVOKE.delete_Placement_value(swigCPtr);
          }
          swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
        }
        global::System.GC.SuppressFinalize(this);
      }
    }

    public Placement_value() : this(geoPINVOKE.new_Placement_value__SWIG_0(), true) {
    }

    /// <summary>
    /// Builds the native value from t and u. u crosses as a raw handle, so a null u becomes zero,
    /// and native errors are rethrown.
    /// </summary>
    public Placement_value(string t, SWIGTYPE_p_tagCDB_AXIS_PLC u) : this(geoPINVOKE.new_Placement_value__SWIG_1(t, SWIGTYPE_p_tagCDB_AXIS_PLC.getCPtr(u)), true) {
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    }

    public Placement_value(Placement_value p) : this(geoPINVOKE.new_Placement_value__SWIG_2(Placement_value.getCPtr(p)), true) {
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// The string is marshalled across on each access, and both the setter and the getter rethrow a
    /// pending native exception.
    /// </summary>
    public string first {
      set {
        geoPINVOKE.Placement_value_first_set(swigCPtr, value);
        if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      }
      get {
        string ret = geoPINVOKE.Placement_value_first_get(swigCPtr);
        if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
        return ret;
      } 
    }

    public SWIGTYPE_p_tagCDB_AXIS_PLC second {
      set {
        geoPINVOKE.Placement_value_second_set(swigCPtr, SWIGTYPE_p_tagCDB_AXIS_PLC.getCPtr(value));
      }
      get {
        IntPtr cPtr = geoPINVOKE.Placement_value_second_get(swigCPtr);
        // The getter wraps the stored pointer without ownership, so disposing the result does not
        // free it; a zero pointer returns null.
        SWIGTYPE_p_tagCDB_AXIS_PLC ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_tagCDB_AXIS_PLC(cPtr, false);
        return ret;
      } 
    }

  }
}
