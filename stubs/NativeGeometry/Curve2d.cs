// Stand-in for the maker's native geometry library (BrareRio.Geometry.Curve2d, a SWIG proxy): not the maker's code, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// A plane curve parametrised by its arc length.
  /// </summary>
  public class Curve2d : IDisposable
  {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal Curve2d(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(Curve2d obj)
    {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~Curve2d()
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
      Line,
      Arc
    }

    /// <summary>Parameter: s as it is, within domain(). Normalized: s in [0, 1] over domain().</summary>
    public enum EvaluationMode
    {
      Parameter,
      Normalized
    }

    private NCurve2d N => NativeHeap.Get<NCurve2d>(swigCPtr);

    public virtual Curve2d.Type type() => (Curve2d.Type)N.Type;

    public virtual Curve2d duplicate() => new Curve2d(NativeHeap.Alloc(N.Duplicate()), true);

    public virtual Interval domain() => new Interval(NativeHeap.Alloc(N.Domain), true);

    public virtual double length() => N.Length;

    /// <summary>Writes the point and the first derivative at s into v and dv; false outside the domain.</summary>
    public virtual bool eval(double s, Point2d v, Vector2d dv, Curve2d.EvaluationMode mode) =>
      N.Eval(s, (int)mode, NativeHeap.GetOrNull<V2>(Point2d.getCPtr(v)), NativeHeap.GetOrNull<V2>(Vector2d.getCPtr(dv)));

    public virtual bool eval(double s, Point2d v, Vector2d dv) => eval(s, v, dv, EvaluationMode.Parameter);

    /// <summary>Writes the parameter of the closest curve point and the distance to it.</summary>
    public virtual bool nearest(Point2d p, SWIGTYPE_p_double s, SWIGTYPE_p_double dist, Curve2d.EvaluationMode mode)
    {
      var c = N;
      if (!c.Nearest(NativeHeap.Get<V2>(Point2d.getCPtr(p)), out double ps, out double d))
        return false;
      if (mode == EvaluationMode.Normalized)
        ps = c.Domain.Length > 0 ? (ps - c.Domain.t0) / c.Domain.Length : 0;
      var sb = NativeHeap.GetOrNull<double[]>(SWIGTYPE_p_double.getCPtr(s));
      var db = NativeHeap.GetOrNull<double[]>(SWIGTYPE_p_double.getCPtr(dist));
      if (sb != null) sb[0] = ps;
      if (db != null) db[0] = d;
      return true;
    }

    public virtual bool nearest(Point2d p, SWIGTYPE_p_double s, SWIGTYPE_p_double dist) => nearest(p, s, dist, EvaluationMode.Parameter);

    public virtual Point2d startPoint() => new Point2d(NativeHeap.Alloc(N.StartPoint), true);

    public virtual Point2d endPoint() => new Point2d(NativeHeap.Alloc(N.EndPoint), true);

    public virtual Vector2d directionAtStart() => new Vector2d(NativeHeap.Alloc(N.DirectionAtStart), true);

    public virtual Vector2d directionAtEnd() => new Vector2d(NativeHeap.Alloc(N.DirectionAtEnd), true);

    public virtual void transform(Xform arg0) => N.Transform(NativeHeap.Get<NXform>(Xform.getCPtr(arg0)));

    /// <summary>Fills points with a polygon that stays within max_tol of the curve (default 0.001).</summary>
    public virtual bool getPolygonalApproximation(Point2d_Vector points, double max_tol) => getPolygonalApproximation(points, null, max_tol);

    public virtual bool getPolygonalApproximation(Point2d_Vector points) => getPolygonalApproximation(points, null, NCurve2d.DefaultTolerance);

    public virtual bool getPolygonalApproximation(Point2d_Vector points, Interval range, double max_tol)
    {
      var list = NativeHeap.Get<List<object>>(Point2d_Vector.getCPtr(points));
      var pts = new List<V2>();
      if (!N.Polygon(pts, NativeHeap.GetOrNull<NInterval>(Interval.getCPtr(range)), max_tol))
        return false;
      list.Clear();
      list.AddRange(pts);
      return true;
    }

    public virtual bool getPolygonalApproximation(Point2d_Vector points, Interval range) => getPolygonalApproximation(points, range, NCurve2d.DefaultTolerance);
  }
}
