/*
 * Wraps a native secondary curve defined relative to a master curve, using the same handle and
 * ownership scheme as the other curve wrappers. This class keeps a raw handle, the base keeps an
 * upcast one, and Dispose deletes only when the wrapper owns the object. A secondary curve is
 * built either by the static create overloads, which return owning wrappers, or by constructing an
 * empty one and then calling createSecondary or connect with a master curve and an identifier
 * character. Every call here that takes an object or string argument rethrows errors the native
 * side recorded.
 */
namespace BrareRio.Geometry {

using System;
using System.Runtime.InteropServices;

public class SecondaryCurve3d : IFCurve3d {
  private HandleRef swigCPtr;

  internal SecondaryCurve3d(IntPtr cPtr, bool cMemoryOwn) : base(geoPINVOKE.SecondaryCurve3d_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SecondaryCurve3d obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SecondaryCurve3d() {
    Dispose();
  }

  /// <summary>
  /// Same sequence as the other wrappers: the owned native object is deleted once, the handle is
  /// zeroed, then base.Dispose runs with ownership already cleared.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          geoPINVOKE.delete_SecondaryCurve3d(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  public override Curve3d.Type objectType() {
    Curve3d.Type ret = (Curve3d.Type)geoPINVOKE.SecondaryCurve3d_objectType(swigCPtr);
    return ret;
  }

  public SecondaryCurve3d() : this(geoPINVOKE.new_SecondaryCurve3d(), true) {
  }

  /// <summary>
  /// Forwards the three integer codes unchanged and returns the native success flag; unlike
  /// createSecondary, no pending-exception check follows.
  /// </summary>
  public override bool writeCdb(int icdb, int kwh, int kwl) {
    bool ret = geoPINVOKE.SecondaryCurve3d_writeCdb(swigCPtr, icdb, kwh, kwl);
    return ret;
  }

  /// <summary>
  /// The overloads with fewer trailing arguments call separate native entry points, which leave the
  /// omitted variable names to the native side.
  /// </summary>
  public bool createSecondary(IFCurve3d master_curve, char ids, double y_offset, double z_offset, string y_variable, string z_variable) {
    bool ret = geoPINVOKE.SecondaryCurve3d_createSecondary__SWIG_0(swigCPtr, IFCurve3d.getCPtr(master_curve), ids, y_offset, z_offset, y_variable, z_variable);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool createSecondary(IFCurve3d master_curve, char ids, double y_offset, double z_offset, string y_variable) {
    bool ret = geoPINVOKE.SecondaryCurve3d_createSecondary__SWIG_1(swigCPtr, IFCurve3d.getCPtr(master_curve), ids, y_offset, z_offset, y_variable);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool createSecondary(IFCurve3d master_curve, char ids, double y_offset, double z_offset) {
    bool ret = geoPINVOKE.SecondaryCurve3d_createSecondary__SWIG_2(swigCPtr, IFCurve3d.getCPtr(master_curve), ids, y_offset, z_offset);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Links this curve to a master curve by identifier alone, without the offsets and variable names
  /// that createSecondary takes; a null master is sent as a null pointer.
  /// </summary>
  public bool connect(IFCurve3d master_curve, char ids) {
    bool ret = geoPINVOKE.SecondaryCurve3d_connect(swigCPtr, IFCurve3d.getCPtr(master_curve), ids);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The result is wrapped without ownership, so disposing it does not delete the native copy.
  /// </summary>
  public override Curve3d duplicate(bool arg0) {
    IntPtr cPtr = geoPINVOKE.SecondaryCurve3d_duplicate(swigCPtr, arg0);
    SecondaryCurve3d ret = (cPtr == IntPtr.Zero) ? null : new SecondaryCurve3d(cPtr, false);
    return ret;
  }

  /// <summary>
  /// Builds the native curve and wraps it with ownership before checking for a pending native
  /// error; a zero pointer becomes null.
  /// </summary>
  public static SecondaryCurve3d create(Curve3d master_curve, char id_secondary, double y_offset, double z_offset, string y_variable, string z_variable) {
    IntPtr cPtr = geoPINVOKE.SecondaryCurve3d_create__SWIG_0(Curve3d.getCPtr(master_curve), id_secondary, y_offset, z_offset, y_variable, z_variable);
    SecondaryCurve3d ret = (cPtr == IntPtr.Zero) ? null : new SecondaryCurve3d(cPtr, true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static SecondaryCurve3d create(Curve3d master_curve, char id_secondary, double y_offset, double z_offset, string y_variable) {
    IntPtr cPtr = geoPINVOKE.SecondaryCurve3d_create__SWIG_1(Curve3d.getCPtr(master_curve), id_secondary, y_offset, z_offset, y_variable);
    SecondaryCurve3d ret = (cPtr == IntPtr.Zero) ? null : new SecondaryCurve3d(cPtr, true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static SecondaryCurve3d create(Curve3d master_curve, char id_secondary, double y_offset, double z_offset) {
    IntPtr cPtr = geoPINVOKE.SecondaryCurve3d_create__SWIG_2(Curve3d.getCPtr(master_curve), id_secondary, y_offset, z_offset);
    SecondaryCurve3d ret = (cPtr == IntPtr.Zero) ? null : new SecondaryCurve3d(cPtr, true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Variant that takes an explicit geometry curve in place of an identifier, offsets and variable
  /// names; both curves are passed by handle.
  /// </summary>
  public static SecondaryCurve3d create(Curve3d master_curve, Curve3d geometry) {
    IntPtr cPtr = geoPINVOKE.SecondaryCurve3d_create__SWIG_3(Curve3d.getCPtr(master_curve), Curve3d.getCPtr(geometry));
    SecondaryCurve3d ret = (cPtr == IntPtr.Zero) ? null : new SecondaryCurve3d(cPtr, true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
