/*
 * Wraps a native three-dimensional line as an IFCurve3d, with the upcast pointer given to the base
 * and swigCPtr holding the Line3d one. Dispose releases this level and then calls base.Dispose. A
 * line is built either with the default constructor followed by createLine on that instance, or in
 * one step with the static create.
 */
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Geometry
{
  public class Line3d : IFCurve3d
  {
    private global::System.Runtime.InteropServices.HandleRef swigCPtr;

    /// <summary>
    /// Converts the pointer with Line3d_SWIGUpcast for the IFCurve3d base and keeps the original
    /// for Line3d calls.
    /// </summary>
    internal Line3d(global::System.IntPtr cPtr, bool cMemoryOwn)
      : base(geoPINVOKE.Line3d_SWIGUpcast(cPtr), cMemoryOwn)
    {
      swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
    }

    internal static global::System.Runtime.InteropServices.HandleRef getCPtr(Line3d obj)
    {
      return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
    }

    ~Line3d()
    {
      Dispose();
    }

    public override void Dispose()
    {
      lock(this)
      {
        if(swigCPtr.Handle != global::System.IntPtr.Zero)
        {
          // Only an owning wrapper deletes. The flag is cleared first, so a repeated Dispose skips
          // the delete.
          if(swigCMemOwn)
          {
            swigCMemOwn = false;
            geoPINVOKE.delete_Line3d(swigCPtr);
          }
          swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
        }
        global::System.GC.SuppressFinalize(this);
        base.Dispose();
      }
    }

    public override Curve3d.Type objectType() {
      Curve3d.Type ret = (Curve3d.Type)geoPINVOKE.Line3d_objectType(swigCPtr);
      return ret;
    }

    public Line3d() : this(geoPINVOKE.new_Line3d(), true) {
    }

    /// <summary>
    /// Rebuilds this existing native line from pa and pe, passing s_start along. The bool is the
    /// native result, and native errors are rethrown as exceptions.
    /// </summary>
    public bool createLine(Point3d pa, Point3d pe, double s_start) {
      bool ret = geoPINVOKE.Line3d_createLine__SWIG_0(swigCPtr, Point3d.getCPtr(pa), Point3d.getCPtr(pe), s_start);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public bool createLine(Point3d pa, Point3d pe) {
      bool ret = geoPINVOKE.Line3d_createLine__SWIG_1(swigCPtr, Point3d.getCPtr(pa), Point3d.getCPtr(pe));
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public static Line3d create(Point3d pa, Point3d pe) {
      global::System.IntPtr cPtr = geoPINVOKE.Line3d_create(Point3d.getCPtr(pa), Point3d.getCPtr(pe));
      // The returned Line3d owns its native line; null comes back when the native call returns a
      // zero pointer.
      Line3d ret = (cPtr == global::System.IntPtr.Zero) ? null : new Line3d(cPtr, true);
      if (geoPINVOKE.SWIGPendingException.Pending) throw geoPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

  }
}
