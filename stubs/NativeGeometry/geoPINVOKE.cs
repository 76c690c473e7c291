// Stand-in for the maker's native geometry library (its entry points, geoPINVOKE): not the maker's code, written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BrareRio.Geometry.Native;

namespace BrareRio.Geometry
{
  /// <summary>
  /// The entry points the proxies call. A pointer is a handle of NativeHeap; "new" and value
  /// results hand out a fresh object, borrowed results the object itself. Errors inside an entry
  /// point are kept as the pending exception, which the proxy rethrows after the call.
  /// </summary>
  internal static class geoPINVOKE
  {
    public static class SWIGPendingException
    {
      [ThreadStatic] private static Exception _pending;

      public static bool Pending => _pending != null;

      /// <summary>
      /// When an exception is already pending, this stub silently drops the new one and keeps the
      /// first; SWIG's own Set throws an ApplicationException that wraps the new exception and
      /// names the earlier one.
      /// </summary>
      public static void Set(Exception e) { if (_pending == null) _pending = e; }

      public static Exception Retrieve()
      {
        var e = _pending;
        _pending = null;
        return e;
      }
    }

    #region helpers
    private static T G<T>(HandleRef h) where T : class => NativeHeap.Get<T>(h);
    private static T O<T>(HandleRef h) where T : class => NativeHeap.GetOrNull<T>(h);
    private static IntPtr A(object o) => NativeHeap.Alloc(o);

    private static T Try<T>(Func<T> f)
    {
      try { return f(); }
      catch (Exception e) { SWIGPendingException.Set(e); return default(T); }
    }

    private static void Try(Action f)
    {
      try { f(); }
      catch (Exception e) { SWIGPendingException.Set(e); }
    }

    private static List<object> L(HandleRef h) => G<List<object>>(h);
    private static IntPtr NewList<T>(IEnumerable<T> items) => A(items.Cast<object>().ToList());

    private static List<V3> Points(double[] pt, int stride, int n)
    {
      if (pt == null || n < 0 || stride < 3 || pt.Length < stride * (n - 1) + 3) throw new ArgumentException("point array shorter than stride * count");
      return Enumerable.Range(0, n).Select(i => new V3(pt[i * stride], pt[i * stride + 1], pt[i * stride + 2])).ToList();
    }
    #endregion

    #region Curve2d shared
    private static bool C2Eval(HandleRef c, double s, HandleRef v, HandleRef dv, int mode) =>
      Try(() => G<NCurve2d>(c).Eval(s, mode, O<V2>(v), O<V2>(dv)));

    private static bool C2Nearest(HandleRef c, HandleRef p, HandleRef s, HandleRef dist, int mode) => Try(() =>
    {
      var cv = G<NCurve2d>(c);
      if (!cv.Nearest(G<V2>(p), out double ps, out double d)) return false;
      if (mode == 1) ps = cv.Domain.Length > 0 ? (ps - cv.Domain.t0) / cv.Domain.Length : 0;
      var sb = O<double[]>(s); var db = O<double[]>(dist);
      if (sb != null) sb[0] = ps;
      if (db != null) db[0] = d;
      return true;
    });

    private static bool C2Poly(HandleRef c, HandleRef points, HandleRef range, double tol) => Try(() =>
    {
      var pts = new List<V2>();
      if (!G<NCurve2d>(c).Polygon(pts, O<NInterval>(range), tol)) return false;
      var list = L(points);
      list.Clear();
      list.AddRange(pts);
      return true;
    });
    #endregion

    #region Line2d
    public static IntPtr Line2d_SWIGUpcast(IntPtr p) => p;
    public static void delete_Line2d(HandleRef h) => NativeHeap.Free(h);
    public static int Line2d_type(HandleRef h) => G<NLine2d>(h).Type;
    public static IntPtr new_Line2d__SWIG_0() => A(new NLine2d());
    public static IntPtr new_Line2d__SWIG_1(HandleRef o) => Try(() => A(G<NLine2d>(o).Duplicate()));
    public static IntPtr new_Line2d__SWIG_2(HandleRef a, HandleRef b) => Try(() => A(new NLine2d(G<V2>(a), G<V2>(b))));
    public static IntPtr Line2d_duplicate(HandleRef h) => A(G<NLine2d>(h).Duplicate());
    public static IntPtr Line2d_domain(HandleRef h) => A(G<NLine2d>(h).Domain);
    public static double Line2d_length(HandleRef h) => G<NLine2d>(h).Length;
    public static bool Line2d_eval__SWIG_0(HandleRef h, double s, HandleRef v, HandleRef dv, int mode) => C2Eval(h, s, v, dv, mode);
    public static bool Line2d_eval__SWIG_1(HandleRef h, double s, HandleRef v, HandleRef dv) => C2Eval(h, s, v, dv, 0);
    public static bool Line2d_nearest__SWIG_0(HandleRef h, HandleRef p, HandleRef s, HandleRef d, int mode) => C2Nearest(h, p, s, d, mode);
    public static bool Line2d_nearest__SWIG_1(HandleRef h, HandleRef p, HandleRef s, HandleRef d) => C2Nearest(h, p, s, d, 0);
    public static IntPtr Line2d_startPoint(HandleRef h) => A(G<NLine2d>(h).StartPoint);
    public static IntPtr Line2d_endPoint(HandleRef h) => A(G<NLine2d>(h).EndPoint);
    public static IntPtr Line2d_directionAtStart(HandleRef h) => A(G<NLine2d>(h).DirectionAtStart);
    public static IntPtr Line2d_directionAtEnd(HandleRef h) => A(G<NLine2d>(h).DirectionAtEnd);
    public static void Line2d_transform(HandleRef h, HandleRef x) => Try(() => G<NLine2d>(h).Transform(G<NXform>(x)));
    public static bool Line2d_getPolygonalApproximation__SWIG_0(HandleRef h, HandleRef p, double tol) => C2Poly(h, p, new HandleRef(null, IntPtr.Zero), tol);
    public static bool Line2d_getPolygonalApproximation__SWIG_1(HandleRef h, HandleRef p) => C2Poly(h, p, new HandleRef(null, IntPtr.Zero), NCurve2d.DefaultTolerance);
    public static bool Line2d_getPolygonalApproximation__SWIG_2(HandleRef h, HandleRef p, HandleRef r, double tol) => C2Poly(h, p, r, tol);
    public static bool Line2d_getPolygonalApproximation__SWIG_3(HandleRef h, HandleRef p, HandleRef r) => C2Poly(h, p, r, NCurve2d.DefaultTolerance);
    public static IntPtr Line2d_create(HandleRef a, HandleRef b) => Try(() => A(new NLine2d(G<V2>(a), G<V2>(b))));
    #endregion

