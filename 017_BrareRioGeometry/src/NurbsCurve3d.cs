/*
 * Wraps a native NurbsCurve3d object as an IFCurve3d and offers three ways to use it. Instance
 * methods such as createNurbs, createNurbsByInterpolation and createFrom rebuild the current
 * native curve. Static factories return a new wrapper. Accessors read back the degree, knots and
 * control points. Data crosses either as flat double arrays with a stride and a count, or as
 * native vector wrappers. Ownership of returned curves depends on the factory: create returns an
 * owning wrapper, while createByInterpolation and convertFrom use cMemoryOwn false, so Dispose on
 * those does not delete the native curve.
 */
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Geometry
{
  public class NurbsCurve3d : IFCurve3d
  {
    /// <summary>
    /// Handle typed as the native NurbsCurve3d. The base holds a separately upcast handle, and the
    /// Dispose chain releases both.
    /// </summary>
    private global::System.Runtime.InteropServices.HandleRef swigCPtr;

    /// <summary>
    /// The cMemoryOwn value set here decides, at Dispose, whether delete_NurbsCurve3d runs.
    /// </summary>
    internal NurbsCurve3d(global::System.IntPtr cPtr, bool cMemoryOwn)
      : base(geoPINVOKE.NurbsCurve3d_SWIGUpcast(cPtr), cMemoryOwn)
    {
      swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
    }

    internal static global::System.Runtime.InteropServices.HandleRef getCPtr(NurbsCurve3d obj)
    {
      return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
    }

    /// <summary>
    /// When an undisposed wrapper is collected, it still goes through Dispose, so an owning wrapper
    /// frees its native curve then.
    /// </summary>
    ~NurbsCurve3d()
    {
      Dispose();
    }

    public override void Dispose()
    {
      lock(this)
      {
        if(swigCPtr.Handle != global::System.IntPtr.Zero)
        {
          // Clearing the flag before the delete means a second Dispose, whether explicit or from
          // the finalizer, finds nothing to delete.
          if(swigCMemOwn)
          {
            swigCMemOwn = false;
            geoPINVOKE.delete_NurbsCurve3d(swigCPtr);
          }
          swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
        }
        global::System.GC.SuppressFinalize(this);
        // Runs after this level is cleared, so the base can release the upcast handle it holds.
        base.Dispose();
      }
    }

    public override Curve3d.Type objectType() {
      Curve3d.Type ret = (Curve3d.Type)geoPINVOKE.NurbsCurve3d_objectType(swigCPtr);
      return ret;
    }

    public NurbsCurve3d() : this(geoPINVOKE.new_NurbsCurve3d(), true) {
    }

    /// <summary>
    /// Rebuilds this native curve from control points given as the flat array cpt, described by
    /// stride and ncpt. mode and degree pass through as plain ints.
    /// </summary>
    public bool createNurbs(int mode, int degree, double[] cpt, int stride, int ncpt) {
      bool ret = geoPINVOKE.NurbsCurve3d_createNurbs__SWIG_0(swigCPtr, mode, degree, cpt, stride, ncpt);
      return ret;
    }

    /// <summary>
    /// Same as the previous overload, but it also passes an explicit knot array knot with nk
    /// entries.
    /// </summary>
    public bool createNurbs(int mode, int degree, double[] cpt, int stride, int ncpt, double[] knot, int nk) {
      bool ret = geoPINVOKE.NurbsCurve3d_createNurbs__SWIG_1(swigCPtr, mode, degree, cpt, stride, ncpt, knot, nk);
      return ret;
    }

    /// <summary>
    /// In the interpolation overloads, pt holds npt points with stride pstride. Optional parameter
    /// values sparams (ns of them) may follow, and the later overloads add direction data dir
    /// described by dstride and ndir. Each overload calls its own native entry, so the set of
    /// arguments supplied selects the native variant.
    /// </summary>
    public bool createNurbsByInterpolation(int mode, double[] pt, int pstride, int npt, double[] sparams, int ns) {
      bool ret = geoPINVOKE.NurbsCurve3d_createNurbsByInterpolation__SWIG_0(swigCPtr, mode, pt, pstride, npt, sparams, ns);
      return ret;
    }

    public bool createNurbsByInterpolation(int mode, double[] pt, int pstride, int npt, double[] sparams) {
      bool ret = geoPINVOKE.NurbsCurve3d_createNurbsByInterpolation__SWIG_1(swigCPtr, mode, pt, pstride, npt, sparams);
      return ret;
    }

    public bool createNurbsByInterpolation(int mode, double[] pt, int pstride, int npt) {
      bool ret = geoPINVOKE.NurbsCurve3d_createNurbsByInterpolation__SWIG_2(swigCPtr, mode, pt, pstride, npt);
      return ret;
    }

    public bool createNurbsByInterpolation(int mode, double[] pt, int pstride, int npt, double[] dir, int dstride, int ndir, double[] sparams, int ns) {
      bool ret = geoPINVOKE.NurbsCurve3d_createNurbsByInterpolation__SWIG_3(swigCPtr, mode, pt, pstride, npt, dir, dstride, ndir, sparams, ns);
      return ret;
    }

    public bool createNurbsByInterpolation(int mode, double[] pt, int pstride, int npt, double[] dir, int dstride, int ndir, double[] sparams) {
      bool ret = geoPINVOKE.NurbsCurve3d_createNurbsByInterpolation__SWIG_4(swigCPtr, mode, pt, pstride, npt, dir, dstride, ndir, sparams);
      return ret;
    }

    public bool createNurbsByInterpolation(int mode, double[] pt, int pstride, int npt, double[] dir, int dstride, int ndir) {
      bool ret = geoPINVOKE.NurbsCurve3d_createNurbsByInterpolation__SWIG_5(swigCPtr, mode, pt, pstride, npt, dir, dstride, ndir);
      return ret;
    }

    /// <summary>
    /// Rebuilds this curve from another Curve3d passed by handle. A null arg0 becomes a zero
    /// handle, and native errors are rethrown.
    /// </summary>
    public bool createFrom(Curve3d arg0) {
      bool ret = geoPINVOKE.NurbsCurve3d_createFrom(swigCPtr, Curve3d.getCPtr(arg0));
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Degree and the two counts are read from the native curve on every call; the wrapper caches
    /// nothing.
    /// </summary>
    public int degree() {
      int ret = geoPINVOKE.NurbsCurve3d_degree(swigCPtr);
      return ret;
    }

    public int knotCount() {
      int ret = geoPINVOKE.NurbsCurve3d_knotCount(swigCPtr);
      return ret;
    }

    public int controlPointCount() {
      int ret = geoPINVOKE.NurbsCurve3d_controlPointCount(swigCPtr);
      return ret;
    }

    /// <summary>
    /// Returns a non-owning pointer to native doubles and writes the knot count into nknot. The
    /// pointer carries no length of its own, so nknot is its only bound, and disposing it does not
    /// free the knots.
    /// </summary>
    public SWIGTYPE_p_double getKnots(ref int nknot) {
      global::System.IntPtr cPtr = geoPINVOKE.NurbsCurve3d_getKnots__SWIG_0(swigCPtr, ref nknot);
      SWIGTYPE_p_double ret = (cPtr == global::System.IntPtr.Zero) ? null : new SWIGTYPE_p_double(cPtr, false);
      return ret;
    }

    /// <summary>
    /// Like getKnots, gives a non-owning pointer to native doubles, with the layout reported
    /// through stride and n_control_points.
    /// </summary>
    public SWIGTYPE_p_double getControlPoints(ref int stride, ref int n_control_points) {
      global::System.IntPtr cPtr = geoPINVOKE.NurbsCurve3d_getControlPoints(swigCPtr, ref stride, ref n_control_points);
      SWIGTYPE_p_double ret = (cPtr == global::System.IntPtr.Zero) ? null : new SWIGTYPE_p_double(cPtr, false);
      return ret;
    }

    /// <summary>
    /// Static counterpart of createNurbs. The wrapper owns the new curve, and a zero pointer gives
    /// null.
    /// </summary>
    public static NurbsCurve3d create(int mode, int degree, double[] cpt, int stride, int ncpt) {
      global::System.IntPtr cPtr = geoPINVOKE.NurbsCurve3d_create__SWIG_0(mode, degree, cpt, stride, ncpt);
      NurbsCurve3d ret = (cPtr == global::System.IntPtr.Zero) ? null : new NurbsCurve3d(cPtr, true);
      return ret;
    }

    public static NurbsCurve3d create(int mode, int degree, double[] cpt, int stride, int ncpt, double[] knot, int nk) {
      global::System.IntPtr cPtr = geoPINVOKE.NurbsCurve3d_create__SWIG_1(mode, degree, cpt, stride, ncpt, knot, nk);
      NurbsCurve3d ret = (cPtr == global::System.IntPtr.Zero) ? null : new NurbsCurve3d(cPtr, true);
      return ret;
    }

    /// <summary>
    /// Unlike create, the interpolating factories wrap their result with cMemoryOwn false, so
    /// disposing the returned curve does not delete the native one. A zero pointer gives null.
    /// </summary>
    public static NurbsCurve3d createByInterpolation(int mode, double[] pt, int pstride, int npt, double[] sparams, int ns) {
      global::System.IntPtr cPtr = geoPINVOKE.NurbsCurve3d_createByInterpolation__SWIG_0(mode, pt, pstride, npt, sparams, ns);
      NurbsCurve3d ret = (cPtr == global::System.IntPtr.Zero) ? null : new NurbsCurve3d(cPtr, false);
      return ret;
    }

    public static NurbsCurve3d createByInterpolation(int mode, double[] pt, int pstride, int npt, double[] sparams) {
      global::System.IntPtr cPtr = geoPINVOKE.NurbsCurve3d_createByInterpolation__SWIG_1(mode, pt, pstride, npt, sparams);
      NurbsCurve3d ret = (cPtr == global::System.IntPtr.Zero) ? null : new NurbsCurve3d(cPtr, false);
      return ret;
    }

    public static NurbsCurve3d createByInterpolation(int mode, double[] pt, int pstride, int npt) {
      global::System.IntPtr cPtr = geoPINVOKE.NurbsCurve3d_createByInterpolation__SWIG_2(mode, pt, pstride, npt);
      NurbsCurve3d ret = (cPtr == global::System.IntPtr.Zero) ? null : new NurbsCurve3d(cPtr, false);
      return ret;
    }

    public static NurbsCurve3d createByInterpolation(int mode, double[] pt, int pstride, int npt, double[] dir, int dstride, int ndir, double[] sparams, int ns) {
      global::System.IntPtr cPtr = geoPINVOKE.NurbsCurve3d_createByInterpolation__SWIG_3(mode, pt, pstride, npt, dir, dstride, ndir, sparams, ns);
      NurbsCurve3d ret = (cPtr == global::System.IntPtr.Zero) ? null : new NurbsCurve3d(cPtr, false);
      return ret;
    }

    public static NurbsCurve3d createByInterpolation(int mode, double[] pt, int pstride, int npt, double[] dir, int dstride, int ndir, double[] sparams) {
      global::System.IntPtr cPtr = geoPINVOKE.NurbsCurve3d_createByInterpolation__SWIG_4(mode, pt, pstride, npt, dir, dstride, ndir, sparams);
      NurbsCurve3d ret = (cPtr == global::System.IntPtr.Zero) ? null : new NurbsCurve3d(cPtr, false);
      return ret;
    }

    public static NurbsCurve3d createByInterpolation(int mode, double[] pt, int pstride, int npt, double[] dir, int dstride, int ndir) {
      global::System.IntPtr cPtr = geoPINVOKE.NurbsCurve3d_createByInterpolation__SWIG_5(mode, pt, pstride, npt, dir, dstride, ndir);
      NurbsCurve3d ret = (cPtr == global::System.IntPtr.Zero) ? null : new NurbsCurve3d(cPtr, false);
      return ret;
    }

    /// <summary>
    /// Vector-based overload: points and arg1 go as native vector handles, and a pending native
    /// exception is rethrown after wrapping.
    /// </summary>
    public static NurbsCurve3d createByInterpolation(Point3d_Vector points, double_Vector arg1) {
      global::System.IntPtr cPtr = geoPINVOKE.NurbsCurve3d_createByInterpolation__SWIG_6(Point3d_Vector.getCPtr(points), double_Vector.getCPtr(arg1));
      NurbsCurve3d ret = (cPtr == global::System.IntPtr.Zero) ? null : new NurbsCurve3d(cPtr, false);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Takes directions as a Vector3d_Vector in place of the double_Vector of the previous
    /// overload.
    /// </summary>
    public static NurbsCurve3d createByInterpolation(Point3d_Vector points, Vector3d_Vector directions) {
      global::System.IntPtr cPtr = geoPINVOKE.NurbsCurve3d_createByInterpolation__SWIG_7(Point3d_Vector.getCPtr(points), Vector3d_Vector.getCPtr(directions));
      NurbsCurve3d ret = (cPtr == global::System.IntPtr.Zero) ? null : new NurbsCurve3d(cPtr, false);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Converts cv into a new NurbsCurve3d wrapper. Like the interpolating factories, it does not
    /// own the result, and a null cv maps to a zero handle.
    /// </summary>
    public static NurbsCurve3d convertFrom(Curve3d cv) {
      global::System.IntPtr cPtr = geoPINVOKE.NurbsCurve3d_convertFrom(Curve3d.getCPtr(cv));
      NurbsCurve3d ret = (cPtr == global::System.IntPtr.Zero) ? null : new NurbsCurve3d(cPtr, false);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Unlike getControlPoints, returns an owning Point3d_Vector, so disposing it frees that
    /// vector; stride and n_control_points are passed by ref.
    /// </summary>
    public Point3d_Vector getControlPointsVector(ref int stride, ref int n_control_points) {
      Point3d_Vector ret = new Point3d_Vector(geoPINVOKE.NurbsCurve3d_getControlPointsVector(swigCPtr, ref stride, ref n_control_points), true);
      return ret;
    }

    /// <summary>
    /// This overload takes a caller-supplied double array, marshalled to the native call, together
    /// with nknot by ref, and returns nothing.
    /// </summary>
    public void getKnots(ref int nknot, double[] knots) {
      geoPINVOKE.NurbsCurve3d_getKnots__SWIG_1(swigCPtr, ref nknot, knots);
    }

    /// <summary>
    /// Returns an owning Point3d_value_vector, with stride and n_control_points passed by ref as in
    /// the other control-point readers.
    /// </summary>
    public Point3d_value_vector getControlPointsAndWeights(ref int stride, ref int n_control_points) {
      Point3d_value_vector ret = new Point3d_value_vector(geoPINVOKE.NurbsCurve3d_getControlPointsAndWeights(swigCPtr, ref stride, ref n_control_points), true);
      return ret;
    }

  }
}
