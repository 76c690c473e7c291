// Stand-in for the maker's native geometry library (the native 3D curve base): not the maker's code, written from the callers.
using System;

namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// A space curve over domain(). Evaluation mode 0 takes the parameter as it is, mode 1 takes it
  /// normalised to [0, 1] over the domain. The local frame at a parameter has X along the tangent,
  /// Y = localZ x X and Z = X x Y, with localZ the global Z unless set.
  /// </summary>
  internal abstract class NCurve3d
  {
    public const int TypeCurve = 0, TypeLine = 1, TypePoly = 2, TypeNurbs = 3, TypeSecondary = 4, TypeAlignment = 5;

    public V3 localZ;
    public int axisType;
    public string axisName;

    public abstract int Type { get; }
    public abstract NCurve3d Duplicate(bool deep);
    public abstract NInterval Domain { get; }
    public abstract void Eval(double s, out V3 p, out V3 d);
    public abstract void Transform(NXform t);
    public abstract bool Reverse();
    /// <summary>Number of samples that follow the curve closely enough for extents and lengths.</summary>
    public virtual int Samples => 64;

    protected void CopyPropertiesTo(NCurve3d c)
    {
      c.localZ = localZ?.Copy(); c.axisType = axisType; c.axisName = axisName;
    }

    public double ToAbsolute(double s, int mode) => mode == 1 ? Domain.t0 + s * Domain.Length : s;

    public bool InDomain(double s)
    {
      var dom = Domain;
      double eps = 1e-9 * Math.Max(1, Math.Max(Math.Abs(dom.t0), Math.Abs(dom.t1)));
      return s >= dom.t0 - eps && s <= dom.t1 + eps;
    }

    public bool Eval(double s, int mode, V3 p, V3 d)
    {
      s = ToAbsolute(s, mode);
      if (!InDomain(s))
        return false;
      Eval(s, out V3 pp, out V3 dd);
      p?.Set(pp);
      d?.Set(dd);
      return true;
    }

    public bool EvalFrame(double s, int mode, NXform ta)
    {
      s = ToAbsolute(s, mode);
      if (!InDomain(s) || ta == null)
        return false;
      Eval(s, out V3 p, out V3 d);
      var x = d.Unit();
      if (x.Length == 0)
        return false;
      var up = localZ ?? new V3(0, 0, 1);
      var y = up.Cross(x);
      if (y.Length < 1e-12)
        y = (Math.Abs(x.x) < 0.9 ? new V3(1, 0, 0) : new V3(0, 1, 0)).Cross(x);
      y = y.Unit();
      var z = x.Cross(y);
      var f = NXform.Frame(p, x, y, z);
      Array.Copy(f.m, ta.m, 16);
      return true;
    }

    public V3 StartPoint { get { Eval(Domain.t0, out V3 p, out _); return p; } }
    public V3 EndPoint { get { Eval(Domain.t1, out V3 p, out _); return p; } }

    public NBox Extents()
    {
      var box = new NBox();
      var dom = Domain;
      int n = Math.Max(1, Samples);
      for (int i = 0; i <= n; i++)
      {
        Eval(dom.t0 + dom.Length * i / n, out V3 p, out _);
        box.Add(p);
      }
      return box;
    }
  }
}