    #region Arc2d
    public static IntPtr Arc2d_SWIGUpcast(IntPtr p) => p;
    public static void delete_Arc2d(HandleRef h) => NativeHeap.Free(h);
    public static int Arc2d_type(HandleRef h) => G<NArc2d>(h).Type;
    public static IntPtr new_Arc2d__SWIG_0() => A(new NArc2d());
    public static IntPtr new_Arc2d__SWIG_1(HandleRef o) => Try(() => A(G<NArc2d>(o).Copy()));
    public static IntPtr new_Arc2d__SWIG_2(HandleRef c, HandleRef s, HandleRef e) => Try(() => A(NArc2d.ByCenter(G<V2>(c), G<V2>(s), G<V2>(e))));
    public static IntPtr new_Arc2d__SWIG_3(HandleRef s, HandleRef d, double r, double a) => Try(() => A(NArc2d.ByStartDirection(G<V2>(s), G<V2>(d), r, a)));
    public static IntPtr new_Arc2d__SWIG_4(HandleRef s, HandleRef e, double r) => Try(() => A(NArc2d.ByStartEndRadius(G<V2>(s), G<V2>(e), r)));
    public static IntPtr Arc2d_duplicate(HandleRef h) => A(G<NArc2d>(h).Copy());
    public static IntPtr Arc2d_domain(HandleRef h) => A(G<NArc2d>(h).Domain);
    public static double Arc2d_length(HandleRef h) => G<NArc2d>(h).Length;
    public static bool Arc2d_eval__SWIG_0(HandleRef h, double s, HandleRef v, HandleRef dv, int mode) => C2Eval(h, s, v, dv, mode);
    public static bool Arc2d_eval__SWIG_1(HandleRef h, double s, HandleRef v, HandleRef dv) => C2Eval(h, s, v, dv, 0);
    public static bool Arc2d_nearest__SWIG_0(HandleRef h, HandleRef p, HandleRef s, HandleRef d, int mode) => C2Nearest(h, p, s, d, mode);
    public static bool Arc2d_nearest__SWIG_1(HandleRef h, HandleRef p, HandleRef s, HandleRef d) => C2Nearest(h, p, s, d, 0);
    public static IntPtr Arc2d_startPoint(HandleRef h) => A(G<NArc2d>(h).StartPoint);
    public static IntPtr Arc2d_endPoint(HandleRef h) => A(G<NArc2d>(h).EndPoint);
    public static IntPtr Arc2d_directionAtStart(HandleRef h) => A(G<NArc2d>(h).DirectionAtStart);
    public static IntPtr Arc2d_directionAtEnd(HandleRef h) => A(G<NArc2d>(h).DirectionAtEnd);
    public static void Arc2d_transform(HandleRef h, HandleRef x) => Try(() => G<NArc2d>(h).Transform(G<NXform>(x)));
    public static bool Arc2d_getPolygonalApproximation__SWIG_0(HandleRef h, HandleRef p, double tol) => C2Poly(h, p, new HandleRef(null, IntPtr.Zero), tol);
    public static bool Arc2d_getPolygonalApproximation__SWIG_1(HandleRef h, HandleRef p) => C2Poly(h, p, new HandleRef(null, IntPtr.Zero), NCurve2d.DefaultTolerance);
    public static bool Arc2d_getPolygonalApproximation__SWIG_2(HandleRef h, HandleRef p, HandleRef r, double tol) => C2Poly(h, p, r, tol);
    public static bool Arc2d_getPolygonalApproximation__SWIG_3(HandleRef h, HandleRef p, HandleRef r) => C2Poly(h, p, r, NCurve2d.DefaultTolerance);
    public static IntPtr Arc2d_center(HandleRef h) => A(G<NArc2d>(h).center);
    public static double Arc2d_radius(HandleRef h) => G<NArc2d>(h).radius;
    public static double Arc2d_start_angle(HandleRef h) => G<NArc2d>(h).a0;
    public static double Arc2d_end_angle(HandleRef h) => G<NArc2d>(h).EndAngle;
    public static IntPtr Arc2d_create__SWIG_0(HandleRef c, HandleRef s, HandleRef e) => Try(() => A(NArc2d.ByCenter(G<V2>(c), G<V2>(s), G<V2>(e))));
    public static IntPtr Arc2d_create__SWIG_1(HandleRef s, HandleRef d, double r, double a) => Try(() => A(NArc2d.ByStartDirection(G<V2>(s), G<V2>(d), r, a)));
    #endregion

    #region Line3d
    public static IntPtr Line3d_SWIGUpcast(IntPtr p) => p;
    public static void delete_Line3d(HandleRef h) => NativeHeap.Free(h);
    public static int Line3d_objectType(HandleRef h) => G<NLine3d>(h).Type;
    public static IntPtr new_Line3d() => A(new NLine3d());
    public static bool Line3d_createLine__SWIG_0(HandleRef h, HandleRef a, HandleRef b, double s0) => Try(() => G<NLine3d>(h).Create(G<V3>(a), G<V3>(b), s0));
    public static bool Line3d_createLine__SWIG_1(HandleRef h, HandleRef a, HandleRef b) => Try(() => G<NLine3d>(h).Create(G<V3>(a), G<V3>(b), 0));
    public static IntPtr Line3d_create(HandleRef a, HandleRef b) => Try(() => { var l = new NLine3d(); return l.Create(G<V3>(a), G<V3>(b), 0) ? A(l) : IntPtr.Zero; });
    #endregion

