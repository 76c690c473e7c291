/*
 * Wraps a native 2D arc as a Curve2d, with constructors and static create overloads for three
 * definitions: center with start and end points, start point with direction, radius and angle, or
 * start and end points with a radius. Queries such as domain, length, eval, nearest, end points,
 * directions, polygon approximation, center, radius and angles, plus transform, are one-line
 * native calls, and each call taking wrapper arguments rethrows a pending native exception
 * afterwards. This class holds the raw handle and the Curve2d base holds the upcast one, both
 * released through Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Geometry {

public class Arc2d : Curve2d {
  /// <summary>
  /// The base Curve2d holds the pointer converted by Arc2d_SWIGUpcast; Dispose releases this raw
  /// handle before calling base.Dispose.
  /// </summary>
  private HandleRef swigCPtr;

  internal Arc2d(IntPtr cPtr, bool cMemoryOwn) : base(geoPINVOKE.Arc2d_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Arc2d obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Arc2d() {
    Dispose();
  }

  /// <summary>
  /// The ownership flag is inherited from Curve2d and cleared before the native delete, so repeat
  /// calls cannot free twice.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          geoPINVOKE.delete_Arc2d(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  public override Curve2d.Type type() {
    Curve2d.Type ret = (Curve2d.Type)geoPINVOKE.Arc2d_type(swigCPtr);
    return ret;
  }

  public Arc2d() : this(geoPINVOKE.new_Arc2d__SWIG_0(), true) {
  }

  /// <summary>
  /// The pending exception is checked after this(...) has already wrapped the returned pointer, so
  /// a throw leaves that owning wrapper to its finalizer.
  /// </summary>
  public Arc2d(Arc2d o) : this(geoPINVOKE.new_Arc2d__SWIG_1(Arc2d.getCPtr(o)), true) {
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The copy is wrapped with ownership false, so disposing the returned Curve2d does not delete
  /// the native copy; a zero pointer gives null.
  /// </summary>
  public override Curve2d duplicate() {
    IntPtr cPtr = geoPINVOKE.Arc2d_duplicate(swigCPtr);
    Arc2d ret = (cPtr == IntPtr.Zero) ? null : new Arc2d(cPtr, false);
    return ret;
  }

  /// <summary>
  /// For example center (0,0), start (1,0) and end (0,1) put both points at distance 1 from the
  /// center; like the other constructors it owns the native arc and rethrows a pending exception
  /// after construction.
  /// </summary>
  public Arc2d(Point2d p_center, Point2d p_start, Point2d p_end) : this(geoPINVOKE.new_Arc2d__SWIG_2(Point2d.getCPtr(p_center), Point2d.getCPtr(p_start), Point2d.getCPtr(p_end)), true) {
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Arguments pass straight to the native constructor; the wrapper owns the result.
  /// </summary>
  public Arc2d(Point2d p_start, Vector2d start_direction, double radius, double angle) : this(geoPINVOKE.new_Arc2d__SWIG_3(Point2d.getCPtr(p_start), Vector2d.getCPtr(start_direction), radius, angle), true) {
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
  }

  public Arc2d(Point2d p_start, Point2d p_end, double radius) : this(geoPINVOKE.new_Arc2d__SWIG_4(Point2d.getCPtr(p_start), Point2d.getCPtr(p_end), radius), true) {
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
  }

  public override Interval domain() {
    Interval ret = new Interval(geoPINVOKE.Arc2d_domain(swigCPtr), true);
    return ret;
  }

  public override double length() {
    double ret = geoPINVOKE.Arc2d_length(swigCPtr);
    return ret;
  }

  /// <summary>
  /// v and dv are passed as handles so the native call can write into them at parameter s; mode is
  /// sent as its int value and the bool is the native result.
  /// </summary>
  public override bool eval(double s, Point2d v, Vector2d dv, Curve2d.EvaluationMode mode) {
    bool ret = geoPINVOKE.Arc2d_eval__SWIG_0(swigCPtr, s, Point2d.getCPtr(v), Vector2d.getCPtr(dv), (int)mode);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool eval(double s, Point2d v, Vector2d dv) {
    bool ret = geoPINVOKE.Arc2d_eval__SWIG_1(swigCPtr, s, Point2d.getCPtr(v), Vector2d.getCPtr(dv));
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// s and dist are pointers to doubles, which lets the native call write the parameter and
  /// distance into caller-held memory.
  /// </summary>
  public override bool nearest(Point2d p, SWIGTYPE_p_double s, SWIGTYPE_p_double dist, Curve2d.EvaluationMode mode) {
    bool ret = geoPINVOKE.Arc2d_nearest__SWIG_0(swigCPtr, Point2d.getCPtr(p), SWIGTYPE_p_double.getCPtr(s), SWIGTYPE_p_double.getCPtr(dist), (int)mode);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool nearest(Point2d p, SWIGTYPE_p_double s, SWIGTYPE_p_double dist) {
    bool ret = geoPINVOKE.Arc2d_nearest__SWIG_1(swigCPtr, Point2d.getCPtr(p), SWIGTYPE_p_double.getCPtr(s), SWIGTYPE_p_double.getCPtr(dist));
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// startPoint, endPoint and both direction methods return owning wrappers, unlike center.
  /// </summary>
  public override Point2d startPoint() {
    Point2d ret = new Point2d(geoPINVOKE.Arc2d_startPoint(swigCPtr), true);
    return ret;
  }

  public override Point2d endPoint() {
    Point2d ret = new Point2d(geoPINVOKE.Arc2d_endPoint(swigCPtr), true);
    return ret;
  }

  public override Vector2d directionAtStart() {
    Vector2d ret = new Vector2d(geoPINVOKE.Arc2d_directionAtStart(swigCPtr), true);
    return ret;
  }

  public override Vector2d directionAtEnd() {
    Vector2d ret = new Vector2d(geoPINVOKE.Arc2d_directionAtEnd(swigCPtr), true);
    return ret;
  }

  public override void transform(Xform arg0) {
    geoPINVOKE.Arc2d_transform(swigCPtr, Xform.getCPtr(arg0));
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// points is a caller-owned vector passed by handle for the native call to fill; the shorter
  /// overloads drop max_tol or range and call separate native entry points.
  /// </summary>
  public override bool getPolygonalApproximation(Point2d_Vector points, double max_tol) {
    bool ret = geoPINVOKE.Arc2d_getPolygonalApproximation__SWIG_0(swigCPtr, Point2d_Vector.getCPtr(points), max_tol);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool getPolygonalApproximation(Point2d_Vector points) {
    bool ret = geoPINVOKE.Arc2d_getPolygonalApproximation__SWIG_1(swigCPtr, Point2d_Vector.getCPtr(points));
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool getPolygonalApproximation(Point2d_Vector points, Interval range, double max_tol) {
    bool ret = geoPINVOKE.Arc2d_getPolygonalApproximation__SWIG_2(swigCPtr, Point2d_Vector.getCPtr(points), Interval.getCPtr(range), max_tol);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool getPolygonalApproximation(Point2d_Vector points, Interval range) {
    bool ret = geoPINVOKE.Arc2d_getPolygonalApproximation__SWIG_3(swigCPtr, Point2d_Vector.getCPtr(points), Interval.getCPtr(range));
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The center is wrapped without ownership, so disposing the returned Point2d does not free
  /// native memory.
  /// </summary>
  public Point2d center() {
    Point2d ret = new Point2d(geoPINVOKE.Arc2d_center(swigCPtr), false);
    return ret;
  }

  /// <summary>
  /// radius, start_angle and end_angle are plain doubles returned by value.
  /// </summary>
  public double radius() {
    double ret = geoPINVOKE.Arc2d_radius(swigCPtr);
    return ret;
  }

  public double start_angle() {
    double ret = geoPINVOKE.Arc2d_start_angle(swigCPtr);
    return ret;
  }

  public double end_angle() {
    double ret = geoPINVOKE.Arc2d_end_angle(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Static counterparts of the constructors: they return null instead of throwing when the native
  /// call returns a zero pointer, and a non-null result owns its native arc.
  /// </summary>
  public static Arc2d create(Point2d p_center, Point2d p_start, Point2d p_end) {
    IntPtr cPtr = geoPINVOKE.Arc2d_create__SWIG_0(Point2d.getCPtr(p_center), Point2d.getCPtr(p_start), Point2d.getCPtr(p_end));
    Arc2d ret = (cPtr == IntPtr.Zero) ? null : new Arc2d(cPtr, true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static Arc2d create(Point2d p_start, Vector2d direction_start, double radius, double angle) {
    IntPtr cPtr = geoPINVOKE.Arc2d_create__SWIG_1(Point2d.getCPtr(p_start), Vector2d.getCPtr(direction_start), radius, angle);
    Arc2d ret = (cPtr == IntPtr.Zero) ? null : new Arc2d(cPtr, true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
}

}
