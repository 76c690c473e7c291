/*
 * Finds every grid whose curve passes within half a snap width of a plan point. Only grids drawn
 * as lines or arcs are tested.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    public class GridCollector
    {
        /// <summary>
        /// Return all Grids that pass through the given point.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="snapwidth"></param>
        /// <returns></returns>
        public static List<Grid> GridsAtLocation(Document doc, double x, double y, double snapwidth)
        {
            var levels = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Grids))
                .ToElements();

            // The tolerance is half the snap width plus a small margin. For example, a snap width
            // of 0.2 gives 0.10001, and a negative width acts like its absolute value.
            double eps = (System.Math.Abs(snapwidth) * 0.5) + 0.00001; // Plus 10 microns.
            var ret = new List<Grid> (2);
            foreach (Grid g in levels.Cast<Grid>())
            {
                IntersectionResult iResult = null;
                // Grids with any other curve type leave iResult null and are never returned. The
                // point sits at Z 0, so the distance measured is in 3D.
                switch (g.Curve)
                {
                    case Line l:
                        iResult = l.Project(new XYZ(x, y, 0));
                        break;

                    case Arc a:
                        iResult = a.Project(new XYZ(x, y, 0));
                        break;
                }

                if (iResult != null && iResult.Distance < eps)
                {
                    ret.Add(g);
                }
            }

            return ret;
        }
    }

}
