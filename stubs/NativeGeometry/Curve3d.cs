// Stand-in for the maker's native geometry library (BrareRio.Geometry.Curve3d, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A space curve.
  /// </summary>
  public class Curve3d : IDisposable
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal Curve3d(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(Curve3d obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~Curve3d()
    {
      Dispose();
    }

    public virtual void Dispose()
    {
      lock (this)
      {
        NativeHeap.Release(ref swigCPtr, ref swigCMemOwn);
        GC.SuppressFinalize(this);
      }
    }

    public enum Type
    {
      Curve,
      Line,
      Poly,
      Nurbs,
      Secondary,
      Alignment
    }

    /// <summary>Parameter: s as it is, within domain(). Normalized: s in [0, 1] over domain().</summary>
    public enum EvaluationMode
    {
      Parameter,
      Normalized
    }

    private NCurve3d N => NativeHeap.Get<NCurve3d>(swigCPtr);

    public virtual Curve3d.Type objectType() => (Curve3d.Type)N.Type;

    /// <summary>A copy; a deep copy also copies the segments or master curves it refers to.</summary>
    public virtual Curve3d duplicate(bool deep_copy) => new Curve3d(NativeHeap.Alloc(N.Duplicate(deep_copy)), true);

    public virtual Curve3d duplicate() => duplicate(true);

    public virtual Interval domain() => new Interval(NativeHeap.Alloc(N.Domain), true);

    /// <summary>Writes the point and the first derivative at s into v and dv; false outside the domain.</summary>
    public virtual bool eval(double s, Point3d v, Vector3d dv, Curve3d.EvaluationMode mode) =>
      N.Eval(s, (int)mode, NativeHeap.GetOrNull<V3>(Point3d.getCPtr(v)), NativeHeap.GetOrNull<V3>(Vector3d.getCPtr(dv)));

    public virtual bool eval(double s, Point3d v, Vector3d dv) => eval(s, v, dv, EvaluationMode.Parameter);

    /// <summary>Writes the local frame at s into ta: origin on the curve, X along the tangent, Z towards the local Z.</summary>
    public virtual bool eval(double s, Xform ta, Curve3d.EvaluationMode mode) => N.EvalFrame(s, (int)mode, NativeHeap.GetOrNull<NXform>(Xform.getCPtr(ta)));

    public virtual bool eval(double s, Xform ta) => eval(s, ta, EvaluationMode.Parameter);

    public virtual Point3d startPoint() => new Point3d(NativeHeap.Alloc(N.StartPoint), true);

    public virtual Point3d endPoint() => new Point3d(NativeHeap.Alloc(N.EndPoint), true);

    public virtual bool reverse() => N.Reverse();

    public virtual BoundingBox extents() => new BoundingBox(NativeHeap.Alloc(N.Extents()), true);

    public virtual void transform(Xform arg0) => N.Transform(NativeHeap.Get<NXform>(Xform.getCPtr(arg0)));
  }
}