    #region PolyCurve3d
    public static IntPtr PolyCurve3d_SWIGUpcast(IntPtr p) => p;
    public static void delete_PolyCurve3d(HandleRef h) => NativeHeap.Free(h);
    public static int PolyCurve3d_objectType(HandleRef h) => G<NPolyCurve3d>(h).Type;
    public static IntPtr new_PolyCurve3d__SWIG_0(double s0) => A(new NPolyCurve3d { s0 = s0 });
    public static IntPtr new_PolyCurve3d__SWIG_1() => A(new NPolyCurve3d());
    public static IntPtr PolyCurve3d_duplicate__SWIG_0(HandleRef h, bool deep) => A(G<NPolyCurve3d>(h).Duplicate(deep));
    public static IntPtr PolyCurve3d_duplicate__SWIG_1(HandleRef h) => A(G<NPolyCurve3d>(h).Duplicate(true));
    public static void PolyCurve3d_setLocalZ(HandleRef h, HandleRef z) => Try(() => G<NPolyCurve3d>(h).localZ = G<V3>(z).Copy());
    public static void PolyCurve3d_setProperties(HandleRef h, int type, string name, HandleRef z) => Try(() =>
    {
      var p = G<NPolyCurve3d>(h);
      p.axisType = type; p.axisName = name; p.localZ = G<V3>(z).Copy();
    });
    public static void PolyCurve3d_clear(HandleRef h) => G<NPolyCurve3d>(h).curves.Clear();
    public static bool PolyCurve3d_empty(HandleRef h) => G<NPolyCurve3d>(h).curves.Count == 0;
    public static int PolyCurve3d_size(HandleRef h) => G<NPolyCurve3d>(h).curves.Count;
    public static int PolyCurve3d_nCurves(HandleRef h) => G<NPolyCurve3d>(h).curves.Count;
    public static IntPtr PolyCurve3d_at(HandleRef h, int i) { var c = G<NPolyCurve3d>(h).curves; return i >= 0 && i < c.Count ? A(c[i]) : IntPtr.Zero; }
    public static IntPtr PolyCurve3d_curve(HandleRef h, int i) => PolyCurve3d_at(h, i);
    public static IntPtr PolyCurve3d_domain__SWIG_0(HandleRef h) => A(G<NPolyCurve3d>(h).Domain);
    public static IntPtr PolyCurve3d_domain__SWIG_1(HandleRef h, int i) => A(G<NPolyCurve3d>(h).SegmentDomain(i));
    public static double PolyCurve3d_sParameter(HandleRef h, int i) => G<NPolyCurve3d>(h).SParameter(i);
    public static void PolyCurve3d_append(HandleRef h, HandleRef c) => G<NPolyCurve3d>(h).Append(O<NCurve3d>(c));
    public static void PolyCurve3d_push_front(HandleRef h, HandleRef c) { var cv = O<NCurve3d>(c); if (cv != null) G<NPolyCurve3d>(h).curves.Insert(0, cv); }
    public static void PolyCurve3d_push_back(HandleRef h, HandleRef c) { var cv = O<NCurve3d>(c); if (cv != null) G<NPolyCurve3d>(h).curves.Add(cv); }
    public static IntPtr PolyCurve3d_front(HandleRef h) => PolyCurve3d_at(h, 0);
    public static IntPtr PolyCurve3d_back(HandleRef h) => PolyCurve3d_at(h, G<NPolyCurve3d>(h).curves.Count - 1);
    public static IntPtr PolyCurve3d_pop_front(HandleRef h)
    {
      var c = G<NPolyCurve3d>(h).curves;
      if (c.Count == 0) return IntPtr.Zero;
      var f = c[0]; c.RemoveAt(0);
      return A(f);
    }
    public static IntPtr PolyCurve3d_pop_back(HandleRef h)
    {
      var c = G<NPolyCurve3d>(h).curves;
      if (c.Count == 0) return IntPtr.Zero;
      var b = c[c.Count - 1]; c.RemoveAt(c.Count - 1);
      return A(b);
    }
    public static bool PolyCurve3d_eval__SWIG_0(HandleRef h, double s, HandleRef v, HandleRef dv, int mode) => Try(() => G<NPolyCurve3d>(h).Eval(s, mode, O<V3>(v), O<V3>(dv)));
    public static bool PolyCurve3d_eval__SWIG_1(HandleRef h, double s, HandleRef v, HandleRef dv) => PolyCurve3d_eval__SWIG_0(h, s, v, dv, 0);
    public static bool PolyCurve3d_eval__SWIG_2(HandleRef h, double s, HandleRef ta, int mode) => Try(() => G<NPolyCurve3d>(h).EvalFrame(s, mode, O<NXform>(ta)));
    public static bool PolyCurve3d_eval__SWIG_3(HandleRef h, double s, HandleRef ta) => PolyCurve3d_eval__SWIG_2(h, s, ta, 0);
    public static IntPtr PolyCurve3d_startPoint(HandleRef h) => A(G<NPolyCurve3d>(h).StartPoint);
    public static IntPtr PolyCurve3d_endPoint(HandleRef h) => A(G<NPolyCurve3d>(h).EndPoint);
    public static bool PolyCurve3d_reverse(HandleRef h) => G<NPolyCurve3d>(h).Reverse();
    public static IntPtr PolyCurve3d_extents(HandleRef h) => A(G<NPolyCurve3d>(h).Extents());
    public static void PolyCurve3d_transform(HandleRef h, HandleRef x) => Try(() => G<NPolyCurve3d>(h).Transform(G<NXform>(x)));
    public static IntPtr PolyCurve3d_create__SWIG_0() => A(new NPolyCurve3d());
    public static IntPtr PolyCurve3d_create__SWIG_1(double s0) => A(new NPolyCurve3d { s0 = s0 });
    #endregion

    #region NurbsCurve3d
    public static IntPtr NurbsCurve3d_SWIGUpcast(IntPtr p) => p;
    public static void delete_NurbsCurve3d(HandleRef h) => NativeHeap.Free(h);
    public static int NurbsCurve3d_objectType(HandleRef h) => G<NNurbsCurve3d>(h).Type;
    public static IntPtr new_NurbsCurve3d() => A(new NNurbsCurve3d());

    public static bool NurbsCurve3d_createNurbs__SWIG_0(HandleRef h, int mode, int degree, double[] cpt, int stride, int ncpt) => G<NNurbsCurve3d>(h).Create(degree, cpt, stride, ncpt, null, 0);
    public static bool NurbsCurve3d_createNurbs__SWIG_1(HandleRef h, int mode, int degree, double[] cpt, int stride, int ncpt, double[] knot, int nk) => G<NNurbsCurve3d>(h).Create(degree, cpt, stride, ncpt, knot, nk);

    private static bool Interpolate(NNurbsCurve3d c, int mode, double[] pt, int pstride, int npt, double[] dir, int dstride, int ndir, double[] sparams, int ns)
    {
      try
      {
        var dirs = dir == null ? null : Points(dir, dstride, ndir);
        var prm = sparams?.Take(ns < 0 ? sparams.Length : Math.Min(ns, sparams.Length)).ToList();
        return c.Interpolate(mode, Points(pt, pstride, npt), dirs, prm);
      }
      catch (ArgumentException)
      {
        return false;
      }
    }

    public static bool NurbsCurve3d_createNurbsByInterpolation__SWIG_0(HandleRef h, int mode, double[] pt, int ps, int np, double[] sp, int ns) => Interpolate(G<NNurbsCurve3d>(h), mode, pt, ps, np, null, 0, 0, sp, ns);
    public static bool NurbsCurve3d_createNurbsByInterpolation__SWIG_1(HandleRef h, int mode, double[] pt, int ps, int np, double[] sp) => Interpolate(G<NNurbsCurve3d>(h), mode, pt, ps, np, null, 0, 0, sp, np);
    public static bool NurbsCurve3d_createNurbsByInterpolation__SWIG_2(HandleRef h, int mode, double[] pt, int ps, int np) => Interpolate(G<NNurbsCurve3d>(h), mode, pt, ps, np, null, 0, 0, null, 0);
    public static bool NurbsCurve3d_createNurbsByInterpolation__SWIG_3(HandleRef h, int mode, double[] pt, int ps, int np, double[] d, int ds, int nd, double[] sp, int ns) => Interpolate(G<NNurbsCurve3d>(h), mode, pt, ps, np, d, ds, nd, sp, ns);
    public static bool NurbsCurve3d_createNurbsByInterpolation__SWIG_4(HandleRef h, int mode, double[] pt, int ps, int np, double[] d, int ds, int nd, double[] sp) => Interpolate(G<NNurbsCurve3d>(h), mode, pt, ps, np, d, ds, nd, sp, np);
    public static bool NurbsCurve3d_createNurbsByInterpolation__SWIG_5(HandleRef h, int mode, double[] pt, int ps, int np, double[] d, int ds, int nd) => Interpolate(G<NNurbsCurve3d>(h), mode, pt, ps, np, d, ds, nd, null, 0);

    private static IntPtr NewInterpolated(int mode, double[] pt, int ps, int np, double[] d, int ds, int nd, double[] sp, int ns)
    {
      var c = new NNurbsCurve3d();
      return Interpolate(c, mode, pt, ps, np, d, ds, nd, sp, ns) ? A(c) : IntPtr.Zero;
    }

