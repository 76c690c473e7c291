/*
 * Builds polyhedral solids as one shared point array plus faces that list indices into it, moves
 * all points with a transform, and projects the solid onto a plane as 2D outlines. Creation
 * happens through the static factories, which fill both arrays together. Project first maps every
 * point into the plane's UV coordinates. It then keeps only faces with non-zero projected extent
 * whose normal points along the plane normal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.WPF.Math.Geo
{
  public class Model3D
  {
    private Point3D[] _pnts;

    private Face[] _faces;

    private int CountFaces => _faces?.Length ?? 0;

    /// <summary>
    /// Returns null for a negative index or when any lookup inside fails, since every exception is
    /// caught.
    /// </summary>
    private Outline GetOutline(int iFace)
    {
      if (iFace < 0 || iFace> CountFaces)
        return null;

      try
      {
        var pnts = new List<Point3D>(_faces[iFace].CountPoints);
        foreach (int iPnt in _faces[iFace].PntRefs)
        {
          pnts.Add(_pnts[iPnt]);
        }

        return new Outline(pnts);
      }
      catch (Exception)
      {
        return null;
      }
    }

    public static Model3D CreateCuboid(double length, double width, double height)
    {
      var w2 = width*0.5;
      var h2 = height*0.5;

      // Points 0–3 lie on the x = 0 end and points 4–7 on the x = length end, centred on the X
      // axis in Y and Z.
      var pnts = new Point3D[8]
      {
        new Point3D(0.0, -w2, h2),
        new Point3D(0.0, w2, h2),
        new Point3D(0.0, w2, -h2),
        new Point3D(0.0, -w2, -h2),

        new Point3D(length, -w2, h2),
        new Point3D(length, w2, h2),
        new Point3D(length, w2, -h2),
        new Point3D(length, -w2, -h2),
      };

      // Point order in each face sets its normal direction in FaceNormal, so changing an order
      // flips which faces Project keeps.
      var faces = new Face[6]
      {
        new Face(new[] { 0, 1, 2, 3 }),
        new Face(new[] { 5, 4, 7, 6 }),

        new Face(new[] { 0, 4, 5, 1 }),
        new Face(new[] { 1, 5, 6, 2 }),
        new Face(new[] { 2, 6, 7, 3 }),
        new Face(new[] { 3, 7, 4, 0 }),
      };

      var m = new Model3D()
      {
        _pnts = pnts,
        _faces = faces,
      };

      return m;
    }

    public static Model3D CreateCube(double length)
    {
      return CreateCuboid(length, length, length);
    }

    /// <summary>
    /// The profile is enumerated several times, so a lazily built sequence is evaluated more than
    /// once.
    /// </summary>
    public static Model3D CreateExtrudedSolid(double length, IEnumerable<Point2D> pnts2D)
    {
      var cnt = pnts2D.Count();
      if (cnt == 0)
        return null;

      var pnts = Enumerable.Concat(
        pnts2D.Select(p => new Point3D(0.0, p.X, p.Y)), 
        pnts2D.Select(p=> new Point3D(length, p.X, p.Y))).ToArray();

      var idx0 = new int[cnt];
      for (int i = 0; i < cnt; i++)
        idx0[i] = i;

      // The far cap lists its points in reverse so its normal opposes the near cap; with cnt = 3,
      // idx1 is {5, 4, 3}.
      var idx1 = new int[cnt];
      for (int i = 0; i < cnt; i++)
        idx1[i] = 2*cnt-1-i;

      var faces = new List<Face>
      {
        new Face(idx0),
        new Face(idx1)
      };

      // Links each profile edge to its copy at x = length; with cnt = 3 this adds {0,3,4,1} and
      // {1,4,5,2}, leaving n = 2.
      int n = 0;
      for (int m = cnt - 1; n < m; n++)
        faces.Add(new Face(new[] { n, n + cnt, n + cnt + 1, n + 1 }));

      // Closes the side from the last profile point back to the first; with cnt = 3 this is
      // {2,5,3,0}.
      faces.Add(new Face(new[] { n, n + cnt, cnt, 0 }));

      var solid = new Model3D()
      {
        _pnts = pnts,
        _faces = faces.ToArray()
      };

      return solid;
    }


    /// <summary>
    /// Faces store only indices, so replacing the points in place moves every face with them.
    /// </summary>
    public void Transform(Transform3D t3D)
    {
      for (int m = 0, n = _pnts.Length; m < n; m++)
        _pnts[m] = t3D.OfPoint(_pnts[m]);
    }

    public class Face
    {
      public readonly int[] PntRefs;

      public Face(int[] pntRefs)
      {
        PntRefs = pntRefs;
      }

      public int CountPoints => PntRefs?.Length ?? 0;
    }

    public class Outline
    {
      public readonly List<Point3D> Points;

      public Outline(List<Point3D> points)
      {
        Points = points;
      }
    }

    /// <summary>
    /// The Z of each UV result is the signed distance to the plane; only X and Y reach the output.
    /// </summary>
    public List<List<Point2D>> Project(Plane3D plane)
    {
      // 1. compute the parameter of all points
      var pntsParas = _pnts.Select(p => plane.GetProjectionPointUV(p)).ToArray();

      // 2. compute the bounding boxes of all faces
      var boxes = new BoundingBox3D[_faces.Count()];
      for (int i = 0, n = _faces.Count(); i < n; i++)
      {
        boxes[i].Collapse();
        for (int m = 0, o = _faces[i].PntRefs.Length; m < o; m++)
          boxes[i].Add(pntsParas[_faces[i].PntRefs[m]]);
      }
      
      // 3. create a array holding true/false if the area of a face is != 0
      var isAreaValidFlags = boxes.Select(bb => bb.AreaXY() > 1e-7).ToArray();
      var min = boxes.Min(bb => bb.MinZ);

      // 4. create the result list from the projected faces
      var results = new List<List<Point2D>>();
      for (int i = 0, n = _faces.Count(); i < n; i++)
      {
        if (!isAreaValidFlags[i])
          continue;
        
        // Faces are kept only when their normal has a positive component along the plane normal.
        var normal = FaceNormal(i).Normalized();

        var dot = normal.DotProduct(plane.Normal);
        if (dot <= 0.0)
          continue;

        var face = new List<Point2D>(_faces[i].PntRefs.Length);
        for (int m = 0, o = _faces[i].PntRefs.Length; m < o; m++)
          face.Add(new Point2D(pntsParas[_faces[i].PntRefs[m]].X, pntsParas[_faces[i].PntRefs[m]].Y));

        // put the projected faces in reverse order to get them correctly displayed
        results.Insert(0, face);
      }


      return results;
    }

    /// <summary>
    /// Uses the cross product of the edges from point 0 to point 1 and from point 0 to the last
    /// point. A face with two or fewer points yields a zero vector.
    /// </summary>
    private Vector3D FaceNormal(int iFace)
    {
      var face = _faces[iFace];
      if (face.CountPoints > 2)
      {
        Vector3D a = new Vector3D(_pnts[face.PntRefs[1]].X - _pnts[face.PntRefs[0]].X,
          _pnts[face.PntRefs[1]].Y - _pnts[face.PntRefs[0]].Y,
          _pnts[face.PntRefs[1]].Z - _pnts[face.PntRefs[0]].Z);

        
        int lastIndex = face.CountPoints - 1;
        Vector3D b = new Vector3D(_pnts[face.PntRefs[lastIndex]].X - _pnts[face.PntRefs[0]].X,
          _pnts[face.PntRefs[lastIndex]].Y - _pnts[face.PntRefs[0]].Y,
          _pnts[face.PntRefs[lastIndex]].Z - _pnts[face.PntRefs[0]].Z);

        return a.CrossProduct(b);
      }

      return new Vector3D(0, 0, 0);
    }
  }
}
