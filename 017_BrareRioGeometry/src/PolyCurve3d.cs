/*
 * Wraps a native poly-curve reached through geoPINVOKE, forwarding this wrapper's handle and the
 * arguments to a native entry point on every call and converting the result back. The wrapper
 * keeps its own handle, while the base Curve3d gets an upcast pointer to the same object. The
 * inherited ownership flag decides whether Dispose deletes that native object. Curves go in
 * through append, push_front or push_back and come back out through at, curve, front, back or the
 * pop calls. Those reads and duplicate return wrappers that do not own their target, while create
 * and the public constructors return owning ones.
 */
namespace BrareRio.Geometry {

using System;
using System.Runtime.InteropServices;

public class PolyCurve3d : Curve3d {
  /// <summary>
  /// Handle to the native object as this class sees it; the base class holds a separately upcast
  /// pointer, so both handles are cleared on dispose.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the upcast pointer and the ownership flag; this class keeps the raw pointer
  /// for its own native calls.
  /// </summary>
  internal PolyCurve3d(IntPtr cPtr, bool cMemoryOwn) : base(geoPINVOKE.PolyCurve3d_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so passing null on to a native call sends a null pointer
  /// instead of throwing here.
  /// </summary>
  internal static HandleRef getCPtr(PolyCurve3d obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~PolyCurve3d() {
    Dispose();
  }

  /// <summary>
  /// The inherited ownership flag is cleared before the native delete and the handle is zeroed
  /// after it, so a second Dispose, such as the finalizer's, finds a zero handle and deletes
  /// nothing; base.Dispose runs last with the flag already false.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          geoPINVOKE.delete_PolyCurve3d(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  public override Curve3d.Type objectType() {
    Curve3d.Type ret = (Curve3d.Type)geoPINVOKE.PolyCurve3d_objectType(swigCPtr);
    return ret;
  }

    public PolyCurve3d(double s_start) : this(geoPINVOKE.new_PolyCurve3d__SWIG_0(s_start), true) {
    }

    public PolyCurve3d() : this(geoPINVOKE.new_PolyCurve3d__SWIG_1(), true) {
    }

    /// <summary>
    /// The copy comes back in a wrapper built with ownership false, so disposing that wrapper does
    /// not delete the native copy; a zero pointer from native becomes null.
    /// </summary>
    public override Curve3d duplicate(bool deep_copy) {
    IntPtr cPtr = geoPINVOKE.PolyCurve3d_duplicate__SWIG_0(swigCPtr, deep_copy);
    PolyCurve3d ret = (cPtr == IntPtr.Zero) ? null : new PolyCurve3d(cPtr, false);
    return ret;
  }

  public override Curve3d duplicate() {
    IntPtr cPtr = geoPINVOKE.PolyCurve3d_duplicate__SWIG_1(swigCPtr);
    PolyCurve3d ret = (cPtr == IntPtr.Zero) ? null : new PolyCurve3d(cPtr, false);
    return ret;
  }

  public void setLocalZ(Vector3d local_z) {
    geoPINVOKE.PolyCurve3d_setLocalZ(swigCPtr, Vector3d.getCPtr(local_z));
    // Errors the native side records during the call are rethrown here as managed exceptions once
    // the call has returned.
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
  }

  public void setProperties(int axis_type, string axis_name, Vector3d local_z) {
    geoPINVOKE.PolyCurve3d_setProperties(swigCPtr, axis_type, axis_name, Vector3d.getCPtr(local_z));
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
  }

  public void clear() {
    geoPINVOKE.PolyCurve3d_clear(swigCPtr);
  }

  public bool empty() {
    bool ret = geoPINVOKE.PolyCurve3d_empty(swigCPtr);
    return ret;
  }

  public int size() {
    int ret = geoPINVOKE.PolyCurve3d_size(swigCPtr);
    return ret;
  }

  public int nCurves() {
    int ret = geoPINVOKE.PolyCurve3d_nCurves(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The element is wrapped as a plain Curve3d, not as its subtype, and without ownership; a zero
  /// pointer yields null.
  /// </summary>
  public Curve3d at(int i) {
    IntPtr cPtr = geoPINVOKE.PolyCurve3d_at(swigCPtr, i);
    Curve3d ret = (cPtr == IntPtr.Zero) ? null : new Curve3d(cPtr, false);
    return ret;
  }

  public Curve3d curve(int i) {
    IntPtr cPtr = geoPINVOKE.PolyCurve3d_curve(swigCPtr, i);
    Curve3d ret = (cPtr == IntPtr.Zero) ? null : new Curve3d(cPtr, false);
    return ret;
  }

  public override Interval domain() {
    // The returned Interval wraps its native value with ownership, unlike the curve wrappers
    // returned by at, front or back.
    Interval ret = new Interval(geoPINVOKE.PolyCurve3d_domain__SWIG_0(swigCPtr), true);
    return ret;
  }

  public Interval domain(int i) {
    Interval ret = new Interval(geoPINVOKE.PolyCurve3d_domain__SWIG_1(swigCPtr, i), true);
    return ret;
  }

  public double sParameter(int i) {
    double ret = geoPINVOKE.PolyCurve3d_sParameter(swigCPtr, i);
    return ret;
  }

  public void append(Curve3d arg0) {
    geoPINVOKE.PolyCurve3d_append(swigCPtr, Curve3d.getCPtr(arg0));
  }

  public void push_front(Curve3d arg0) {
    geoPINVOKE.PolyCurve3d_push_front(swigCPtr, Curve3d.getCPtr(arg0));
  }

  public void push_back(Curve3d arg0) {
    geoPINVOKE.PolyCurve3d_push_back(swigCPtr, Curve3d.getCPtr(arg0));
  }

  public Curve3d front() {
    IntPtr cPtr = geoPINVOKE.PolyCurve3d_front(swigCPtr);
    Curve3d ret = (cPtr == IntPtr.Zero) ? null : new Curve3d(cPtr, false);
    return ret;
  }

  public Curve3d back() {
    IntPtr cPtr = geoPINVOKE.PolyCurve3d_back(swigCPtr);
    Curve3d ret = (cPtr == IntPtr.Zero) ? null : new Curve3d(cPtr, false);
    return ret;
  }

  /// <summary>
  /// The mode enum is sent as its integer value, so its numbering must match the native side; the
  /// point and vector objects are passed by handle, not returned.
  /// </summary>
  public override bool eval(double s, Point3d v, Vector3d dv, Curve3d.EvaluationMode mode) {
    bool ret = geoPINVOKE.PolyCurve3d_eval__SWIG_0(swigCPtr, s, Point3d.getCPtr(v), Vector3d.getCPtr(dv), (int)mode);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool eval(double s, Point3d v, Vector3d dv) {
    bool ret = geoPINVOKE.PolyCurve3d_eval__SWIG_1(swigCPtr, s, Point3d.getCPtr(v), Vector3d.getCPtr(dv));
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool eval(double s, Xform ta, Curve3d.EvaluationMode mode) {
    bool ret = geoPINVOKE.PolyCurve3d_eval__SWIG_2(swigCPtr, s, Xform.getCPtr(ta), (int)mode);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool eval(double s, Xform ta) {
    bool ret = geoPINVOKE.PolyCurve3d_eval__SWIG_3(swigCPtr, s, Xform.getCPtr(ta));
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override Point3d startPoint() {
    Point3d ret = new Point3d(geoPINVOKE.PolyCurve3d_startPoint(swigCPtr), true);
    return ret;
  }

  public override Point3d endPoint() {
    Point3d ret = new Point3d(geoPINVOKE.PolyCurve3d_endPoint(swigCPtr), true);
    return ret;
  }

  public override bool reverse() {
    bool ret = geoPINVOKE.PolyCurve3d_reverse(swigCPtr);
    return ret;
  }

  public override BoundingBox extents() {
    BoundingBox ret = new BoundingBox(geoPINVOKE.PolyCurve3d_extents(swigCPtr), true);
    return ret;
  }

  public override void transform(Xform arg0) {
    geoPINVOKE.PolyCurve3d_transform(swigCPtr, Xform.getCPtr(arg0));
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Unlike duplicate, the factory returns an owning wrapper, so Dispose or the finalizer deletes
  /// the native poly-curve; a zero pointer gives null.
  /// </summary>
  public static PolyCurve3d create() {
    IntPtr cPtr = geoPINVOKE.PolyCurve3d_create__SWIG_0();
    PolyCurve3d ret = (cPtr == IntPtr.Zero) ? null : new PolyCurve3d(cPtr, true);
    return ret;
  }

  public static PolyCurve3d create(double s_start) {
    IntPtr cPtr = geoPINVOKE.PolyCurve3d_create__SWIG_1(s_start);
    PolyCurve3d ret = (cPtr == IntPtr.Zero) ? null : new PolyCurve3d(cPtr, true);
    return ret;
  }

  /// <summary>
  /// The removed element is wrapped without ownership, as with front and back.
  /// </summary>
  public Curve3d pop_front() {
    IntPtr cPtr = geoPINVOKE.PolyCurve3d_pop_front(swigCPtr);
    Curve3d ret = (cPtr == IntPtr.Zero) ? null : new Curve3d(cPtr, false);
    return ret;
  }

  public Curve3d pop_back() {
    IntPtr cPtr = geoPINVOKE.PolyCurve3d_pop_back(swigCPtr);
    Curve3d ret = (cPtr == IntPtr.Zero) ? null : new Curve3d(cPtr, false);
    return ret;
  }

}

}