    public static IntPtr NurbsCurve3d_createByInterpolation__SWIG_0(int mode, double[] pt, int ps, int np, double[] sp, int ns) => NewInterpolated(mode, pt, ps, np, null, 0, 0, sp, ns);
    public static IntPtr NurbsCurve3d_createByInterpolation__SWIG_1(int mode, double[] pt, int ps, int np, double[] sp) => NewInterpolated(mode, pt, ps, np, null, 0, 0, sp, np);
    public static IntPtr NurbsCurve3d_createByInterpolation__SWIG_2(int mode, double[] pt, int ps, int np) => NewInterpolated(mode, pt, ps, np, null, 0, 0, null, 0);
    public static IntPtr NurbsCurve3d_createByInterpolation__SWIG_3(int mode, double[] pt, int ps, int np, double[] d, int ds, int nd, double[] sp, int ns) => NewInterpolated(mode, pt, ps, np, d, ds, nd, sp, ns);
    public static IntPtr NurbsCurve3d_createByInterpolation__SWIG_4(int mode, double[] pt, int ps, int np, double[] d, int ds, int nd, double[] sp) => NewInterpolated(mode, pt, ps, np, d, ds, nd, sp, np);
    public static IntPtr NurbsCurve3d_createByInterpolation__SWIG_5(int mode, double[] pt, int ps, int np, double[] d, int ds, int nd) => NewInterpolated(mode, pt, ps, np, d, ds, nd, null, 0);

    /// <summary>Through the points at the given parameters.</summary>
    public static IntPtr NurbsCurve3d_createByInterpolation__SWIG_6(HandleRef points, HandleRef prm) => Try(() =>
    {
      var c = new NNurbsCurve3d();
      return c.Interpolate(NNurbsCurve3d.UseParameters, L(points).Cast<V3>().ToList(), null, L(prm).Select(o => (double)o).ToList()) ? A(c) : IntPtr.Zero;
    });

    /// <summary>Through the points with the given tangent directions.</summary>
    public static IntPtr NurbsCurve3d_createByInterpolation__SWIG_7(HandleRef points, HandleRef dirs) => Try(() =>
    {
      var c = new NNurbsCurve3d();
      return c.Interpolate(0, L(points).Cast<V3>().ToList(), L(dirs).Cast<V3>().ToList(), null) ? A(c) : IntPtr.Zero;
    });

    public static bool NurbsCurve3d_createFrom(HandleRef h, HandleRef cv) => Try(() => G<NNurbsCurve3d>(h).ConvertFrom(O<NCurve3d>(cv)));
    public static int NurbsCurve3d_degree(HandleRef h) => G<NNurbsCurve3d>(h).degree;
    public static int NurbsCurve3d_knotCount(HandleRef h) => G<NNurbsCurve3d>(h).knots.Length;
    public static int NurbsCurve3d_controlPointCount(HandleRef h) => G<NNurbsCurve3d>(h).cp.Count;

    public static IntPtr NurbsCurve3d_getKnots__SWIG_0(HandleRef h, ref int nknot)
    {
      var c = G<NNurbsCurve3d>(h);
      nknot = c.knots.Length;
      return A(c.knots);
    }

    public static void NurbsCurve3d_getKnots__SWIG_1(HandleRef h, ref int nknot, double[] knots)
    {
      var k = G<NNurbsCurve3d>(h).knots;
      nknot = k.Length;
      Array.Copy(k, knots, Math.Min(k.Length, knots.Length));
    }

    public static IntPtr NurbsCurve3d_getControlPoints(HandleRef h, ref int stride, ref int n)
    {
      var c = G<NNurbsCurve3d>(h);
      n = c.cp.Count;
      return A(c.FlatControlPoints(out stride));
    }

    public static IntPtr NurbsCurve3d_create__SWIG_0(int mode, int degree, double[] cpt, int stride, int ncpt)
    {
      var c = new NNurbsCurve3d();
      return c.Create(degree, cpt, stride, ncpt, null, 0) ? A(c) : IntPtr.Zero;
    }

    public static IntPtr NurbsCurve3d_create__SWIG_1(int mode, int degree, double[] cpt, int stride, int ncpt, double[] knot, int nk)
    {
      var c = new NNurbsCurve3d();
      return c.Create(degree, cpt, stride, ncpt, knot, nk) ? A(c) : IntPtr.Zero;
    }

    public static IntPtr NurbsCurve3d_convertFrom(HandleRef cv) => Try(() =>
    {
      var c = new NNurbsCurve3d();
      return c.ConvertFrom(O<NCurve3d>(cv)) ? A(c) : IntPtr.Zero;
    });

    public static IntPtr NurbsCurve3d_getControlPointsVector(HandleRef h, ref int stride, ref int n)
    {
      var c = G<NNurbsCurve3d>(h);
      stride = 3; n = c.cp.Count;
      return NewList(c.cp.Select(p => p.Copy()));
    }

    public static IntPtr NurbsCurve3d_getControlPointsAndWeights(HandleRef h, ref int stride, ref int n)
    {
      var c = G<NNurbsCurve3d>(h);
      stride = 3; n = c.cp.Count;
      return NewList(c.cp.Select((p, i) => new NPoint3dValue { first = p.Copy(), second = c.w[i] }));
    }
    #endregion

    #region SecondaryCurve3d
    public static IntPtr SecondaryCurve3d_SWIGUpcast(IntPtr p) => p;
    public static void delete_SecondaryCurve3d(HandleRef h) => NativeHeap.Free(h);
    public static int SecondaryCurve3d_objectType(HandleRef h) => G<NSecondaryCurve3d>(h).Type;
    public static IntPtr new_SecondaryCurve3d() => A(new NSecondaryCurve3d());

    /// <summary>No CDB stands behind the stand-in: nothing is written.</summary>
    public static bool SecondaryCurve3d_writeCdb(HandleRef h, int icdb, int kwh, int kwl) => false;

    private static bool Secondary(NSecondaryCurve3d c, HandleRef master, char id, double y, double z, string yv, string zv)
    {
      var m = O<NCurve3d>(master);
      if (m == null) return false;
      c.master = m; c.geometry = null; c.id = id; c.yOffset = y; c.zOffset = z; c.yVariable = yv ?? ""; c.zVariable = zv ?? "";
      return true;
    }

    public static bool SecondaryCurve3d_createSecondary__SWIG_0(HandleRef h, HandleRef m, char id, double y, double z, string yv, string zv) => Try(() => Secondary(G<NSecondaryCurve3d>(h), m, id, y, z, yv, zv));
    public static bool SecondaryCurve3d_createSecondary__SWIG_1(HandleRef h, HandleRef m, char id, double y, double z, string yv) => Try(() => Secondary(G<NSecondaryCurve3d>(h), m, id, y, z, yv, ""));
    public static bool SecondaryCurve3d_createSecondary__SWIG_2(HandleRef h, HandleRef m, char id, double y, double z) => Try(() => Secondary(G<NSecondaryCurve3d>(h), m, id, y, z, "", ""));
    public static bool SecondaryCurve3d_connect(HandleRef h, HandleRef m, char id) => Try(() =>
    {
      var c = G<NSecondaryCurve3d>(h);
      var mc = O<NCurve3d>(m);
      if (mc == null) return false;
      c.master = mc; c.id = id;
      return true;
    });
    public static IntPtr SecondaryCurve3d_duplicate(HandleRef h, bool deep) => A(G<NSecondaryCurve3d>(h).Duplicate(deep));

    private static IntPtr NewSecondary(HandleRef m, char id, double y, double z, string yv, string zv)
    {
      var c = new NSecondaryCurve3d();
      return Secondary(c, m, id, y, z, yv, zv) ? A(c) : IntPtr.Zero;
    }

