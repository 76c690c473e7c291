/*
 * Wraps a native transform object behind a managed class: each instance holds a pointer to native
 * memory and a flag saying whether it must free that memory. The static factories and inverse
 * create transforms the wrapper owns, while scale, translate and rotate wrap the returned pointer
 * without ownership. Every member forwards its arguments to a geoPINVOKE entry point, turning
 * wrapper arguments into raw handles with getCPtr. Overloads that take wrapper objects rethrow any
 * exception the native call left pending. Dispose, called directly or from the finalizer, releases
 * owned native memory at most once.
 */
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Geometry {

  public class Xform : IDisposable {
    /// <summary>
    /// Pointer to the native object, held in a HandleRef so this wrapper is not collected while a
    /// native call that receives it is still running; it becomes zero after Dispose.
    /// </summary>
    private HandleRef swigCPtr;
    /// <summary>
    /// True when this wrapper must delete the native object on Dispose; false for objects whose
    /// memory is owned elsewhere.
    /// </summary>
    protected bool swigCMemOwn;

    /// <summary>
    /// Used by the factories and the method results to wrap an existing native pointer; cMemoryOwn
    /// decides whether Dispose will delete it.
    /// </summary>
    internal Xform(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(Xform obj) {
      // A null wrapper becomes a zero handle, so the native side receives a null pointer rather
      // than this method throwing a NullReferenceException.
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    /// <summary>
    /// Runs only if Dispose was never called, because Dispose suppresses finalization.
    /// </summary>
    ~Xform() {
      Dispose();
    }

    public virtual void Dispose() {
      // Locking on the instance keeps the finalizer and an explicit Dispose from racing on the
      // same handle.
      lock(this) {
        if (swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            // The flag is cleared before deleting, so a second Dispose finds nothing to free and
            // the native object is deleted at most once.
            swigCMemOwn = false;
            geoPINVOKE.delete_Xform(swigCPtr);
          }
          // The handle is zeroed for owned and borrowed pointers alike, so later member calls pass
          // a null pointer to native code.
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        // Finalization is suppressed even when the handle was already zero, so the finalizer never
        // repeats this work.
        GC.SuppressFinalize(this);
      }
    }

    public SWIGTYPE_p_a_4__double m_t {
      set {
        // Only the pointer of value is passed; getCPtr turns a null value into a zero pointer.
        geoPINVOKE.Xform_m_t_set(swigCPtr, SWIGTYPE_p_a_4__double.getCPtr(value));
      } 
      get {
        IntPtr cPtr = geoPINVOKE.Xform_m_t_get(swigCPtr);
        // The returned pointer is wrapped without ownership, so disposing the result does not free
        // memory belonging to this transform; a zero pointer yields null.
        SWIGTYPE_p_a_4__double ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_a_4__double(cPtr, false);
        return ret;
      } 
    }

    /// <summary>
    /// Both public constructors take ownership of the newly created native object.
    /// </summary>
    public Xform() : this(geoPINVOKE.new_Xform__SWIG_0(), true) {
    }

    public Xform(SWIGTYPE_p_a_4__double arg0) : this(geoPINVOKE.new_Xform__SWIG_1(SWIGTYPE_p_a_4__double.getCPtr(arg0)), true) {
    }

    public static Xform identity() {
      // Each static factory wraps its result with ownership true, so the caller is responsible for
      // disposing it.
      Xform ret = new Xform(geoPINVOKE.Xform_identity(), true);
      return ret;
    }

    public static Xform translation(double dx, double dy, double dz) {
      Xform ret = new Xform(geoPINVOKE.Xform_translation__SWIG_0(dx, dy, dz), true);
      return ret;
    }

    public static Xform translation(double dx, double dy) {
      Xform ret = new Xform(geoPINVOKE.Xform_translation__SWIG_1(dx, dy), true);
      return ret;
    }

    public static Xform translation(Vector3d arg0) {
      Xform ret = new Xform(geoPINVOKE.Xform_translation__SWIG_2(Vector3d.getCPtr(arg0)), true);
      // Overloads that take wrapper arguments check whether the native call recorded an exception
      // and rethrow it here; the overloads that take only doubles, such as the two above, skip
      // this check.
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public static Xform translation(Vector2d arg0) {
      Xform ret = new Xform(geoPINVOKE.Xform_translation__SWIG_3(Vector2d.getCPtr(arg0)), true);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public static Xform scaling(double arg0) {
      Xform ret = new Xform(geoPINVOKE.Xform_scaling__SWIG_0(arg0), true);
      return ret;
    }

    public static Xform scaling(Vector2d arg0) {
      Xform ret = new Xform(geoPINVOKE.Xform_scaling__SWIG_1(Vector2d.getCPtr(arg0)), true);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public static Xform scaling(Vector3d arg0) {
      Xform ret = new Xform(geoPINVOKE.Xform_scaling__SWIG_2(Vector3d.getCPtr(arg0)), true);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public static Xform scaling(Point2d arg0, Vector2d arg1) {
      Xform ret = new Xform(geoPINVOKE.Xform_scaling__SWIG_3(Point2d.getCPtr(arg0), Vector2d.getCPtr(arg1)), true);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public static Xform scaling(Point3d arg0, Vector3d arg1) {
      Xform ret = new Xform(geoPINVOKE.Xform_scaling__SWIG_4(Point3d.getCPtr(arg0), Vector3d.getCPtr(arg1)), true);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public static Xform frame(Point3d origin, Vector3d x_axis, Vector3d y_axis, Vector3d z_axis) {
      Xform ret = new Xform(geoPINVOKE.Xform_frame(Point3d.getCPtr(origin), Vector3d.getCPtr(x_axis), Vector3d.getCPtr(y_axis), Vector3d.getCPtr(z_axis)), true);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Rotation comes in two forms: one takes the sine and cosine directly, the other takes an
    /// angle. Each form has a 2D variant with a Point2d center and a 3D variant with a center and
    /// an axis.
    /// </summary>
    public static Xform rotation(double sin_angle, double cos_angle, Point2d center) {
      Xform ret = new Xform(geoPINVOKE.Xform_rotation__SWIG_0(sin_angle, cos_angle, Point2d.getCPtr(center)), true);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public static Xform rotation(double sin_angle, double cos_angle, Point3d center, Vector3d axis) {
      Xform ret = new Xform(geoPINVOKE.Xform_rotation__SWIG_1(sin_angle, cos_angle, Point3d.getCPtr(center), Vector3d.getCPtr(axis)), true);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public static Xform rotation(double angle_rad, Point2d center) {
      Xform ret = new Xform(geoPINVOKE.Xform_rotation__SWIG_2(angle_rad, Point2d.getCPtr(center)), true);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public static Xform rotation(double angle_rad, Point3d center, Vector3d axis) {
      Xform ret = new Xform(geoPINVOKE.Xform_rotation__SWIG_3(angle_rad, Point3d.getCPtr(center), Vector3d.getCPtr(axis)), true);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public bool isIdentity(double tolerance) {
      bool ret = geoPINVOKE.Xform_isIdentity__SWIG_0(swigCPtr, tolerance);
      return ret;
    }

    public bool isIdentity() {
      // The parameterless overload calls a separate native entry point instead of passing a
      // tolerance from here, so the tolerance it uses is decided on the native side.
      bool ret = geoPINVOKE.Xform_isIdentity__SWIG_1(swigCPtr);
      return ret;
    }

    public Point3d origin() {
      // The origin and axis accessors wrap each native result with ownership true, so every call
      // yields a new object that the caller should dispose.
      Point3d ret = new Point3d(geoPINVOKE.Xform_origin(swigCPtr), true);
      return ret;
    }

    public Vector3d x_axis() {
      Vector3d ret = new Vector3d(geoPINVOKE.Xform_x_axis(swigCPtr), true);
      return ret;
    }

    public Vector3d y_axis() {
      Vector3d ret = new Vector3d(geoPINVOKE.Xform_y_axis(swigCPtr), true);
      return ret;
    }

    public Vector3d z_axis() {
      Vector3d ret = new Vector3d(geoPINVOKE.Xform_z_axis(swigCPtr), true);
      return ret;
    }

    public Xform scale(double arg0) {
      // The result is wrapped without ownership, so disposing it frees nothing; its pointer stays
      // valid only as long as the native memory it refers to, which this wrapper does not manage.
      Xform ret = new Xform(geoPINVOKE.Xform_scale__SWIG_0(swigCPtr, arg0), false);
      return ret;
    }

    public Xform scale(Vector2d arg0) {
      Xform ret = new Xform(geoPINVOKE.Xform_scale__SWIG_1(swigCPtr, Vector2d.getCPtr(arg0)), false);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public Xform scale(Vector3d arg0) {
      Xform ret = new Xform(geoPINVOKE.Xform_scale__SWIG_2(swigCPtr, Vector3d.getCPtr(arg0)), false);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public Xform scale(Point2d arg0, Vector2d arg1) {
      Xform ret = new Xform(geoPINVOKE.Xform_scale__SWIG_3(swigCPtr, Point2d.getCPtr(arg0), Vector2d.getCPtr(arg1)), false);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public Xform scale(Point3d arg0, Vector3d arg1) {
      Xform ret = new Xform(geoPINVOKE.Xform_scale__SWIG_4(swigCPtr, Point3d.getCPtr(arg0), Vector3d.getCPtr(arg1)), false);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public Xform translate(double dx, double dy, double dz) {
      // Like scale, translate returns a non-owning wrapper; the overloads that take only doubles
      // skip the pending-exception check because no wrapper arguments are passed.
      Xform ret = new Xform(geoPINVOKE.Xform_translate__SWIG_0(swigCPtr, dx, dy, dz), false);
      return ret;
    }

    public Xform translate(double dx, double dy) {
      Xform ret = new Xform(geoPINVOKE.Xform_translate__SWIG_1(swigCPtr, dx, dy), false);
      return ret;
    }

    public Xform translate(Vector2d arg0) {
      Xform ret = new Xform(geoPINVOKE.Xform_translate__SWIG_2(swigCPtr, Vector2d.getCPtr(arg0)), false);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public Xform translate(Vector3d arg0) {
      Xform ret = new Xform(geoPINVOKE.Xform_translate__SWIG_3(swigCPtr, Vector3d.getCPtr(arg0)), false);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public Xform rotate(double sin_angle, double cos_angle, Point2d center) {
      // rotate follows the same non-owning pattern as scale and translate, with sine and cosine
      // and angle variants in 2D and 3D.
      Xform ret = new Xform(geoPINVOKE.Xform_rotate__SWIG_0(swigCPtr, sin_angle, cos_angle, Point2d.getCPtr(center)), false);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public Xform rotate(double sin_angle, double cos_angle, Point3d center, Vector3d axis) {
      Xform ret = new Xform(geoPINVOKE.Xform_rotate__SWIG_1(swigCPtr, sin_angle, cos_angle, Point3d.getCPtr(center), Vector3d.getCPtr(axis)), false);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public Xform rotate(double angle_rad, Point2d center) {
      Xform ret = new Xform(geoPINVOKE.Xform_rotate__SWIG_2(swigCPtr, angle_rad, Point2d.getCPtr(center)), false);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public Xform rotate(double angle_rad, Point3d center, Vector3d axis) {
      Xform ret = new Xform(geoPINVOKE.Xform_rotate__SWIG_3(swigCPtr, angle_rad, Point3d.getCPtr(center), Vector3d.getCPtr(axis)), false);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public bool invert(SWIGTYPE_p_double pivot) {
      // invert reports its outcome as a bool and returns no new object, whereas inverse returns a
      // separate wrapper.
      bool ret = geoPINVOKE.Xform_invert__SWIG_0(swigCPtr, SWIGTYPE_p_double.getCPtr(pivot));
      return ret;
    }

    public bool invert() {
      bool ret = geoPINVOKE.Xform_invert__SWIG_1(swigCPtr);
      return ret;
    }

    public Xform inverse(SWIGTYPE_p_double pivot) {
      // Unlike scale, translate and rotate, the result is owned, so the caller must dispose it;
      // neither inverse overload checks for a pending exception.
      Xform ret = new Xform(geoPINVOKE.Xform_inverse__SWIG_0(swigCPtr, SWIGTYPE_p_double.getCPtr(pivot)), true);
      return ret;
    }

    public Xform inverse() {
      // Same ownership rule as the overload above, using the native entry point that takes no
      // pivot argument.
      Xform ret = new Xform(geoPINVOKE.Xform_inverse__SWIG_1(swigCPtr), true);
      return ret;
    }

  }

}
