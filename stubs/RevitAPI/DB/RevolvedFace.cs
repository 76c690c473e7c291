// Stand-in for the Revit API (Autodesk.Revit.DB.RevolvedFace): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>The surface a profile curve sweeps turning about an axis.</summary>
    public class RevolvedFace : Face
    {
        internal RevolvedFace(Curve profile, XYZ axisOrigin, XYZ axis, double startAngle, double endAngle)
        {
            Axis = axis.Normalize();
            Origin = axisOrigin;
            IList<XYZ> profilePoints = profile.Tessellate();
            // One step per 7.5 degrees.
            int steps = Math.Max(2, (int)Math.Ceiling(Math.Abs(endAngle - startAngle) / (Math.PI / 24.0)));
            List<XYZ> points = new List<XYZ>();
            for (int s = 0; s <= steps; s++)
            {
                Transform rotation = Transform.CreateRotationAtPoint(Axis, startAngle + (endAngle - startAngle) * s / steps, axisOrigin);
                foreach (XYZ p in profilePoints)
                    points.Add(rotation.OfPoint(p));
            }
            _mesh = Mesh.FromGrid(points, steps + 1, profilePoints.Count);
        }

        public XYZ Axis { get; }

        public XYZ Origin { get; }
    }
}