    public static IntPtr SecondaryCurve3d_create__SWIG_0(HandleRef m, char id, double y, double z, string yv, string zv) => Try(() => NewSecondary(m, id, y, z, yv, zv));
    public static IntPtr SecondaryCurve3d_create__SWIG_1(HandleRef m, char id, double y, double z, string yv) => Try(() => NewSecondary(m, id, y, z, yv, ""));
    public static IntPtr SecondaryCurve3d_create__SWIG_2(HandleRef m, char id, double y, double z) => Try(() => NewSecondary(m, id, y, z, "", ""));
    public static IntPtr SecondaryCurve3d_create__SWIG_3(HandleRef m, HandleRef geometry) => Try(() =>
    {
      var mc = O<NCurve3d>(m); var g = O<NCurve3d>(geometry);
      return mc == null || g == null ? IntPtr.Zero : A(new NSecondaryCurve3d { master = mc, geometry = g });
    });
    #endregion

    #region AlignmentCurve3d
    public static IntPtr AlignmentCurve3d_SWIGUpcast(IntPtr p) => p;
    public static void delete_AlignmentCurve3d(HandleRef h) => NativeHeap.Free(h);
    public static int AlignmentCurve3d_objectType(HandleRef h) => G<NAlignmentCurve3d>(h).Type;
    public static IntPtr new_AlignmentCurve3d() => A(new NAlignmentCurve3d());

    /// <summary>A record pointer refers to one record or to a vector of them; count records are taken.</summary>
    private static List<T> Records<T>(HandleRef h, int count) where T : class
    {
      var o = NativeHeap.Get(h.Handle);
      IEnumerable<T> all = o is T one ? new[] { one } : o is IEnumerable<T> many ? many : o is List<object> objs ? objs.Cast<T>() : Enumerable.Empty<T>();
      return (count < 0 ? all : all.Take(count)).ToList();
    }

    private static int Define(NAlignmentCurve3d c, HandleRef q, int natb, HandleRef v, int nvtb, int iachs)
    {
      c.plan = Records<NQuavotraRecord>(q, natb);
      c.vtb = Records<NVtbRecord>(v, nvtb);
      c.iachs = iachs;
      if (natb > c.plan.Count || nvtb > c.vtb.Count) return 8;
      return c.Build();
    }

    public static int AlignmentCurve3d_createAlignmentCurve__SWIG_0(HandleRef h, HandleRef q, int natb, HandleRef v, int nvtb, int iachs) => Define(G<NAlignmentCurve3d>(h), q, natb, v, nvtb, iachs);
    public static int AlignmentCurve3d_createAlignmentCurve__SWIG_1(HandleRef h, HandleRef q, int natb, HandleRef v, int nvtb) => Define(G<NAlignmentCurve3d>(h), q, natb, v, nvtb, 0);
    public static int AlignmentCurve3d_createAlignmentCurve__SWIG_2(HandleRef h, HandleRef q, int natb, HandleRef v) => Define(G<NAlignmentCurve3d>(h), q, natb, v, -1, 0);
    public static int AlignmentCurve3d_createAlignmentCurve__SWIG_3(HandleRef h, HandleRef q, int natb) => Define(G<NAlignmentCurve3d>(h), q, natb, new HandleRef(null, IntPtr.Zero), 0, 0);

    private static IntPtr NewAlignment(HandleRef q, int natb, HandleRef v, int nvtb, int iachs)
    {
      var c = new NAlignmentCurve3d();
      return Define(c, q, natb, v, nvtb, iachs) == 0 ? A(c) : IntPtr.Zero;
    }

    public static IntPtr AlignmentCurve3d_create__SWIG_0(HandleRef q, int natb, HandleRef v, int nvtb, int iachs) => NewAlignment(q, natb, v, nvtb, iachs);
    public static IntPtr AlignmentCurve3d_create__SWIG_1(HandleRef q, int natb, HandleRef v, int nvtb) => NewAlignment(q, natb, v, nvtb, 0);
    public static IntPtr AlignmentCurve3d_create__SWIG_2(HandleRef q, int natb, HandleRef v) => NewAlignment(q, natb, v, -1, 0);
    public static IntPtr AlignmentCurve3d_create__SWIG_3(HandleRef q, int natb) => NewAlignment(q, natb, new HandleRef(null, IntPtr.Zero), 0, 0);
    public static IntPtr AlignmentCurve3d_create__SWIG_4(HandleRef q, HandleRef v, int iachs) => Try(() => NewAlignment(q, -1, v, -1, iachs));

    public static IntPtr AlignmentCurve3d_getQuavotraRecords(HandleRef h) => NewList(G<NAlignmentCurve3d>(h).plan);
    public static IntPtr AlignmentCurve3d_getVtbRecords(HandleRef h) => NewList(G<NAlignmentCurve3d>(h).vtb);
    public static IntPtr AlignmentCurve3d_calculateVtbSegments(HandleRef vtbs) => Try(() => NewList(NVtbProfile.Calculate(L(vtbs).Cast<NVtbRecord>())));
    public static IntPtr AlignmentCurve3d_calculateMaxRadii(HandleRef segs) => Try(() => NewList(NVtbProfile.MaxRadii(L(segs).Cast<NVtbSegment>().ToList())));
    public static IntPtr AlignmentCurve3d_getVtbTangentialPoints(HandleRef vtbs) => Try(() => NewList(NVtbProfile.TangentialPoints(L(vtbs).Cast<NVtbRecord>())));

    public static IntPtr AlignmentCurve3d_createQuavotraSegment(int id1, int id2, double station, double[] length, double[] radius, double[] xyz, double[] dir) =>
      A(new NQuavotraRecord
      {
        id1 = id1, id2 = id2, station = station,
        length = (double[])(length ?? new double[1]).Clone(), radius = (double[])(radius ?? new double[2]).Clone(),
        xyz = (double[])(xyz ?? new double[3]).Clone(), dir = (double[])(dir ?? new double[3]).Clone()
      });

    public static void AlignmentCurve3d_getQuavotraSegmentValues(HandleRef data, ref int id1, ref int id2, ref double station, double[] length, double[] radius, double[] xyz, double[] dir)
    {
      var r = G<NQuavotraRecord>(data);
      id1 = r.id1; id2 = r.id2; station = r.station;
      if (length != null) Array.Copy(r.length, length, Math.Min(r.length.Length, length.Length));
      if (radius != null) Array.Copy(r.radius, radius, Math.Min(r.radius.Length, radius.Length));
      if (xyz != null) Array.Copy(r.xyz, xyz, Math.Min(r.xyz.Length, xyz.Length));
      if (dir != null) Array.Copy(r.dir, dir, Math.Min(r.dir.Length, dir.Length));
    }

