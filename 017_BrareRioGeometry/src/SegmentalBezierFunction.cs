/*
 * Wraps a native piecewise Bezier function of one variable that extends ScalarFunction. It
 * overrides range, evaluation and polygon sampling to call its own native entry points through the
 * derived handle. Instances come from the static create overloads, built from a vector of
 * SupportingPoint entries or of SplineSegment entries, with or without a name, and are owned by
 * the returned wrapper. The two nested classes are separate native value types with their own
 * handles and ownership. Every property get or set on them is a native call, so there is no
 * managed copy of their values.
 */
namespace BrareRio.Geometry {

using System;
using System.Runtime.InteropServices;

public class SegmentalBezierFunction : ScalarFunction {
  /// <summary>
  /// Derived-class handle; the ScalarFunction base keeps the upcast pointer used by its own
  /// non-overridden calls such as name.
  /// </summary>
  private HandleRef swigCPtr;

  internal SegmentalBezierFunction(IntPtr cPtr, bool cMemoryOwn) : base(geoPINVOKE.SegmentalBezierFunction_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SegmentalBezierFunction obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SegmentalBezierFunction() {
    Dispose();
  }

  /// <summary>
  /// Clears the ownership flag declared in ScalarFunction before calling that class's Dispose, so
  /// the base only zeroes its handle and does not call delete_ScalarFunction on the same object
  /// again.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          geoPINVOKE.delete_SegmentalBezierFunction(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  public override Interval x_range() {
    Interval ret = new Interval(geoPINVOKE.SegmentalBezierFunction_x_range(swigCPtr), true);
    return ret;
  }

  public override double eval(double x) {
    double ret = geoPINVOKE.SegmentalBezierFunction_eval(swigCPtr, x);
    return ret;
  }

  /// <summary>
  /// Sampling with ns points goes to the Bezier-specific native routine; the parameterless overload
  /// leaves the count to native code.
  /// </summary>
  public override Point2d_Vector getPolygonalApproximation(int ns) {
    Point2d_Vector ret = new Point2d_Vector(geoPINVOKE.SegmentalBezierFunction_getPolygonalApproximation__SWIG_0(swigCPtr, ns), true);
    return ret;
  }

  public override Point2d_Vector getPolygonalApproximation() {
    Point2d_Vector ret = new Point2d_Vector(geoPINVOKE.SegmentalBezierFunction_getPolygonalApproximation__SWIG_1(swigCPtr), true);
    return ret;
  }

