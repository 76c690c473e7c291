/*
 * Turns a wall foundation's active analytical curves into structural line exportables, one per
 * curve in list order. Each exportable gets the curve's end points converted to metres and the
 * foundation element. Arc curves also pass on their radius, centre and normal. Every other curve
 * type keeps a zero radius and zero vectors. An empty list comes back when the foundation has no
 * analytical model or no curve list.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;

namespace BrareRio.Analysis
{
   /// <summary>
   //  Continuous footings get their own export.
   // </summary>
   internal static class ContFootingExportManager
   {
      // --------------------------------------------------------------------------------------------------------
      public static IList<IExportable> createExportables(WallFoundation foundation)
      {
         List<IExportable> export_objects = new List<IExportable>();
         AnalyticalModel anModel = foundation.GetAnalyticalModel();
         if (anModel != null) {
            // Hinge: current system: linecurve
            IList<Curve> list = anModel.GetCurves(AnalyticalCurveType.ActiveCurves);
            if (list != null) {
               var iter = list.GetEnumerator();
               // The loop is bounded by Count while the enumerator is advanced by hand, so each
               // pass consumes exactly one curve in list order.
               for (int i = 0; i < list.Count; i++)
               {
                   iter.MoveNext();
                   Curve crv = iter.Current;
                   double radius = 0;
                   XYZ center = new XYZ();
                   XYZ normal = new XYZ(); ;
                   // This is an exact runtime type comparison, so only curves whose type is Arc
                   // take this branch.
                   if (crv.GetType() == typeof(Arc))
                   {
                       Arc arctemp = (Arc)crv;
                       // Only the radius is converted to metres here; the normal is a direction
                       // and is stored as is, and the centre is converted further down.
                       radius = Utils.Units.ft2m(arctemp.Radius);
                       center = arctemp.Center;
                       normal = arctemp.Normal;
                   }
                   GLN_Structural export = new GLN_Structural(Utils.Units.pt2m(crv.GetEndPoint(0)), Utils.Units.pt2m(crv.GetEndPoint(1)), foundation);
                   export.setFix("PP");
                   export.m_radius = radius;
                   // The centre is converted even for non-arc curves, where it is still the zero
                   // vector.
                   export.m_ptCenter = Utils.Units.pt2m(center);
                   export.m_vecNormal = normal;

                   export_objects.Add(export);
               }
            }
         }

         return export_objects;
      }
      // --------------------------------------------------------------------------------------------------------
   }
}