    public static void delete_AlignmentCurve3d_VtbCalculatedSegment(HandleRef h) => NativeHeap.Free(h);
    public static IntPtr new_AlignmentCurve3d_VtbCalculatedSegment() => A(new NVtbSegment());
    public static void AlignmentCurve3d_VtbCalculatedSegment_station_set(HandleRef h, HandleRef v) => Array.Copy(G<double[]>(v), G<NVtbSegment>(h).station, 2);
    public static IntPtr AlignmentCurve3d_VtbCalculatedSegment_station_get(HandleRef h) => A(G<NVtbSegment>(h).station);
    public static void AlignmentCurve3d_VtbCalculatedSegment_height_set(HandleRef h, HandleRef v) => Array.Copy(G<double[]>(v), G<NVtbSegment>(h).height, 2);
    public static IntPtr AlignmentCurve3d_VtbCalculatedSegment_height_get(HandleRef h) => A(G<NVtbSegment>(h).height);
    public static void AlignmentCurve3d_VtbCalculatedSegment_inclination_set(HandleRef h, HandleRef v) => Array.Copy(G<double[]>(v), G<NVtbSegment>(h).inclination, 2);
    public static IntPtr AlignmentCurve3d_VtbCalculatedSegment_inclination_get(HandleRef h) => A(G<NVtbSegment>(h).inclination);
    public static void AlignmentCurve3d_VtbCalculatedSegment_length_set(HandleRef h, double v) => G<NVtbSegment>(h).length = v;
    public static double AlignmentCurve3d_VtbCalculatedSegment_length_get(HandleRef h) => G<NVtbSegment>(h).length;
    public static void AlignmentCurve3d_VtbCalculatedSegment_radius_set(HandleRef h, double v) => G<NVtbSegment>(h).radius = v;
    public static double AlignmentCurve3d_VtbCalculatedSegment_radius_get(HandleRef h) => G<NVtbSegment>(h).radius;
    public static bool AlignmentCurve3d_VtbCalculatedSegment_isCurved(HandleRef h) => G<NVtbSegment>(h).IsCurved;
    public static bool AlignmentCurve3d_VtbCalculatedSegment_isStraight(HandleRef h) => !G<NVtbSegment>(h).IsCurved;
    public static IntPtr AlignmentCurve3d_VtbCalculatedSegment_getPolygonalApproximation(HandleRef h, int npts) => NewList(G<NVtbSegment>(h).Polygon(npts));
    public static IntPtr AlignmentCurve3d_VtbCalculatedSegment_getHeight(HandleRef h) => NewList(G<NVtbSegment>(h).height);
    public static IntPtr AlignmentCurve3d_VtbCalculatedSegment_getStation(HandleRef h) => NewList(G<NVtbSegment>(h).station);
    #endregion

    #region AlignmentCurve3dMaker
    public static void delete_AlignmentCurve3dMaker(HandleRef h) => NativeHeap.Free(h);
    public static IntPtr new_AlignmentCurve3dMaker() => A(new NAlignmentMaker());
    public static void AlignmentCurve3dMaker_quavotra_set(HandleRef h, HandleRef v) => G<NAlignmentMaker>(h).quavotra = Records<NQuavotraRecord>(v, -1);
    public static IntPtr AlignmentCurve3dMaker_quavotra_get(HandleRef h) => A(G<NAlignmentMaker>(h).quavotra);
    public static void AlignmentCurve3dMaker_vtb_set(HandleRef h, HandleRef v) => G<NAlignmentMaker>(h).vtb = Records<NVtbRecord>(v, -1);
    public static IntPtr AlignmentCurve3dMaker_vtb_get(HandleRef h) => A(G<NAlignmentMaker>(h).vtb);
    public static IntPtr AlignmentCurve3dMaker_set_origin(HandleRef h, HandleRef o) { Try(() => G<NAlignmentMaker>(h).origin = G<V3>(o).Copy()); return h.Handle; }
    public static IntPtr AlignmentCurve3dMaker_set_origin_direction(HandleRef h, HandleRef d) { Try(() => G<NAlignmentMaker>(h).direction = G<V3>(d).Copy()); return h.Handle; }
    public static IntPtr AlignmentCurve3dMaker_set_station(HandleRef h, double s) { G<NAlignmentMaker>(h).station = s; return h.Handle; }
    public static IntPtr AlignmentCurve3dMaker_line(HandleRef h, double l) { G<NAlignmentMaker>(h).Add(NQuavotraRecord.Line, l, 0, 0); return h.Handle; }
    public static IntPtr AlignmentCurve3dMaker_arc(HandleRef h, double l, double r) { G<NAlignmentMaker>(h).Add(NQuavotraRecord.Arc, l, r, r); return h.Handle; }
    public static IntPtr AlignmentCurve3dMaker_clothoid(HandleRef h, double l, double r, double r2) { G<NAlignmentMaker>(h).Add(NQuavotraRecord.Clothoid, l, r, r2); return h.Handle; }
    public static IntPtr AlignmentCurve3dMaker_bloss(HandleRef h, double l, double r, double r2) { G<NAlignmentMaker>(h).Add(NQuavotraRecord.Bloss, l, r, r2); return h.Handle; }
    public static IntPtr AlignmentCurve3dMaker_sinus(HandleRef h, double l, double r, double r2) { G<NAlignmentMaker>(h).Add(NQuavotraRecord.Sinus, l, r, r2); return h.Handle; }
    public static IntPtr AlignmentCurve3dMaker_cosinus(HandleRef h, double l, double r, double r2) { G<NAlignmentMaker>(h).Add(NQuavotraRecord.Cosinus, l, r, r2); return h.Handle; }

    private static IntPtr Elevation(HandleRef h, double station, double height, double radius, int mode, double l1, double l2)
    {
      G<NAlignmentMaker>(h).vtb.Add(new NVtbRecord { station = station, height = height, radius = radius, mode = mode, l1 = l1, l2 = l2 });
      return h.Handle;
    }

    public static IntPtr AlignmentCurve3dMaker_add_elevation_point__SWIG_0(HandleRef h, double s, double z, double r, int mode, double l1, double l2) => Elevation(h, s, z, r, mode, l1, l2);
    public static IntPtr AlignmentCurve3dMaker_add_elevation_point__SWIG_1(HandleRef h, double s, double z, double r, int mode, double l1) => Elevation(h, s, z, r, mode, l1, 0);
    public static IntPtr AlignmentCurve3dMaker_add_elevation_point__SWIG_2(HandleRef h, double s, double z, double r, int mode) => Elevation(h, s, z, r, mode, 0, 0);
    public static IntPtr AlignmentCurve3dMaker_add_elevation_point__SWIG_3(HandleRef h, double s, double z, double r) => Elevation(h, s, z, r, 0, 0, 0);
    public static IntPtr AlignmentCurve3dMaker_create__SWIG_0(HandleRef h) => A(G<NAlignmentMaker>(h).Create(0));
    public static IntPtr AlignmentCurve3dMaker_create__SWIG_1(HandleRef h, int gravity) => A(G<NAlignmentMaker>(h).Create(gravity));
    #endregion

    #region Placement_value
    public static void delete_Placement_value(HandleRef h) => NativeHeap.Free(h);
    public static IntPtr new_Placement_value__SWIG_0() => A(new NPlacementValue());
    public static IntPtr new_Placement_value__SWIG_1(string t, HandleRef u) => A(new NPlacementValue { first = t ?? "", second = NativeHeap.Get(u.Handle) });
    public static IntPtr new_Placement_value__SWIG_2(HandleRef p) => Try(() => { var o = G<NPlacementValue>(p); return A(new NPlacementValue { first = o.first, second = o.second }); });
    public static void Placement_value_first_set(HandleRef h, string v) => Try(() => G<NPlacementValue>(h).first = v ?? throw new ArgumentNullException("first"));
    public static string Placement_value_first_get(HandleRef h) => G<NPlacementValue>(h).first;
    public static void Placement_value_second_set(HandleRef h, HandleRef v) => G<NPlacementValue>(h).second = NativeHeap.Get(v.Handle);
    public static IntPtr Placement_value_second_get(HandleRef h) => A(G<NPlacementValue>(h).second);
    #endregion

