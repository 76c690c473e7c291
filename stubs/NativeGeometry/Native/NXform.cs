// Stand-in for the maker's native geometry library (a native 4x4 affine transform): not the maker's code, written from the callers.
using System;

namespace BrareRio.Geometry.Native
{
  /// <summary>
  /// Row-major 4x4 matrix m_t; a point p maps to m_t * (p, 1). The in-place operations
  /// (scale, translate, rotate) apply after what the matrix already does.
  /// </summary>
  internal sealed class NXform
  {
    public readonly double[] m = new double[16];

    public NXform() { SetIdentity(); }

    public NXform(double[] src) { Array.Copy(src, m, 16); }

    public void SetIdentity()
    {
      Array.Clear(m, 0, 16);
      m[0] = m[5] = m[10] = m[15] = 1.0;
    }

    public NXform Copy() => new NXform(m);

    public double this[int r, int c] { get => m[r * 4 + c]; set => m[r * 4 + c] = value; }

    public V3 OfPoint(V3 p) => new V3(
      m[0] * p.x + m[1] * p.y + m[2] * p.z + m[3],
      m[4] * p.x + m[5] * p.y + m[6] * p.z + m[7],
      m[8] * p.x + m[9] * p.y + m[10] * p.z + m[11]);

    public V3 OfVector(V3 v) => new V3(
      m[0] * v.x + m[1] * v.y + m[2] * v.z,
      m[4] * v.x + m[5] * v.y + m[6] * v.z,
      m[8] * v.x + m[9] * v.y + m[10] * v.z);

    public V2 OfPoint(V2 p) { var r = OfPoint(new V3(p.x, p.y, 0)); return new V2(r.x, r.y); }
    public V2 OfVector(V2 v) { var r = OfVector(new V3(v.x, v.y, 0)); return new V2(r.x, r.y); }

    /// <summary>Determinant of the linear 3x3 part; negative for a reflection.</summary>
    public double Det3 =>
      m[0] * (m[5] * m[10] - m[6] * m[9]) - m[1] * (m[4] * m[10] - m[6] * m[8]) + m[2] * (m[4] * m[9] - m[5] * m[8]);

    /// <summary>this = a * this (a is applied after this).</summary>
    public void PreMultiply(NXform a)
    {
      var r = new double[16];
      for (int i = 0; i < 4; i++)
        for (int j = 0; j < 4; j++)
        {
          double s = 0;
          for (int k = 0; k < 4; k++)
            s += a.m[i * 4 + k] * m[k * 4 + j];
          r[i * 4 + j] = s;
        }
      Array.Copy(r, m, 16);
    }

    public static NXform Translation(double dx, double dy, double dz)
    {
      var t = new NXform();
      t.m[3] = dx; t.m[7] = dy; t.m[11] = dz;
      return t;
    }

    public static NXform Scaling(double sx, double sy, double sz, V3 center)
    {
      var t = new NXform();
      t.m[0] = sx; t.m[5] = sy; t.m[10] = sz;
      t.m[3] = center.x * (1 - sx); t.m[7] = center.y * (1 - sy); t.m[11] = center.z * (1 - sz);
      return t;
    }

    /// <summary>Rotation by the angle given by its sine and cosine about an axis through a centre (right hand rule).</summary>
    public static NXform Rotation(double s, double c, V3 center, V3 axis)
    {
      var u = axis.Unit();
      if (u.Length == 0)
        throw new ArgumentException("rotation axis of zero length");
      double t = 1 - c;
      var r = new NXform();
      r.m[0] = t * u.x * u.x + c; r.m[1] = t * u.x * u.y - s * u.z; r.m[2] = t * u.x * u.z + s * u.y;
      r.m[4] = t * u.x * u.y + s * u.z; r.m[5] = t * u.y * u.y + c; r.m[6] = t * u.y * u.z - s * u.x;
      r.m[8] = t * u.x * u.z - s * u.y; r.m[9] = t * u.y * u.z + s * u.x; r.m[10] = t * u.z * u.z + c;
      var rc = r.OfVector(center);
      r.m[3] = center.x - rc.x; r.m[7] = center.y - rc.y; r.m[11] = center.z - rc.z;
      return r;
    }

    public static NXform Frame(V3 o, V3 x, V3 y, V3 z)
    {
      var t = new NXform();
      t.m[0] = x.x; t.m[4] = x.y; t.m[8] = x.z;
      t.m[1] = y.x; t.m[5] = y.y; t.m[9] = y.z;
      t.m[2] = z.x; t.m[6] = z.y; t.m[10] = z.z;
      t.m[3] = o.x; t.m[7] = o.y; t.m[11] = o.z;
      return t;
    }

    public bool IsIdentity(double tol)
    {
      for (int i = 0; i < 16; i++)
        if (Math.Abs(m[i] - ((i % 5 == 0) ? 1.0 : 0.0)) > tol)
          return false;
      return true;
    }

    /// <summary>
    /// Gauss-Jordan inversion with partial pivoting; the smallest pivot met is reported. Returns
    /// false (and leaves the matrix unchanged) when the matrix is singular.
    /// </summary>
    public bool Invert(out double minPivot)
    {
      var a = (double[])m.Clone();
      var inv = new NXform().m;
      minPivot = double.MaxValue;
      for (int col = 0; col < 4; col++)
      {
        int piv = col;
        for (int r = col + 1; r < 4; r++)
          if (Math.Abs(a[r * 4 + col]) > Math.Abs(a[piv * 4 + col]))
            piv = r;
        double p = a[piv * 4 + col];
        minPivot = Math.Min(minPivot, Math.Abs(p));
        if (Math.Abs(p) < 1e-14)
          return false;
        if (piv != col)
          for (int k = 0; k < 4; k++)
          {
            (a[col * 4 + k], a[piv * 4 + k]) = (a[piv * 4 + k], a[col * 4 + k]);
            (inv[col * 4 + k], inv[piv * 4 + k]) = (inv[piv * 4 + k], inv[col * 4 + k]);
          }
        for (int k = 0; k < 4; k++) { a[col * 4 + k] /= p; inv[col * 4 + k] /= p; }
        for (int r = 0; r < 4; r++)
        {
          if (r == col) continue;
          double f = a[r * 4 + col];
          if (f == 0) continue;
          for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[col * 4 + k]; inv[r * 4 + k] -= f * inv[col * 4 + k]; }
        }
      }
      Array.Copy(inv, m, 16);
      return true;
    }
  }
}
