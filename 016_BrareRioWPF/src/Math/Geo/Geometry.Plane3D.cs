using System;

namespace BrareRio.WPF.Math.Geo
{

  public class Plane3D
  {
    /// <summary>
    /// Maps a world point to (u, v, signed distance) for this plane.
    /// </summary>
    private delegate Point3D ComputeParameter(Plane3D e, Point3D p);

    // Normal is the normal of the plane
    private Vector3D _n;
    // distance of plane from World-Origin (0/0/0)
    private double _d;

    // the direction of the U axis in the plane
    private Vector3D _u;
    // the direction of the V axis in the plane
    private Vector3D _v;

    private ComputeParameter _uvCalculator;


    // a plane is always defined by its origin and two directions, which should be orthogonal
    // p = o + u[*i* + v*j*]

    public static Plane3D CreateXY(double distance = 0.0)
    {
      var plane = new Plane3D();
      plane._n = Vector3D.BasisZ;
      plane._d = distance;
      plane._u = Vector3D.BasisX;
      plane._v = Vector3D.BasisY;
      // Axis-aligned planes get a fixed UV routine, so GetProjectionPointUV never needs the
      // fallback search.
      plane._uvCalculator = GetUV1;
      return plane;
    }

    public static Plane3D CreateYZ(double distance = 0.0)
    {
      var plane = new Plane3D();
      plane._n = Vector3D.BasisX;
      plane._d = distance;
      plane._u = Vector3D.BasisY;
      plane._v = Vector3D.BasisZ;
      plane._uvCalculator = GetUV3;
      return plane;
    }

    public static Plane3D CreateXZ(double distance = 0.0)
    {
      var plane = new Plane3D();
      // The normal points along -Y so that X cross Z matches the U and V directions.
      plane._n = Vector3D.BasisY.Reversed();
      plane._d = distance;
      plane._u = Vector3D.BasisX;
      plane._v = Vector3D.BasisZ;
      plane._uvCalculator = GetUV2;
      return plane;
    }

    /// <summary>
    /// The normal is normalized, so distance is measured in world units whatever the length of the
    /// vector passed in.
    /// </summary>
    public static Plane3D Create(Vector3D normal, double distance = 0.0)
    {
      var plane = new Plane3D()
      {
        _n = normal.Normalized(),
        _d = distance,
      };

      plane.initializeUV();
      return plane;
    }

    private void initializeUV()
    {
      // 1. we need a cross product o the normal, U must be projected on the XY plane
      _u.Set(_n.Y, -1 * _n.X, 0.0);
      _v.Set(0.0, _n.Z, _n.Y);
      // 1e-14 on the squared length matches a length of about 1e-7.
      if (_u.Length2 < 1e-14)
      {
        _u = _v.CrossProduct(_n);
      }
      else if (_v.Length2 < 1e-14)
      {
        _v = _n.CrossProduct(_u);
      }
    }

    #region properties
    public Vector3D Normal
    {
      get { return _n; }
    }
    #endregion properties


    public double Distance(Point3D p, ref Point3D p1)
    {
      // compute the distance between a normal plane and a point not on the plane
      // lamdba represent the distance between plane and point, so the minus sign 
      // represents the correct direction of the projection axis
      double l = -1 * (_n.X * p.X + _n.Y * p.Y + _n.Z * p.Z - _d);
      p1 = new Point3D(p.X + _n.X * l, p.Y + _n.Y * l, p.Z + _n.Z * l);
      return l;
    }

    // get the projected point on to the plane
    public Point3D GetProjectionPointUV(Point3D p)
    {
      // Planes from Create have no calculator, so one is picked from which components of U and V
      // are non-zero.
      if (_uvCalculator != null)
        return _uvCalculator(this, p);

      // z = 0 -> XY Plane
      if (System.Math.Abs(_u.X) > 1e-14)
      {
        // x = 0 -> YZ Plane
        if (System.Math.Abs(_v.Y) > 1e-14)
        {
          return GetUV1(this, p);
        }
        else
        {
          return GetUV2(this, p);
        }
      }

      // y = 0 -> XZ Plane
      if (System.Math.Abs(_u.Y) > 1e-14)
      {
        if (System.Math.Abs(_v.Z) > 1e-14)
        {
          return GetUV3(this, p);
        }

        throw new NotImplementedException();
      }

      throw new NotImplementedException();
    }

    private static Point3D GetUV1(Plane3D e, Point3D p)
    {
      // The UV routines solve the 2x2 system in the coordinate pair named for that plane, treating
      // the normal components as the plane origin; the third value is the signed distance as in
      // Distance.
      var dTarget = e._u.Y / (-1 * e._u.X);
      var l = (p.Y - e._n.Y - dTarget * (p.X - e._n.X)) / (e._v.Y - dTarget * e._v.X);
      var k = (p.X - e._n.X - l * e._v.X) / e._u.X;
      var m = -1 * (e._n.X * p.X + e._n.Y * p.Y + e._n.Z * p.Z - e._d);
      return new Point3D(k, l, m);
    }

    private static Point3D GetUV2(Plane3D e, Point3D p)
    {
      var dTarget = e._u.Z / (-1 * e._u.X);
      var l = (p.Z - e._n.Z - dTarget * (p.X - e._n.X)) / (e._v.Z - dTarget * e._v.X);
      var k = (p.X - e._n.X - l * e._v.X) / e._u.X;
      var m = -1 * (e._n.X * p.X + e._n.Y * p.Y + e._n.Z * p.Z - e._d);
      return new Point3D(k, l, m);
    }

    private static Point3D GetUV3(Plane3D e, Point3D p)
    {
      var dTarget = e._u.Z / (-1 * e._u.Y);
      var l = (p.Z - e._n.Z - dTarget * (p.Y - e._n.Y)) / (e._v.Z - dTarget * e._v.Y);
      var k = (p.Y - e._n.Y - l * e._v.Y) / e._u.Y;
      var m = -1 * (e._n.X * p.X + e._n.Y * p.Y + e._n.Z * p.Z - e._d);
      return new Point3D(k, l, m);
    }
  }
}