    #region ScalarFunction, SegmentalBezierFunction
    public static void delete_ScalarFunction(HandleRef h) => NativeHeap.Free(h);
    public static string ScalarFunction_name(HandleRef h) => G<NScalarFunction>(h).name;
    public static IntPtr ScalarFunction_x_range(HandleRef h) => A(G<NScalarFunction>(h).XRange);
    public static double ScalarFunction_eval(HandleRef h, double x) => G<NScalarFunction>(h).Eval(x);
    public static IntPtr ScalarFunction_getPolygonalApproximation__SWIG_0(HandleRef h, int ns) => NewList(G<NScalarFunction>(h).Polygon(ns));
    public static IntPtr ScalarFunction_getPolygonalApproximation__SWIG_1(HandleRef h) => NewList(G<NScalarFunction>(h).Polygon(10));

    public static IntPtr SegmentalBezierFunction_SWIGUpcast(IntPtr p) => p;
    public static void delete_SegmentalBezierFunction(HandleRef h) => NativeHeap.Free(h);
    public static IntPtr SegmentalBezierFunction_x_range(HandleRef h) => ScalarFunction_x_range(h);
    public static double SegmentalBezierFunction_eval(HandleRef h, double x) => ScalarFunction_eval(h, x);
    public static IntPtr SegmentalBezierFunction_getPolygonalApproximation__SWIG_0(HandleRef h, int ns) => ScalarFunction_getPolygonalApproximation__SWIG_0(h, ns);
    public static IntPtr SegmentalBezierFunction_getPolygonalApproximation__SWIG_1(HandleRef h) => ScalarFunction_getPolygonalApproximation__SWIG_1(h);
    public static IntPtr SegmentalBezierFunction_create__SWIG_0(HandleRef pts, string name) => Try(() => A(NBezierFunction.FromSupportPoints(L(pts).Cast<NSupportingPoint>().ToList(), name)));
    public static IntPtr SegmentalBezierFunction_create__SWIG_1(HandleRef pts) => SegmentalBezierFunction_create__SWIG_0(pts, "");
    public static IntPtr SegmentalBezierFunction_create__SWIG_2(HandleRef segs, string name) => Try(() => A(NBezierFunction.FromSplineSegments(L(segs).Cast<NSplineSegment>().ToList(), name)));
    public static IntPtr SegmentalBezierFunction_create__SWIG_3(HandleRef segs) => SegmentalBezierFunction_create__SWIG_2(segs, "");

    public static void delete_SegmentalBezierFunction_SupportingPoint(HandleRef h) => NativeHeap.Free(h);
    public static IntPtr new_SegmentalBezierFunction_SupportingPoint() => A(new NSupportingPoint());
    public static void SegmentalBezierFunction_SupportingPoint_type_set(HandleRef h, int v) => G<NSupportingPoint>(h).type = v;
    public static int SegmentalBezierFunction_SupportingPoint_type_get(HandleRef h) => G<NSupportingPoint>(h).type;
    public static void SegmentalBezierFunction_SupportingPoint_x_value_set(HandleRef h, double v) => G<NSupportingPoint>(h).x_value = v;
    public static double SegmentalBezierFunction_SupportingPoint_x_value_get(HandleRef h) => G<NSupportingPoint>(h).x_value;
    public static void SegmentalBezierFunction_SupportingPoint_y_value_set(HandleRef h, double v) => G<NSupportingPoint>(h).y_value = v;
    public static double SegmentalBezierFunction_SupportingPoint_y_value_get(HandleRef h) => G<NSupportingPoint>(h).y_value;
    public static void SegmentalBezierFunction_SupportingPoint_dy_value_set(HandleRef h, double v) => G<NSupportingPoint>(h).dy_value = v;
    public static double SegmentalBezierFunction_SupportingPoint_dy_value_get(HandleRef h) => G<NSupportingPoint>(h).dy_value;

    public static void delete_SegmentalBezierFunction_SplineSegment(HandleRef h) => NativeHeap.Free(h);
    public static IntPtr new_SegmentalBezierFunction_SplineSegment__SWIG_0() => A(new NSplineSegment());
    public static IntPtr new_SegmentalBezierFunction_SplineSegment__SWIG_1(double s, double x, double dx, double ddx, double dddx) => A(new NSplineSegment { x_value = s, y_value = x, dy_value = dx, ddy_value = ddx, dddy_value = dddx });
    public static IntPtr new_SegmentalBezierFunction_SplineSegment__SWIG_2(double s, double x, double dx, double ddx) => new_SegmentalBezierFunction_SplineSegment__SWIG_1(s, x, dx, ddx, 0);
    public static IntPtr new_SegmentalBezierFunction_SplineSegment__SWIG_3(double s, double x, double dx) => new_SegmentalBezierFunction_SplineSegment__SWIG_1(s, x, dx, 0, 0);
    public static IntPtr new_SegmentalBezierFunction_SplineSegment__SWIG_4(double s, double x) => new_SegmentalBezierFunction_SplineSegment__SWIG_1(s, x, 0, 0, 0);
    public static void SegmentalBezierFunction_SplineSegment_x_value_set(HandleRef h, double v) => G<NSplineSegment>(h).x_value = v;
    public static double SegmentalBezierFunction_SplineSegment_x_value_get(HandleRef h) => G<NSplineSegment>(h).x_value;
    public static void SegmentalBezierFunction_SplineSegment_y_value_set(HandleRef h, double v) => G<NSplineSegment>(h).y_value = v;
    public static double SegmentalBezierFunction_SplineSegment_y_value_get(HandleRef h) => G<NSplineSegment>(h).y_value;
    public static void SegmentalBezierFunction_SplineSegment_dy_value_set(HandleRef h, double v) => G<NSplineSegment>(h).dy_value = v;
    public static double SegmentalBezierFunction_SplineSegment_dy_value_get(HandleRef h) => G<NSplineSegment>(h).dy_value;
    public static void SegmentalBezierFunction_SplineSegment_ddy_value_set(HandleRef h, double v) => G<NSplineSegment>(h).ddy_value = v;
    public static double SegmentalBezierFunction_SplineSegment_ddy_value_get(HandleRef h) => G<NSplineSegment>(h).ddy_value;
    public static void SegmentalBezierFunction_SplineSegment_dddy_value_set(HandleRef h, double v) => G<NSplineSegment>(h).dddy_value = v;
    public static double SegmentalBezierFunction_SplineSegment_dddy_value_get(HandleRef h) => G<NSplineSegment>(h).dddy_value;
    #endregion

