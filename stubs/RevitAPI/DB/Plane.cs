// Stand-in for the Revit API (Autodesk.Revit.DB.Plane): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB
{
    public class Plane : GeometryObject
    {
        private Plane(XYZ origin, XYZ xVec, XYZ yVec)
        {
            Origin = origin;
            XVec = xVec.Normalize();
            YVec = yVec.Normalize();
        }

        public XYZ Origin { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }
        public XYZ Normal => XVec.CrossProduct(YVec).Normalize();

        /// <summary>The point's coordinates in the plane's basis and its distance from the plane.</summary>
        public void Project(XYZ point, out UV uv, out double distance)
        {
            XYZ d = point - Origin;
            uv = new UV(d.DotProduct(XVec), d.DotProduct(YVec));
            distance = Math.Abs(d.DotProduct(Normal));
        }

        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY) => new Plane(origin, basisX, basisY);

        /// <summary>The plane through origin with the normal; its X axis is any unit vector normal to it.</summary>
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            XYZ n = normal.Normalize();
            XYZ x = (Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).CrossProduct(n).Normalize();
            return new Plane(origin, x, n.CrossProduct(x));
        }
    }
}
