// Stand-in for the Revit API (Autodesk.Revit.DB.RuledFace): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>The straight-line surface between two curves, sampled at matching parameters.</summary>
    public class RuledFace : Face
    {
        internal RuledFace(Curve curve0, Curve curve1)
        {
            int n = Math.Max(curve0.Tessellate().Count, curve1.Tessellate().Count) - 1;
            List<XYZ> points = new List<XYZ>();
            for (int i = 0; i <= n; i++)
                points.Add(curve0.Evaluate((double)i / n, true));
            for (int i = 0; i <= n; i++)
                points.Add(curve1.Evaluate((double)i / n, true));
            _mesh = Mesh.FromGrid(points, 2, n + 1);
        }
    }
}