    #region Xform
    public static void delete_Xform(HandleRef h) => NativeHeap.Free(h);
    public static void Xform_m_t_set(HandleRef h, HandleRef v) => Array.Copy(G<double[]>(v), G<NXform>(h).m, 16);
    public static IntPtr Xform_m_t_get(HandleRef h) => A(G<NXform>(h).m);
    public static IntPtr new_Xform__SWIG_0() => A(new NXform());
    public static IntPtr new_Xform__SWIG_1(HandleRef m) => A(new NXform(G<double[]>(m)));
    public static IntPtr Xform_identity() => A(new NXform());
    public static IntPtr Xform_translation__SWIG_0(double dx, double dy, double dz) => A(NXform.Translation(dx, dy, dz));
    public static IntPtr Xform_translation__SWIG_1(double dx, double dy) => A(NXform.Translation(dx, dy, 0));
    public static IntPtr Xform_translation__SWIG_2(HandleRef v) => Try(() => { var d = G<V3>(v); return A(NXform.Translation(d.x, d.y, d.z)); });
    public static IntPtr Xform_translation__SWIG_3(HandleRef v) => Try(() => { var d = G<V2>(v); return A(NXform.Translation(d.x, d.y, 0)); });
    public static IntPtr Xform_scaling__SWIG_0(double f) => A(NXform.Scaling(f, f, f, new V3()));
    public static IntPtr Xform_scaling__SWIG_1(HandleRef v) => Try(() => { var f = G<V2>(v); return A(NXform.Scaling(f.x, f.y, 1, new V3())); });
    public static IntPtr Xform_scaling__SWIG_2(HandleRef v) => Try(() => { var f = G<V3>(v); return A(NXform.Scaling(f.x, f.y, f.z, new V3())); });
    public static IntPtr Xform_scaling__SWIG_3(HandleRef c, HandleRef v) => Try(() => { var p = G<V2>(c); var f = G<V2>(v); return A(NXform.Scaling(f.x, f.y, 1, new V3(p.x, p.y, 0))); });
    public static IntPtr Xform_scaling__SWIG_4(HandleRef c, HandleRef v) => Try(() => { var f = G<V3>(v); return A(NXform.Scaling(f.x, f.y, f.z, G<V3>(c))); });
    public static IntPtr Xform_frame(HandleRef o, HandleRef x, HandleRef y, HandleRef z) => Try(() => A(NXform.Frame(G<V3>(o), G<V3>(x), G<V3>(y), G<V3>(z))));
    public static IntPtr Xform_rotation__SWIG_0(double s, double c, HandleRef ctr) => Try(() => { var p = G<V2>(ctr); return A(NXform.Rotation(s, c, new V3(p.x, p.y, 0), new V3(0, 0, 1))); });
    public static IntPtr Xform_rotation__SWIG_1(double s, double c, HandleRef ctr, HandleRef axis) => Try(() => A(NXform.Rotation(s, c, G<V3>(ctr), G<V3>(axis))));
    public static IntPtr Xform_rotation__SWIG_2(double a, HandleRef ctr) => Xform_rotation__SWIG_0(Math.Sin(a), Math.Cos(a), ctr);
    public static IntPtr Xform_rotation__SWIG_3(double a, HandleRef ctr, HandleRef axis) => Xform_rotation__SWIG_1(Math.Sin(a), Math.Cos(a), ctr, axis);
    public static bool Xform_isIdentity__SWIG_0(HandleRef h, double tol) => G<NXform>(h).IsIdentity(tol);
    public static bool Xform_isIdentity__SWIG_1(HandleRef h) => G<NXform>(h).IsIdentity(1e-10);
    public static IntPtr Xform_origin(HandleRef h) { var m = G<NXform>(h); return A(new V3(m[0, 3], m[1, 3], m[2, 3])); }
    public static IntPtr Xform_x_axis(HandleRef h) { var m = G<NXform>(h); return A(new V3(m[0, 0], m[1, 0], m[2, 0])); }
    public static IntPtr Xform_y_axis(HandleRef h) { var m = G<NXform>(h); return A(new V3(m[0, 1], m[1, 1], m[2, 1])); }
    public static IntPtr Xform_z_axis(HandleRef h) { var m = G<NXform>(h); return A(new V3(m[0, 2], m[1, 2], m[2, 2])); }

    /// <summary>The in-place operations apply after the transform and return the same matrix.</summary>
    private static IntPtr Then(HandleRef h, Func<NXform> t)
    {
      Try(() => G<NXform>(h).PreMultiply(t()));
      return h.Handle;
    }

    public static IntPtr Xform_scale__SWIG_0(HandleRef h, double f) => Then(h, () => NXform.Scaling(f, f, f, new V3()));
    public static IntPtr Xform_scale__SWIG_1(HandleRef h, HandleRef v) => Then(h, () => { var f = G<V2>(v); return NXform.Scaling(f.x, f.y, 1, new V3()); });
    public static IntPtr Xform_scale__SWIG_2(HandleRef h, HandleRef v) => Then(h, () => { var f = G<V3>(v); return NXform.Scaling(f.x, f.y, f.z, new V3()); });
    public static IntPtr Xform_scale__SWIG_3(HandleRef h, HandleRef c, HandleRef v) => Then(h, () => { var p = G<V2>(c); var f = G<V2>(v); return NXform.Scaling(f.x, f.y, 1, new V3(p.x, p.y, 0)); });
    public static IntPtr Xform_scale__SWIG_4(HandleRef h, HandleRef c, HandleRef v) => Then(h, () => { var f = G<V3>(v); return NXform.Scaling(f.x, f.y, f.z, G<V3>(c)); });
    public static IntPtr Xform_translate__SWIG_0(HandleRef h, double dx, double dy, double dz) => Then(h, () => NXform.Translation(dx, dy, dz));
    public static IntPtr Xform_translate__SWIG_1(HandleRef h, double dx, double dy) => Then(h, () => NXform.Translation(dx, dy, 0));
    public static IntPtr Xform_translate__SWIG_2(HandleRef h, HandleRef v) => Then(h, () => { var d = G<V2>(v); return NXform.Translation(d.x, d.y, 0); });
    public static IntPtr Xform_translate__SWIG_3(HandleRef h, HandleRef v) => Then(h, () => { var d = G<V3>(v); return NXform.Translation(d.x, d.y, d.z); });
    public static IntPtr Xform_rotate__SWIG_0(HandleRef h, double s, double c, HandleRef ctr) => Then(h, () => { var p = G<V2>(ctr); return NXform.Rotation(s, c, new V3(p.x, p.y, 0), new V3(0, 0, 1)); });
    public static IntPtr Xform_rotate__SWIG_1(HandleRef h, double s, double c, HandleRef ctr, HandleRef axis) => Then(h, () => NXform.Rotation(s, c, G<V3>(ctr), G<V3>(axis)));
    public static IntPtr Xform_rotate__SWIG_2(HandleRef h, double a, HandleRef ctr) => Xform_rotate__SWIG_0(h, Math.Sin(a), Math.Cos(a), ctr);
    public static IntPtr Xform_rotate__SWIG_3(HandleRef h, double a, HandleRef ctr, HandleRef axis) => Xform_rotate__SWIG_1(h, Math.Sin(a), Math.Cos(a), ctr, axis);

    public static bool Xform_invert__SWIG_0(HandleRef h, HandleRef pivot)
    {
      bool ok = G<NXform>(h).Invert(out double p);
      var box = O<double[]>(pivot);
      if (box != null) box[0] = p;
      return ok;
    }
    public static bool Xform_invert__SWIG_1(HandleRef h) => G<NXform>(h).Invert(out _);

    /// <summary>The inverse as a new matrix; a singular matrix gives a matrix of zeros.</summary>
    public static IntPtr Xform_inverse__SWIG_0(HandleRef h, HandleRef pivot)
    {
      var c = G<NXform>(h).Copy();
      if (!c.Invert(out double p)) Array.Clear(c.m, 0, 16);
      var box = O<double[]>(pivot);
      if (box != null) box[0] = p;
      return A(c);
    }
    public static IntPtr Xform_inverse__SWIG_1(HandleRef h) => Xform_inverse__SWIG_0(h, new HandleRef(null, IntPtr.Zero));
    #endregion
  }
}
