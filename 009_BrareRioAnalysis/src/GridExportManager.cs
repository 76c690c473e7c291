using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using System.Collections.Generic;

namespace BrareRio.Analysis
{
   /// <summary>
   /// Assumptions / what we wrap into the concept of a grid:
   /// 
   ///     - A "Grid" as seen by revit is exported as an axis in the OD-group HD_AXIS_3
   ///     - Its location (id1) is automatically assigned by the result file, starting with 301
   ///     - The axis designation is set to the name of the grid 
   /// </summary>
   internal class GridExportManager
   {
      // --------------------------------------------------------------------------------------------------------
      public static IList<IExportable> createExportables(Grid grid, StructuralNumberProvider sIdProvider)
      {
         List<IExportable> export_objects = new List<IExportable>();

         Curve curve = grid.Curve;

         if (curve == null) {
            return export_objects;
         }

         string identifier = sIdProvider.GetGridIdentifier(grid);
         GeometricAxis axis = null;
         // Only lines and arcs become axes; any other curve type exports nothing.
         if (curve is Line) {
            Line crv = curve as Line;
            axis = GeometricAxis.FromStraight(grid, identifier, crv.GetEndPoint(0), crv.GetEndPoint(1));
         } else if (curve is Arc) {
            Arc crv = curve as Arc;
            // A full circle is exported by centre and radius with a vertical normal, since it has
            // no distinct end points.
            if (CurveGeometryHelper.isCircle(crv)) {
               axis = GeometricAxis.FromCircle(grid, identifier, crv.Center, XYZ.BasisZ, crv.Radius);
            } else {
               // An open arc is defined by both end points plus its centre.
               axis = GeometricAxis.FromArc(grid, identifier, crv.GetEndPoint(0), crv.GetEndPoint(1), crv.Center);
            }
         }

         if (axis != null) {
            // The axis title is the grid name, while the identifier comes from the number
            // provider.
            axis.Title = grid.Name;
            export_objects.Add(axis);
         }

         return export_objects;
      }
      // --------------------------------------------------------------------------------------------------------
   }
}
