/*
 * Managed base wrapper for a native function of one variable. It holds the native handle and the
 * ownership flag, and forwards name, range, evaluation and polygon sampling to geoPINVOKE.
 * Subclasses override each virtual member with their own native entry points.
 */
namespace BrareRio.Geometry {

using System;
using System.Runtime.InteropServices;

public class ScalarFunction : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// Protected so a subclass can clear it before calling this Dispose, which then skips the native
  /// delete.
  /// </summary>
  protected bool swigCMemOwn;

  internal ScalarFunction(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ScalarFunction obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ScalarFunction() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          geoPINVOKE.delete_ScalarFunction(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public string name() {
    string ret = geoPINVOKE.ScalarFunction_name(swigCPtr);
    return ret;
  }

  public virtual Interval x_range() {
    Interval ret = new Interval(geoPINVOKE.ScalarFunction_x_range(swigCPtr), true);
    return ret;
  }

  public virtual double eval(double x) {
    double ret = geoPINVOKE.ScalarFunction_eval(swigCPtr, x);
    return ret;
  }

  /// <summary>
  /// The returned point vector is an owning wrapper; ns is passed through to native code unchecked.
  /// </summary>
  public virtual Point2d_Vector getPolygonalApproximation(int ns) {
    Point2d_Vector ret = new Point2d_Vector(geoPINVOKE.ScalarFunction_getPolygonalApproximation__SWIG_0(swigCPtr, ns), true);
    return ret;
  }

  public virtual Point2d_Vector getPolygonalApproximation() {
    Point2d_Vector ret = new Point2d_Vector(geoPINVOKE.ScalarFunction_getPolygonalApproximation__SWIG_1(swigCPtr), true);
    return ret;
  }

}

}