  /// <summary>
  /// The vector of support points is passed by handle; the result is an owning wrapper, or null if
  /// native returns zero, and any native error is rethrown after the wrapper is built.
  /// </summary>
  public static SegmentalBezierFunction create(SupportingPoint_Vector support_points, string name) {
    IntPtr cPtr = geoPINVOKE.SegmentalBezierFunction_create__SWIG_0(SupportingPoint_Vector.getCPtr(support_points), name);
    SegmentalBezierFunction ret = (cPtr == IntPtr.Zero) ? null : new SegmentalBezierFunction(cPtr, true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static SegmentalBezierFunction create(SupportingPoint_Vector support_points) {
    IntPtr cPtr = geoPINVOKE.SegmentalBezierFunction_create__SWIG_1(SupportingPoint_Vector.getCPtr(support_points));
    SegmentalBezierFunction ret = (cPtr == IntPtr.Zero) ? null : new SegmentalBezierFunction(cPtr, true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same as the support-point factories, but built from spline segments.
  /// </summary>
  public static SegmentalBezierFunction create(SplineSegment_Vector spline_points, string name) {
    IntPtr cPtr = geoPINVOKE.SegmentalBezierFunction_create__SWIG_2(SplineSegment_Vector.getCPtr(spline_points), name);
    SegmentalBezierFunction ret = (cPtr == IntPtr.Zero) ? null : new SegmentalBezierFunction(cPtr, true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static SegmentalBezierFunction create(SplineSegment_Vector spline_points) {
    IntPtr cPtr = geoPINVOKE.SegmentalBezierFunction_create__SWIG_3(SplineSegment_Vector.getCPtr(spline_points));
    SegmentalBezierFunction ret = (cPtr == IntPtr.Zero) ? null : new SegmentalBezierFunction(cPtr, true);
    if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Standalone wrapper for one native support point, not derived from the outer class; an instance
  /// made with the public constructor owns its native object.
  /// </summary>
  public class SupportingPoint : IDisposable {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal SupportingPoint(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(SegmentalBezierFunction.SupportingPoint obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~SupportingPoint() {
      Dispose();
    }

    /// <summary>
    /// Deletes the native point only when owned, then zeroes the handle so that a later finalizer
    /// call does nothing.
    /// </summary>
    public virtual void Dispose() {
      lock(this) {
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            geoPINVOKE.delete_SegmentalBezierFunction_SupportingPoint(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        GC.SuppressFinalize(this);
      }
    }

    public SupportingPoint() : this(geoPINVOKE.new_SegmentalBezierFunction_SupportingPoint(), true) {
    }

    /// <summary>
    /// Stored natively as an integer: the setter casts the enum to int and the getter casts back
    /// without a range check, so a stored integer outside 0 to 4 comes back as an unnamed Type
    /// value.
    /// </summary>
    public SegmentalBezierFunction.SupportingPoint.Type type {
      set {
        geoPINVOKE.SegmentalBezierFunction_SupportingPoint_type_set(swigCPtr, (int)value);
      } 
      get {
        SegmentalBezierFunction.SupportingPoint.Type ret = (SegmentalBezierFunction.SupportingPoint.Type)geoPINVOKE.SegmentalBezierFunction_SupportingPoint_type_get(swigCPtr);
        return ret;
      } 
    }

    /// <summary>
    /// No managed field backs these properties, so a change made through one wrapper shows through
    /// any other wrapper of the same native point.
    /// </summary>
    public double x_value {
      set {
        geoPINVOKE.SegmentalBezierFunction_SupportingPoint_x_value_set(swigCPtr, value);
      } 
      get {
        double ret = geoPINVOKE.SegmentalBezierFunction_SupportingPoint_x_value_get(swigCPtr);
        return ret;
      } 
    }

    public double y_value {
      set {
        geoPINVOKE.SegmentalBezierFunction_SupportingPoint_y_value_set(swigCPtr, value);
      } 
      get {
        double ret = geoPINVOKE.SegmentalBezierFunction_SupportingPoint_y_value_get(swigCPtr);
        return ret;
      } 
    }

    public double dy_value {
      set {
        geoPINVOKE.SegmentalBezierFunction_SupportingPoint_dy_value_set(swigCPtr, value);
      } 
      get {
        double ret = geoPINVOKE.SegmentalBezierFunction_SupportingPoint_dy_value_get(swigCPtr);
        return ret;
      } 
    }

    /// <summary>
    /// Members take the default values 0 to 4 in declaration order, and those integers are what the
    /// native side receives, so reordering or inserting members changes what existing code sends.
    /// </summary>
    public enum Type { 
      Polygon, 
      TangentBefore, 
      TangentBehind, 
      TangentBoth, 
      Spline
    }

  }

  /// <summary>
  /// Wrapper for one native spline segment, with the same ownership and dispose rules as
  /// SupportingPoint.
  /// </summary>
  public class SplineSegment : IDisposable {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal SplineSegment(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(SegmentalBezierFunction.SplineSegment obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~SplineSegment() {
      Dispose();
    }

    public virtual void Dispose() {
      lock(this) {
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            geoPINVOKE.delete_SegmentalBezierFunction_SplineSegment(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        GC.SuppressFinalize(this);
      }
    }

    /// <summary>
    /// The parameterless constructor leaves every value to the native default constructor and owns
    /// the result.
    /// </summary>
    public SplineSegment() : this(geoPINVOKE.new_SegmentalBezierFunction_SplineSegment__SWIG_0(), true) {
    }

    /// <summary>
    /// The constructor overloads drop trailing arguments from dddx down to dx, each calling its own
    /// native constructor; the arguments are passed in order without checks.
    /// </summary>
    public SplineSegment(double s, double x, double dx, double ddx, double dddx) : this(geoPINVOKE.new_SegmentalBezierFunction_SplineSegment__SWIG_1(s, x, dx, ddx, dddx), true) {
    }

    public SplineSegment(double s, double x, double dx, double ddx) : this(geoPINVOKE.new_SegmentalBezierFunction_SplineSegment__SWIG_2(s, x, dx, ddx), true) {
    }

    public SplineSegment(double s, double x, double dx) : this(geoPINVOKE.new_SegmentalBezierFunction_SplineSegment__SWIG_3(s, x, dx), true) {
    }

    public SplineSegment(double s, double x) : this(geoPINVOKE.new_SegmentalBezierFunction_SplineSegment__SWIG_4(s, x), true) {
    }

    /// <summary>
    /// Each of these accessors reads or writes the native segment directly.
    /// </summary>
    public double x_value {
      set {
        geoPINVOKE.SegmentalBezierFunction_SplineSegment_x_value_set(swigCPtr, value);
      } 
      get {
        double ret = geoPINVOKE.SegmentalBezierFunction_SplineSegment_x_value_get(swigCPtr);
        return ret;
      } 
    }

    public double y_value {
      set {
        geoPINVOKE.SegmentalBezierFunction_SplineSegment_y_value_set(swigCPtr, value);
      } 
      get {
        double ret = geoPINVOKE.SegmentalBezierFunction_SplineSegment_y_value_get(swigCPtr);
        return ret;
      } 
    }

    public double dy_value {
      set {
        geoPINVOKE.SegmentalBezierFunction_SplineSegment_dy_value_set(swigCPtr, value);
      } 
      get {
        double ret = geoPINVOKE.SegmentalBezierFunction_SplineSegment_dy_value_get(swigCPtr);
        return ret;
      } 
    }

    public double ddy_value {
      set {
        geoPINVOKE.SegmentalBezierFunction_SplineSegment_ddy_value_set(swigCPtr, value);
      } 
      get {
        double ret = geoPINVOKE.SegmentalBezierFunction_SplineSegment_ddy_value_get(swigCPtr);
        return ret;
      } 
    }

    public double dddy_value {
      set {
        geoPINVOKE.SegmentalBezierFunction_SplineSegment_dddy_value_set(swigCPtr, value);
      } 
      get {
        double ret = geoPINVOKE.SegmentalBezierFunction_SplineSegment_dddy_value_get(swigCPtr);
        return ret;
      } 
    }

  }

}

}
