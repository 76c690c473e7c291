/*
 * Creates foundation exportables from point boundary conditions hosted on structural columns and
 * from structural foundation family instances. Footing instances are classified by exact family
 * name into isolated, sleeve or block footings, each built by its own exportable type at a
 * location converted to metres. Unmatched families get a plain foundation exportable. Each footing
 * gets an inverted rotation transform and a position text from its Mark parameter, with a single
 * space as the fallback.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Exportables;
using BrareRio.Analysis.Properties;
using BrareRio.DBUtils;
using System.Collections.Generic;
using Debug = BrareRio.Debug;
using Math = BrareRio.Utils.Math;

namespace BrareRio.Analysis
{
   /// <summary>
   // Documentation for some Parameterss can be found here:
   // https://knowledge.autodesk.com/support/revit-products/getting-started/caas/sfdcarticles/sfdcarticles/Autodesk-Revit-families-recommended-instance-and-type-parameter-names.html
   // </summary>
   internal static class FoundationExportManager
   {
      // Category: Structural Foundations
      private const string ct_famNameIsolated = "Einzelfundament";
      /// <summary>
      /// Matched exactly and case-sensitively against the family name in getFoundationType.
      /// </summary>
      private const string ct_famNameSleeve = "Köcherfundament";
      private const string ct_famNameBlock = "Blockfundament";

      /// <summary>
      /// getFoundationType only ever returns Undefined, Isolated, Sleeve or Block.
      /// </summary>
      public enum FoundationType
      {
         Undefined = 0,
         Isolated = 1,
         Sleeve = 2,
         Block = 3,
         Strip = 4,
         LShaped = 5
      };

      /// <summary>
      /// Built fresh on each access as the identity with Y and Z negated. This equals a 180-degree
      /// rotation about X, with the determinant staying +1.
      /// </summary>
      public static Transform FootingSystem
      {
         get 
         {
            Transform trans = Transform.Identity;
            trans.BasisY = -trans.BasisY;
            trans.BasisZ = -trans.BasisZ;

            return trans;
         }
      }

      //--------------------------------------------------------------------------
      /// <summary>
      // point foundations
      // </summary>
      public static IList<IExportable> createExportables(BoundaryConditions bCond)
      {
         List<IExportable> export_objects = new List<IExportable>();

         // ccs stays null unless the host coordinate system is used and found; the exportable then
         // falls back to the identity.
         Transform ccs = null;
         double rotation = 0; //of the coordinate system
         if (BoundaryConditionsExportManager.usesHostCoordinateSystem(bCond)) {
            bool success = BoundaryConditionsExportManager.geHostCoordinateSystemInRevitCordinates(bCond, out ccs, out rotation);
            if (!success) {
               Debug.rvt_assert(false);
               Application.Instance.logError(string.Format(
                        "BoundaryConditionsExportManager: Failed to determine coordinate system of host element for boundary element {0}.", bCond.Id));
               ccs = null; //revert to identity
            }
         }

         // Only point supports are handled; any other support type asserts and yields an empty
         // list.
         AnalyticalSupportType bType = BoundaryConditionsExportManager.getBoundaryType(bCond);

         if (bType == AnalyticalSupportType.Point) {
            var host = BoundaryConditionsExportManager.getHostElement(bCond);
            // A point support is exported only when its host is a structural column; otherwise the
            // list stays empty.
            if (host != null && 
                host.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns) {
               var point = createPointBoundaryExportable(bCond, ccs);
               if (point != null) {
                  export_objects.Add(point);
               }
            }
         } else {
            Debug.rvt_assert(false);
         }

         return export_objects;
      }
      //--------------------------------------------------------------------------
      public static IList<IExportable> createExportables(FamilyInstance item, PropertyManager property_manager)
      {
         List<IExportable> export_objects = new List<IExportable>();
         BuiltInCategory categoryEnum = (BuiltInCategory)item.Category.Id.IntegerValue;

         // Only the structural foundation category produces an exportable; other categories assert
         // and return an empty list.
         switch (categoryEnum) {
            case BuiltInCategory.OST_StructuralFoundation: {
               var footing = createFootingExportable(item, property_manager);
               if (footing != null) {
                  export_objects.Add(footing);
               }
            }
            break;
            default:
               Debug.rvt_assert(false);
               break;
         }

         return export_objects;
      }
      //--------------------------------------------------------------------------
      static IExportable createPointBoundaryExportable(BoundaryConditions bCond, Transform hostCoordinateSytem)
      {
         BrareRio.Analysis.Exportables.StructuralFoundation export = 
            new BrareRio.Analysis.Exportables.StructuralFoundation(bCond);
         // A null host system means the identity transform is used.
         Transform ccs = hostCoordinateSytem ?? Transform.Identity;
         export.setCoordinateSystem(ccs);

         export.TypeOfFoundation = FoundationExportManager.FoundationType.Undefined;
         // A single space serves as the empty position text, the same fallback getMarkParameter
         // uses.
         export.Position = " ";
         //Getting the data from the Point BoundaryConditions elemt in the next step:
         export.Location = Utils.Units.pt2m(bCond.Point);

         return export;
      }
      //--------------------------------------------------------------------------
      static IExportable createFootingExportable(FamilyInstance item, PropertyManager property_manager)
      {
         // determine type of foundation
         FoundationExportManager.FoundationType type = getFoundationType(item);

         // get location of foundation
         XYZ pos = Utils.Units.pt2m((item.Location as LocationPoint).Point);

         // get Exportable
         BrareRio.Analysis.Exportables.StructuralFoundation footing;
         // Each supported type has its own exportable class; isolated footings also receive their
         // type through the constructor.
         switch (type) {
            case FoundationExportManager.FoundationType.Isolated:
               footing = new IsolatedFoundation(item, pos, property_manager,
                                                  FoundationExportManager.FoundationType.Isolated);
               break;
            case FoundationExportManager.FoundationType.Block:
               footing = new BlockFoundation(item, pos, property_manager);
               break;
            case FoundationExportManager.FoundationType.Sleeve:
               footing = new SleeveFoundation(item, pos, property_manager);
               break;
            default:
               Debug.rvt_assert(false, "Foundation Type is not supported");
               // The fallback gets its location set here, since this constructor takes only the
               // element.
               footing = new BrareRio.Analysis.Exportables.StructuralFoundation(item);
               footing.Location = pos;
               break;
         }

         // The type is set after construction in every branch, so Undefined is recorded for the
         // fallback too.
         footing.TypeOfFoundation = type;

         // BrareRio designLCS uses a right-hand coordinate system 
         // Revit uses a left-hand system for the footing
         // Hence, get the negative rotation and invert it for the inverted coordinate system
         Transform rot = Transform.Identity;
         // The location point's rotation about Z is in radians; zero keeps the identity transform.
         double location_point_rotation = (item.Location as LocationPoint).Rotation;
         if (!Math.isEqual(location_point_rotation, 0)) {
            rot = Transform.CreateRotation(rot.BasisZ, location_point_rotation);
         }
         // cs-transform should be the inverse of the coordinate system of the foundation
         footing.setCoordinateSystem(rot.Inverse);

         // Longer marks only trigger a warning; the full text is kept on the exportable.
         footing.Position = getMarkParameter(item);
         if (footing.Position.Length > 4) {
            MessageBox.warning("The number of characters in Mark parameter should be less than 4. The Mark will be trimmed by Footing.");
         }

         return footing;
      }

      static FoundationExportManager.FoundationType getFoundationType(FamilyInstance item)
      {
         switch (item.Symbol.FamilyName) {
            case ct_famNameIsolated:
               return FoundationExportManager.FoundationType.Isolated;
            case ct_famNameSleeve:
               return FoundationExportManager.FoundationType.Sleeve;
            case ct_famNameBlock:
               return FoundationExportManager.FoundationType.Block;
            default:
               return FoundationExportManager.FoundationType.Undefined;
         }
      }

      static string getMarkParameter(Element item)
      {
         // Both a missing parameter and a null or empty value yield a single space rather than an
         // empty string.
         if (!Parameters.hasParameter(item, BuiltInParameter.ALL_MODEL_MARK)) { return " "; }

         string value;
         Parameters.readParameter(item, BuiltInParameter.ALL_MODEL_MARK, out value);

         if (!string.IsNullOrEmpty(value)) {
            return value;
         }

         return " ";
      }
      //--------------------------------------------------------------------------
   }
}
