// Stand-in for the Revit API (Autodesk.Revit.DB.PlanarFace): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>A flat face, kept as its triangulation.</summary>
    public class PlanarFace : Face
    {
        internal PlanarFace(Mesh mesh, XYZ origin, XYZ normal)
        {
            _mesh = mesh;
            Origin = origin;
            FaceNormal = normal;
        }

        public XYZ Origin { get; }

        public XYZ FaceNormal { get; }

        /// <summary>The face's U direction: a unit vector in its plane.</summary>
        public XYZ XVector => (Math.Abs(FaceNormal.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).CrossProduct(FaceNormal).Normalize();

        public XYZ YVector => FaceNormal.CrossProduct(XVector).Normalize();

        protected override XYZ pointAtUV(UV uv) => Origin + XVector * uv.U + YVector * uv.V;

        protected override UV uvOf(XYZ point) => new UV((point - Origin).DotProduct(XVector), (point - Origin).DotProduct(YVector));

        public override XYZ ComputeNormal(UV point) => FaceNormal;
    }
}
