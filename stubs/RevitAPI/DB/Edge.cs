// Stand-in for the Revit API (Autodesk.Revit.DB.Edge): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>An edge of a solid: its curve and the faces it bounds.</summary>
  public class Edge : GeometryObject
  {
    private readonly Curve m_curve;
    private readonly List<Face> m_faces = new List<Face>();

    /// <summary>The stand-in's way to make one: the edge's curve and the faces beside it.</summary>
    public Edge(Curve curve, params Face[] faces)
    {
      m_curve = curve;
      m_faces.AddRange(faces);
    }

    public double ApproximateLength => m_curve.Length;
    public Curve AsCurve() => m_curve;
    public Curve AsCurveFollowingFace(Face faceForDir) => m_faces.Count > 1 && faceForDir == m_faces[1] ? m_curve.CreateReversed() : m_curve;
    public XYZ Evaluate(double param) => m_curve.Evaluate(param, true);
    public IList<XYZ> Tessellate() => m_curve.Tessellate();
    public Face GetFace(int index) => index < m_faces.Count ? m_faces[index] : null;

    /// <summary>The tessellation points of the edge as parameters of the face.</summary>
    public IList<UV> TessellateOnFace(Face face) => m_curve.Tessellate().Select(p => face.Project(p)?.UVPoint).Where(uv => uv != null).ToList();
  }
}
