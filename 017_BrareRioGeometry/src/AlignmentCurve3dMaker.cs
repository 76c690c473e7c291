/*
 * A fluent builder for AlignmentCurve3d: the caller makes one owning maker, chains calls that set
 * origin, direction and start station, append line, arc, clothoid, bloss, sinus and cosinus
 * elements and add elevation points, then calls create. Each chained call returns a fresh wrapper
 * that does not own its pointer, so only the maker from the public constructor frees native memory
 * on Dispose. The quavotra and vtb properties expose the maker's record vectors as non-owning
 * pointer views.
 */
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Geometry {

public class AlignmentCurve3dMaker : global::System.IDisposable {
  /// <summary>
  /// True only for the maker made by the public constructor; every wrapper returned by a chained
  /// call is built with false.
  /// </summary>
  protected bool swigCMemOwn;
  private HandleRef swigCPtr;

  internal AlignmentCurve3dMaker(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(AlignmentCurve3dMaker obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~AlignmentCurve3dMaker() {
    Dispose();
  }

  /// <summary>
  /// The flag is cleared before the native delete so repeat calls or the finalizer cannot free
  /// twice; non-owning wrappers only drop their handle.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          geoPINVOKE.delete_AlignmentCurve3dMaker(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The getter returns a non-owning view of the maker's native vector, or null for a zero pointer;
  /// the setter hands the value's pointer to the native setter.
  /// </summary>
  public SWIGTYPE_p_std__vectorT_typeCDB_GAXD_QUAVOTRA_t quavotra {
    set {
      geoPINVOKE.AlignmentCurve3dMaker_quavotra_set(swigCPtr, SWIGTYPE_p_std__vectorT_typeCDB_GAXD_QUAVOTRA_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = geoPINVOKE.AlignmentCurve3dMaker_quavotra_get(swigCPtr);
      SWIGTYPE_p_std__vectorT_typeCDB_GAXD_QUAVOTRA_t ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_std__vectorT_typeCDB_GAXD_QUAVOTRA_t(cPtr, false);
      return ret;
    } 
  }

  /// <summary>
  /// Same non-owning pointer view as quavotra.
  /// </summary>
  public SWIGTYPE_p_std__vectorT_typeCDB_GAXD_VTB_t vtb {
    set {
      geoPINVOKE.AlignmentCurve3dMaker_vtb_set(swigCPtr, SWIGTYPE_p_std__vectorT_typeCDB_GAXD_VTB_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = geoPINVOKE.AlignmentCurve3dMaker_vtb_get(swigCPtr);
      SWIGTYPE_p_std__vectorT_typeCDB_GAXD_VTB_t ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_std__vectorT_typeCDB_GAXD_VTB_t(cPtr, false);
      return ret;
    } 
  }

  /// <summary>
  /// Example chain: new AlignmentCurve3dMaker().set_origin(p).line(100).arc(50, 300).create(). Each
  /// returned wrapper owns nothing, so keep the original maker to dispose. set_origin and
  /// set_origin_direction rethrow a pending native exception; the other steps do not check.
  /// </summary>
  public AlignmentCurve3dMaker set_origin(Point3d origin) {
    AlignmentCurve3dMaker ret = new AlignmentCurve3dMaker(geoPINVOKE.AlignmentCurve3dMaker_set_origin(swigCPtr, Point3d.getCPtr(origin)), false);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public AlignmentCurve3dMaker set_origin_direction(Vector3d direction) {
    AlignmentCurve3dMaker ret = new AlignmentCurve3dMaker(geoPINVOKE.AlignmentCurve3dMaker_set_origin_direction(swigCPtr, Vector3d.getCPtr(direction)), false);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public AlignmentCurve3dMaker set_station(double station) {
    AlignmentCurve3dMaker ret = new AlignmentCurve3dMaker(geoPINVOKE.AlignmentCurve3dMaker_set_station(swigCPtr, station), false);
    return ret;
  }

  /// <summary>
  /// Builder steps pass their numbers through with no range check on length or radius.
  /// </summary>
  public AlignmentCurve3dMaker line(double length) {
    AlignmentCurve3dMaker ret = new AlignmentCurve3dMaker(geoPINVOKE.AlignmentCurve3dMaker_line(swigCPtr, length), false);
    return ret;
  }

  public AlignmentCurve3dMaker arc(double length, double radius) {
    AlignmentCurve3dMaker ret = new AlignmentCurve3dMaker(geoPINVOKE.AlignmentCurve3dMaker_arc(swigCPtr, length, radius), false);
    return ret;
  }

  /// <summary>
  /// clothoid, bloss, sinus and cosinus share a signature of a length and two radii, each calling
  /// its own native entry point.
  /// </summary>
  public AlignmentCurve3dMaker clothoid(double length, double radius, double radius2) {
    AlignmentCurve3dMaker ret = new AlignmentCurve3dMaker(geoPINVOKE.AlignmentCurve3dMaker_clothoid(swigCPtr, length, radius, radius2), false);
    return ret;
  }

  public AlignmentCurve3dMaker bloss(double length, double radius, double radius2) {
    AlignmentCurve3dMaker ret = new AlignmentCurve3dMaker(geoPINVOKE.AlignmentCurve3dMaker_bloss(swigCPtr, length, radius, radius2), false);
    return ret;
  }

  public AlignmentCurve3dMaker sinus(double length, double radius, double radius2) {
    AlignmentCurve3dMaker ret = new AlignmentCurve3dMaker(geoPINVOKE.AlignmentCurve3dMaker_sinus(swigCPtr, length, radius, radius2), false);
    return ret;
  }

  public AlignmentCurve3dMaker cosinus(double length, double radius, double radius2) {
    AlignmentCurve3dMaker ret = new AlignmentCurve3dMaker(geoPINVOKE.AlignmentCurve3dMaker_cosinus(swigCPtr, length, radius, radius2), false);
    return ret;
  }

  /// <summary>
  /// mode is cast to int, so ParabolicCurve, CircularCurve and SecantLengths arrive as 0, 1 and 2.
  /// The shorter overloads call separate native entry points that omit l2, then l1, then mode.
  /// </summary>
  public AlignmentCurve3dMaker add_elevation_point(double station, double height, double radius, AlignmentCurve3d.VerticalPointSpecification mode, double l1, double l2) {
    AlignmentCurve3dMaker ret = new AlignmentCurve3dMaker(geoPINVOKE.AlignmentCurve3dMaker_add_elevation_point__SWIG_0(swigCPtr, station, height, radius, (int)mode, l1, l2), false);
    return ret;
  }

  public AlignmentCurve3dMaker add_elevation_point(double station, double height, double radius, AlignmentCurve3d.VerticalPointSpecification mode, double l1) {
    AlignmentCurve3dMaker ret = new AlignmentCurve3dMaker(geoPINVOKE.AlignmentCurve3dMaker_add_elevation_point__SWIG_1(swigCPtr, station, height, radius, (int)mode, l1), false);
    return ret;
  }

  public AlignmentCurve3dMaker add_elevation_point(double station, double height, double radius, AlignmentCurve3d.VerticalPointSpecification mode) {
    AlignmentCurve3dMaker ret = new AlignmentCurve3dMaker(geoPINVOKE.AlignmentCurve3dMaker_add_elevation_point__SWIG_2(swigCPtr, station, height, radius, (int)mode), false);
    return ret;
  }

  public AlignmentCurve3dMaker add_elevation_point(double station, double height, double radius) {
    AlignmentCurve3dMaker ret = new AlignmentCurve3dMaker(geoPINVOKE.AlignmentCurve3dMaker_add_elevation_point__SWIG_3(swigCPtr, station, height, radius), false);
    return ret;
  }

  public AlignmentCurve3dMaker() : this(geoPINVOKE.new_AlignmentCurve3dMaker(), true) {
  }

  /// <summary>
  /// Returns an owned curve, or null when the native call yields a zero pointer; the caller
  /// disposes it separately from the maker.
  /// </summary>
  public AlignmentCurve3d create() {
    IntPtr cPtr = geoPINVOKE.AlignmentCurve3dMaker_create__SWIG_0(swigCPtr);
    AlignmentCurve3d ret = (cPtr == IntPtr.Zero) ? null : new AlignmentCurve3d(cPtr, true);
    return ret;
  }

  /// <summary>
  /// gravity_direction is passed through as an int without checking.
  /// </summary>
  public AlignmentCurve3d create(int gravity_direction) {
    IntPtr cPtr = geoPINVOKE.AlignmentCurve3dMaker_create__SWIG_1(swigCPtr, gravity_direction);
    AlignmentCurve3d ret = (cPtr == IntPtr.Zero) ? null : new AlignmentCurve3d(cPtr, true);
    return ret;
  }
}

}
