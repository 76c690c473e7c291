/*
 * Wraps a native two-dimensional line so managed code can use it as a Curve2d. Each public member
 * forwards to a geoPINVOKE entry point with the native handle, and any native pointer it returns
 * is wrapped in a managed object. An instance keeps two handles: the upcast one given to the
 * Curve2d base and its own in swigCPtr. Dispose clears its own handle first and then calls
 * base.Dispose to release the other. Calls that can raise native errors check SWIGPendingException
 * afterwards and rethrow the error in managed code.
 */
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Geometry
{
  public class Line2d : Curve2d
  {
    /// <summary>
    /// Handle to the native Line2d, separate from the base's upcast handle. HandleRef keeps this
    /// wrapper reachable until each native call returns, so the finalizer cannot free the object
    /// during a call. It becomes IntPtr.Zero after Dispose.
    /// </summary>
    private global::System.Runtime.InteropServices.HandleRef swigCPtr;

    /// <summary>
    /// The pointer is converted with Line2d_SWIGUpcast before it reaches the base, while swigCPtr
    /// keeps the original for Line2d calls. cMemoryOwn decides whether Dispose deletes the native
    /// object.
    /// </summary>
    internal Line2d(global::System.IntPtr cPtr, bool cMemoryOwn)
      : base(geoPINVOKE.Line2d_SWIGUpcast(cPtr), cMemoryOwn)
    {
      swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
    }

    /// <summary>
    /// Gives the raw handle for native calls; a null obj maps to a zero handle instead of throwing.
    /// </summary>
    internal static global::System.Runtime.InteropServices.HandleRef getCPtr(Line2d obj)
    {
      return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
    }

    /// <summary>
    /// The finalizer takes the same Dispose path, so an owning wrapper that was never disposed
    /// still frees its native line when collected.
    /// </summary>
    ~Line2d()
    {
      Dispose();
    }

    public override void Dispose()
    {
      // The lock keeps two Dispose calls, for example one from user code and one from the
      // finalizer, from running this block at the same time.
      lock(this)
      {
        if(swigCPtr.Handle != global::System.IntPtr.Zero)
        {
          if(swigCMemOwn)
          {
            // The flag is cleared before the delete, so a second Dispose cannot delete the same
            // native object again.
            swigCMemOwn = false;
            geoPINVOKE.delete_Line2d(swigCPtr);
          }
          // Zeroing the handle makes later calls skip this block. Non-owning wrappers also reach
          // this line, so they drop the pointer without deleting it.
          swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
        }
        global::System.GC.SuppressFinalize(this);
        // Lets Curve2d release its upcast handle; this runs even when this level's handle was
        // already zero.
        base.Dispose();
      }
    }

    public override Curve2d.Type type() {
      Curve2d.Type ret = (Curve2d.Type)geoPINVOKE.Line2d_type(swigCPtr);
      return ret;
    }

    public Line2d() : this(geoPINVOKE.new_Line2d__SWIG_0(), true) {
    }

    /// <summary>
    /// The native side copies o and this wrapper owns the copy. A null o becomes a zero handle, and
    /// a pending native exception is rethrown here.
    /// </summary>
    public Line2d(Line2d o) : this(geoPINVOKE.new_Line2d__SWIG_1(Line2d.getCPtr(o)), true) {
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    }

    public Line2d(Point2d pa, Point2d pe) : this(geoPINVOKE.new_Line2d__SWIG_2(Point2d.getCPtr(pa), Point2d.getCPtr(pe)), true) {
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    }

    public override Curve2d duplicate() {
      global::System.IntPtr cPtr = geoPINVOKE.Line2d_duplicate(swigCPtr);
      // The copy is wrapped with cMemoryOwn false, so disposing the returned Line2d does not
      // delete the native copy. A zero pointer gives null.
      Line2d ret = (cPtr == global::System.IntPtr.Zero) ? null : new Line2d(cPtr, false);
      return ret;
    }

    public override Interval domain() {
      // Wraps the returned native Interval as owned, so disposing it frees that value.
      Interval ret = new Interval(geoPINVOKE.Line2d_domain(swigCPtr), true);
      return ret;
    }

    public override double length() {
      double ret = geoPINVOKE.Line2d_length(swigCPtr);
      return ret;
    }

    /// <summary>
    /// v and dv go in as native handles rather than being returned, so the caller must supply both
    /// objects. mode crosses as its int value, and the bool is the native result.
    /// </summary>
    public override bool eval(double s, Point2d v, Vector2d dv, Curve2d.EvaluationMode mode) {
      bool ret = geoPINVOKE.Line2d_eval__SWIG_0(swigCPtr, s, Point2d.getCPtr(v), Vector2d.getCPtr(dv), (int)mode);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool eval(double s, Point2d v, Vector2d dv) {
      bool ret = geoPINVOKE.Line2d_eval__SWIG_1(swigCPtr, s, Point2d.getCPtr(v), Vector2d.getCPtr(dv));
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// s and dist are native double pointers wrapped as SWIGTYPE_p_double, which lets the native
    /// call write through them.
    /// </summary>
    public override bool nearest(Point2d p, SWIGTYPE_p_double s, SWIGTYPE_p_double dist, Curve2d.EvaluationMode mode) {
      bool ret = geoPINVOKE.Line2d_nearest__SWIG_0(swigCPtr, Point2d.getCPtr(p), SWIGTYPE_p_double.getCPtr(s), SWIGTYPE_p_double.getCPtr(dist), (int)mode);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool nearest(Point2d p, SWIGTYPE_p_double s, SWIGTYPE_p_double dist) {
      bool ret = geoPINVOKE.Line2d_nearest__SWIG_1(swigCPtr, Point2d.getCPtr(p), SWIGTYPE_p_double.getCPtr(s), SWIGTYPE_p_double.getCPtr(dist));
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override Point2d startPoint() {
      // Each point and vector getter wraps its native result with cMemoryOwn true, so the caller
      // owns and disposes it.
      Point2d ret = new Point2d(geoPINVOKE.Line2d_startPoint(swigCPtr), true);
      return ret;
    }

    public override Point2d endPoint() {
      Point2d ret = new Point2d(geoPINVOKE.Line2d_endPoint(swigCPtr), true);
      return ret;
    }

    public override Vector2d directionAtStart() {
      Vector2d ret = new Vector2d(geoPINVOKE.Line2d_directionAtStart(swigCPtr), true);
      return ret;
    }

    public override Vector2d directionAtEnd() {
      Vector2d ret = new Vector2d(geoPINVOKE.Line2d_directionAtEnd(swigCPtr), true);
      return ret;
    }

    /// <summary>
    /// Changes this native line in place; an error recorded by the native side is rethrown.
    /// </summary>
    public override void transform(Xform arg0) {
      geoPINVOKE.Line2d_transform(swigCPtr, Xform.getCPtr(arg0));
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// The four getPolygonalApproximation overloads differ only in whether range and max_tol are
    /// passed. points goes in by native handle and is not returned.
    /// </summary>
    public override bool getPolygonalApproximation(Point2d_Vector points, double max_tol) {
      bool ret = geoPINVOKE.Line2d_getPolygonalApproximation__SWIG_0(swigCPtr, Point2d_Vector.getCPtr(points), max_tol);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool getPolygonalApproximation(Point2d_Vector points) {
      bool ret = geoPINVOKE.Line2d_getPolygonalApproximation__SWIG_1(swigCPtr, Point2d_Vector.getCPtr(points));
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool getPolygonalApproximation(Point2d_Vector points, Interval range, double max_tol) {
      bool ret = geoPINVOKE.Line2d_getPolygonalApproximation__SWIG_2(swigCPtr, Point2d_Vector.getCPtr(points), Interval.getCPtr(range), max_tol);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool getPolygonalApproximation(Point2d_Vector points, Interval range) {
      bool ret = geoPINVOKE.Line2d_getPolygonalApproximation__SWIG_3(swigCPtr, Point2d_Vector.getCPtr(points), Interval.getCPtr(range));
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Unlike duplicate, this wrapper owns the new line. A zero pointer gives null, but a pending
    /// native exception is still checked after that and rethrown.
    /// </summary>
    public static Line2d create(Point2d a, Point2d b) {
      global::System.IntPtr cPtr = geoPINVOKE.Line2d_create(Point2d.getCPtr(a), Point2d.getCPtr(b));
      Line2d ret = (cPtr == global::System.IntPtr.Zero) ? null : new Line2d(cPtr, true);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

  }
}
