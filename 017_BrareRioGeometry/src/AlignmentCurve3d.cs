/*
 * Wraps a native alignment curve, a 3D curve built from two record tables (quavotra and vtb) plus
 * an int passed as IACHS, behind a managed handle. A curve comes from a static create overload,
 * from the parameterless constructor followed by createAlignmentCurve, or from
 * AlignmentCurve3dMaker; each create overload returns null when the native call yields a zero
 * pointer. The nested VtbCalculatedSegment type and the static calculateVtbSegments,
 * calculateMaxRadii and getVtbTangentialPoints helpers work on vtb records without a curve
 * instance. Every wrapper that owns its native object deletes it at most once, in Dispose or the
 * finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Geometry {

public class AlignmentCurve3d : IFCurve3d {
  /// <summary>
  /// This is the handle as this class sees it; the base keeps a separately upcast pointer, so
  /// Dispose clears this one and then calls base.Dispose to release the other.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer converted by AlignmentCurve3d_SWIGUpcast while this class keeps
  /// the raw one; cMemoryOwn goes to the base and decides whether Dispose deletes the native
  /// object.
  /// </summary>
  internal AlignmentCurve3d(IntPtr cPtr, bool cMemoryOwn) : base(geoPINVOKE.AlignmentCurve3d_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(AlignmentCurve3d obj) {
    // A null wrapper maps to a zero handle, so native calls receive a null pointer instead of a
    // NullReferenceException being thrown here.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Runs only if Dispose was never called, because Dispose suppresses finalization.
  /// </summary>
  ~AlignmentCurve3d() {
    Dispose();
  }

  public override void Dispose() {
    // The lock serializes concurrent Dispose calls; the ownership flag is cleared before the
    // delete and the handle is zeroed after it, so a second call finds nothing to free.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          // Only owned objects are deleted; for a borrowed pointer this branch is skipped and just
          // the handle is dropped.
          geoPINVOKE.delete_AlignmentCurve3d(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      // Runs inside the lock after this class's handle is cleared, so the base releases its upcast
      // handle last.
      base.Dispose();
    }
  }

  public override Curve3d.Type objectType() {
    // The native int is cast straight to Curve3d.Type with no range check.
    Curve3d.Type ret = (Curve3d.Type)geoPINVOKE.AlignmentCurve3d_objectType(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Creates an owned native curve from no arguments; createAlignmentCurve is the instance method
  /// that then passes record tables to it.
  /// </summary>
  public AlignmentCurve3d()
      : this(geoPINVOKE.new_AlignmentCurve3d(), true) {
  }

  	/// <summary>
  	/// Each nonzero value is a separate bit (1, 2, 4, 8, 16, 32, then 128). The casts in
  	/// createAlignmentCurve keep whatever int the native call returns, so a combined value such as
  	/// 3 (length and spiral required) comes through unchanged and only a bitwise test finds each
  	/// part.
  	/// </summary>
  	public enum ErrorCode {
		allOk = 0,
		errorLengthRequired = 1,
		errorSpiralRequired = 2,
		errorTangentRequired = 4,
		errorTooManyData = 8,
		errorIllegalData = 16,
		errorLengthOfSpiral = 32,
		errorNoData = 128
	}

  	/// <summary>
  	/// Values are 0, 1 and 2 by declaration order; AlignmentCurve3dMaker.add_elevation_point sends
  	/// them as plain ints, so reordering the members changes what the native side receives.
  	/// </summary>
  	public enum VerticalPointSpecification {
		ParabolicCurve = 0,
		CircularCurve,
		SecantLengths
	}

  /// <summary>
  /// Failures come back as an ErrorCode, not as an exception; no pending exception is checked. natb
  /// and nvtb are record counts for quavotra and vtb. The shorter overloads call separate native entry
  /// points that leave out the trailing arguments.
  /// </summary>
  public ErrorCode createAlignmentCurve(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA quavotra, int natb, SWIGTYPE_p_tagCDB_GAXD_VTB vtb, int nvtb, int IACHS) {
    // The native int is cast without validation; allOk is 0 and every named error value is
    // nonzero.
    ErrorCode ret = (ErrorCode)geoPINVOKE.AlignmentCurve3d_createAlignmentCurve__SWIG_0(swigCPtr, SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA.getCPtr(quavotra), natb, SWIGTYPE_p_tagCDB_GAXD_VTB.getCPtr(vtb), nvtb, IACHS);
    return ret;
  }

  public ErrorCode createAlignmentCurve(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA quavotra, int natb, SWIGTYPE_p_tagCDB_GAXD_VTB vtb, int nvtb) {
    ErrorCode ret = (ErrorCode)geoPINVOKE.AlignmentCurve3d_createAlignmentCurve__SWIG_1(swigCPtr, SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA.getCPtr(quavotra), natb, SWIGTYPE_p_tagCDB_GAXD_VTB.getCPtr(vtb), nvtb);
    return ret;
  }

  public ErrorCode createAlignmentCurve(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA quavotra, int natb, SWIGTYPE_p_tagCDB_GAXD_VTB vtb) {
    ErrorCode ret = (ErrorCode)geoPINVOKE.AlignmentCurve3d_createAlignmentCurve__SWIG_2(swigCPtr, SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA.getCPtr(quavotra), natb, SWIGTYPE_p_tagCDB_GAXD_VTB.getCPtr(vtb));
    return ret;
  }

  public ErrorCode createAlignmentCurve(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA quavotra, int natb) {
    ErrorCode ret = (ErrorCode)geoPINVOKE.AlignmentCurve3d_createAlignmentCurve__SWIG_3(swigCPtr, SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA.getCPtr(quavotra), natb);
    return ret;
  }

  /// <summary>
  /// The returned vector is created as owner of the pointer the native call returns, so disposing
  /// it deletes that native vector.
  /// </summary>
  public CDB_GAXD_QUAVOTRA_Vector getQuavotraRecords() {
    CDB_GAXD_QUAVOTRA_Vector ret = new CDB_GAXD_QUAVOTRA_Vector(geoPINVOKE.AlignmentCurve3d_getQuavotraRecords(swigCPtr), true);
    return ret;
  }

  /// <summary>
  /// Same ownership as getQuavotraRecords: the vector wrapper owns what the native call returned.
  /// </summary>
  public CDB_GAXD_VTB_Vector getVtbRecords() {
    CDB_GAXD_VTB_Vector ret = new CDB_GAXD_VTB_Vector(geoPINVOKE.AlignmentCurve3d_getVtbRecords(swigCPtr), true);
    return ret;
  }

  /// <summary>
  /// Element type of the vectors that calculateVtbSegments returns. It keeps the outer class's
  /// ownership scheme but implements IDisposable directly, so there is no base handle to release.
  /// </summary>
  public class VtbCalculatedSegment : global::System.IDisposable {
    protected bool swigCMemOwn;
    private HandleRef swigCPtr;

    internal VtbCalculatedSegment(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(AlignmentCurve3d.VtbCalculatedSegment obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~VtbCalculatedSegment() {
      Dispose();
    }

    public virtual void Dispose() {
      lock(this) {
        // The flag is cleared before the delete and the handle zeroed after, so repeat calls or
        // the finalizer cannot free the segment twice.
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            geoPINVOKE.delete_AlignmentCurve3d_VtbCalculatedSegment(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        GC.SuppressFinalize(this);
      }
    }

    /// <summary>
    /// The getter wraps the native field's address without owning it, so disposing the returned
    /// wrapper never frees the segment's memory, and it returns null for a zero address; the setter
    /// hands the value's pointer to the native setter.
    /// </summary>
    public SWIGTYPE_p_double station {
      set {
        geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_station_set(swigCPtr, SWIGTYPE_p_double.getCPtr(value));
      } 
      get {
        IntPtr cPtr = geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_station_get(swigCPtr);
        SWIGTYPE_p_double ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_double(cPtr, false);
        return ret;
      } 
    }

    /// <summary>
    /// Same non-owning pointer view as station.
    /// </summary>
    public SWIGTYPE_p_double height {
      set {
        geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_height_set(swigCPtr, SWIGTYPE_p_double.getCPtr(value));
      } 
      get {
        IntPtr cPtr = geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_height_get(swigCPtr);
        SWIGTYPE_p_double ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_double(cPtr, false);
        return ret;
      } 
    }

    /// <summary>
    /// Same non-owning pointer view as station.
    /// </summary>
    public SWIGTYPE_p_double inclination {
      set {
        geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_inclination_set(swigCPtr, SWIGTYPE_p_double.getCPtr(value));
      } 
      get {
        IntPtr cPtr = geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_inclination_get(swigCPtr);
        SWIGTYPE_p_double ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_double(cPtr, false);
        return ret;
      } 
    }

    /// <summary>
    /// Unlike station, height and inclination, length and radius cross the boundary as plain
    /// doubles, copied in both directions.
    /// </summary>
    public double length {
      set {
        geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_length_set(swigCPtr, value);
      } 
      get {
        double ret = geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_length_get(swigCPtr);
        return ret;
      } 
    }

    public double radius {
      set {
        geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_radius_set(swigCPtr, value);
      } 
      get {
        double ret = geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_radius_get(swigCPtr);
        return ret;
      } 
    }

    /// <summary>
    /// isCurved and isStraight are separate native queries; neither is derived from the other here.
    /// </summary>
    public bool isCurved() {
      bool ret = geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_isCurved(swigCPtr);
      return ret;
    }

    public bool isStraight() {
      bool ret = geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_isStraight(swigCPtr);
      return ret;
    }

    /// <summary>
    /// npts goes to the native call unchecked; the returned point vector owns its native storage.
    /// </summary>
    public Point2d_Vector getPolygonalApproximation(int npts) {
      Point2d_Vector ret = new Point2d_Vector(geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_getPolygonalApproximation(swigCPtr, npts), true);
      return ret;
    }

    /// <summary>
    /// getHeight and getStation return owned double vectors and are distinct from the height and
    /// station pointer properties.
    /// </summary>
    public double_Vector getHeight() {
      double_Vector ret = new double_Vector(geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_getHeight(swigCPtr), true);
      return ret;
    }

    public double_Vector getStation() {
      double_Vector ret = new double_Vector(geoPINVOKE.AlignmentCurve3d_VtbCalculatedSegment_getStation(swigCPtr), true);
      return ret;
    }

    public VtbCalculatedSegment() : this(geoPINVOKE.new_AlignmentCurve3d_VtbCalculatedSegment(), true) {
    }

  }

  /// <summary>
  /// A native error arrives as a pending exception and is rethrown after the call; the result
  /// vector is wrapped first, so on a throw that wrapper is left to its finalizer.
  /// </summary>
  public static VtbCalculatedSegment_Vector calculateVtbSegments(CDB_GAXD_VTB_Vector arg0) {
    VtbCalculatedSegment_Vector ret = new VtbCalculatedSegment_Vector(geoPINVOKE.AlignmentCurve3d_calculateVtbSegments(CDB_GAXD_VTB_Vector.getCPtr(arg0)), true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Takes the vector produced by calculateVtbSegments and returns an owned double vector,
  /// rethrowing a pending native exception the same way.
  /// </summary>
  public static double_Vector calculateMaxRadii(VtbCalculatedSegment_Vector arg0) {
    double_Vector ret = new double_Vector(geoPINVOKE.AlignmentCurve3d_calculateMaxRadii(VtbCalculatedSegment_Vector.getCPtr(arg0)), true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Needs no curve instance; a pending native exception is rethrown after the owned result is
  /// wrapped.
  /// </summary>
  public static Point2d_Vector getVtbTangentialPoints(CDB_GAXD_VTB_Vector vtbs) {
    Point2d_Vector ret = new Point2d_Vector(geoPINVOKE.AlignmentCurve3d_getVtbTangentialPoints(CDB_GAXD_VTB_Vector.getCPtr(vtbs)), true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns a new owned curve, or null for a zero pointer. These pointer-and-count forms do not
  /// check for a pending exception, so null is the only failure signal visible here.
  /// </summary>
  public static AlignmentCurve3d create(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA quavotra, int natb, SWIGTYPE_p_tagCDB_GAXD_VTB vtb, int nvtb, int IACHS) {
    IntPtr cPtr = geoPINVOKE.AlignmentCurve3d_create__SWIG_0(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA.getCPtr(quavotra), natb, SWIGTYPE_p_tagCDB_GAXD_VTB.getCPtr(vtb), nvtb, IACHS);
    AlignmentCurve3d ret = (cPtr == IntPtr.Zero) ? null : new AlignmentCurve3d(cPtr, true);
    return ret;
  }

  public static AlignmentCurve3d create(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA quavotra, int natb, SWIGTYPE_p_tagCDB_GAXD_VTB vtb, int nvtb) {
    IntPtr cPtr = geoPINVOKE.AlignmentCurve3d_create__SWIG_1(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA.getCPtr(quavotra), natb, SWIGTYPE_p_tagCDB_GAXD_VTB.getCPtr(vtb), nvtb);
    AlignmentCurve3d ret = (cPtr == IntPtr.Zero) ? null : new AlignmentCurve3d(cPtr, true);
    return ret;
  }

  public static AlignmentCurve3d create(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA quavotra, int natb, SWIGTYPE_p_tagCDB_GAXD_VTB vtb) {
    IntPtr cPtr = geoPINVOKE.AlignmentCurve3d_create__SWIG_2(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA.getCPtr(quavotra), natb, SWIGTYPE_p_tagCDB_GAXD_VTB.getCPtr(vtb));
    AlignmentCurve3d ret = (cPtr == IntPtr.Zero) ? null : new AlignmentCurve3d(cPtr, true);
    return ret;
  }

  public static AlignmentCurve3d create(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA quavotra, int natb) {
    IntPtr cPtr = geoPINVOKE.AlignmentCurve3d_create__SWIG_3(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA.getCPtr(quavotra), natb);
    AlignmentCurve3d ret = (cPtr == IntPtr.Zero) ? null : new AlignmentCurve3d(cPtr, true);
    return ret;
  }

  /// <summary>
  /// Takes record vectors, so no natb or nvtb count is passed; this is the one create overload that
  /// rethrows a pending native exception, after wrapping the result.
  /// </summary>
  public static AlignmentCurve3d create(CDB_GAXD_QUAVOTRA_Vector quavotra, CDB_GAXD_VTB_Vector vtb, int iachs) {
    IntPtr cPtr = geoPINVOKE.AlignmentCurve3d_create__SWIG_4(CDB_GAXD_QUAVOTRA_Vector.getCPtr(quavotra), CDB_GAXD_VTB_Vector.getCPtr(vtb), iachs);
    AlignmentCurve3d ret = (cPtr == IntPtr.Zero) ? null : new AlignmentCurve3d(cPtr, true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The arrays go to the native call as they are, with no length check here. The returned wrapper
  /// does not own the record, so disposing it never frees it; null means a zero pointer came back.
  /// </summary>
  public static SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA createQuavotraSegment(int id1, int id2, double station, double[] length, double[] radius, double[] xyz, double[] dir) {
    IntPtr cPtr = geoPINVOKE.AlignmentCurve3d_createQuavotraSegment(id1, id2, station, length, radius, xyz, dir);
    SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA(cPtr, false);
    return ret;
  }

  /// <summary>
  /// Counterpart of createQuavotraSegment: ids and station come back through the ref parameters,
  /// and the caller supplies and sizes the arrays, since no length is checked here.
  /// </summary>
  public static void getQuavotraSegmentValues(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA data, ref int quavotra_id1, ref int quavotra_id2, ref double station, double[] length, double[] radius, double[] xyz, double[] dir) {
    geoPINVOKE.AlignmentCurve3d_getQuavotraSegmentValues(SWIGTYPE_p_tagCDB_GAXD_QUAVOTRA.getCPtr(data), ref quavotra_id1, ref quavotra_id2, ref station, length, radius, xyz, dir);
  }
}

}
