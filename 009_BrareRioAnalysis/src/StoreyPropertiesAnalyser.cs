/*
 * Computes per-storey mass, lateral stiffness and shear capacity for a Revit model and compares
 * each storey with its neighbour. Levels come either from a shared floor-name parameter or from
 * the floors and structural framing placed on them; DetermineStoreysToAnalyse groups those
 * elements by level. AnalyseStoreys passes each group through ComputeGeometryProperties, which
 * turns solid volumes into mass, centre of mass and plan extent. It also passes each group through
 * ComputeStiffnessProperties, which follows supporting relations in the building graph to walls
 * and columns. The constructor must succeed first, because it loads the material and cross-section
 * tables that the stiffness methods read.
 */
using BrareRio.Analysis.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Resources;


namespace BrareRio.Analysis
{
  using Autodesk.Revit.DB;
  using static BrareRio.Debug;
  using BrareRio.Utils;
  using Math = System.Math;
  using System.Diagnostics;
  using Units = BrareRio.Utils.Units;
  using Material = BrareRio.Analysis.Data.Material;
  using CrossSection = BrareRio.Analysis.Data.CrossSection;
  //! Analysis of storey mass, stiffness and capacity properties
  public class StoreyPropertiesAnalyser
  {
    public DataSet results { get; private set; }

    public StoreyPropertiesAnalyser (
      Document doc,
      StoreyPropertiesSettings settings)
    {
      if (doc == null || settings == null)
        throw new ArgumentNullException();

      _revit_document = doc;
      _settings = settings;
      BrareRio.DB.ICdb? db = CDBaseIntegration.CheckAndUpdateActiveSdb(doc, false) ? BrareRio.DB.BrarerioDB.Instance(doc).Work : null;
      if (db == null)
        throw new ArgumentNullException();

      // Both tables are built once per analyser and shared by every wall and column lookup, keyed
      // by the material and cross-section ids carried on the structural members.
      _materials = MaterialDictionary.CreateFromCdb(db.Index);
      _sections = CrossSectionDictionary.CreateFromCdb(db.Index);
    }

    /// <summary>
    /// Returns levels paired with a display name, ascending by elevation, for the caller to choose
    /// storeys from.
    /// </summary>
    public static List<Tuple<Level, string>> CollectBrarerioStructuralLevels (Document doc)
    {
      List<Tuple<Level, string>> levels = new List<Tuple<Level, string>>();

      FilteredElementCollector collector = new FilteredElementCollector (doc);
      collector.OfClass (typeof (Level));

      foreach (Level level in collector)
      {
        // Only levels whose floor-name shared parameter holds a non-blank string are kept; the
        // string becomes the display name.
        Parameter param = level.get_Parameter (SharedParameter.getParameterGUID (SharedParameter.Parameter.BRAVALIO_FLOOR_NAME));
        if (param?.HasValue == true)
        {
          string name = param.AsString();
          if (!string.IsNullOrWhiteSpace(name))
          {
            levels.Add (new Tuple<Level, string> (level, name));
          }
        }
      }

      // The fallback runs only when no level carries the parameter, so a single tagged level
      // suppresses every untagged one.
      if (levels.Count == 0)
      {
        // Fallback uses the levels that carry floors or structural framing
        Dictionary<ElementId, List<Element>> elements_per_level = DetermineStoreysToAnalyse (doc);
        foreach (KeyValuePair<ElementId, List<Element>> kv in elements_per_level)
        {
          Level? level = doc.GetElement (kv.Key) as Level;
          if (level is object)
          {
            levels.Add (new Tuple<Level, string> (level, level.Name));
          }
        }
      }

      // Sorting happens after either path, so both tagged and fallback lists come back lowest
      // elevation first.
      levels.Sort(delegate(Tuple<Level, string> a, Tuple<Level, string> b)
      {
        return a.Item1.Elevation.CompareTo(b.Item1.Elevation);
      });

      return levels;
    }

    /// <summary>
    /// Groups floors and structural framing instances by the level they sit on; levels with no such
    /// element get no key.
    /// </summary>
    public static Dictionary<ElementId, List<Element>> DetermineStoreysToAnalyse (Document doc)
    {
      ElementMulticategoryFilter category_filter = new ElementMulticategoryFilter (new BuiltInCategory[]
        {
          BuiltInCategory.OST_Floors,
          BuiltInCategory.OST_StructuralFraming
        });

      // The class filter keeps only Floor and FamilyInstance objects from the two categories, so
      // the loop below needs just these two branches.
      ElementMulticlassFilter class_filter = new ElementMulticlassFilter (new System.Type[]
      {
        typeof (Floor),
        typeof (FamilyInstance)
      });

      IList<Element> relevant_elements = new FilteredElementCollector (doc)
        .WherePasses (category_filter)
        .WherePasses (class_filter)
        .ToElements();

      Dictionary<ElementId, List<Element>> elements_per_level = new Dictionary<ElementId, List<Element>>();
      foreach (Element el in relevant_elements)
      {
        ElementId level_id = ElementId.InvalidElementId;

        // Floor Elements
        if (el is Floor)
        {
          Floor floor = el as Floor;

          level_id = floor.LevelId;
        }
        // Structural Families
        else if (el is FamilyInstance)
        {
          FamilyInstance family_instance = el as FamilyInstance;

          // A family instance with no level of its own may still be hosted on a level, which the
          // next check uses.
          level_id = family_instance.LevelId;

          // on failure try to get level from host
          if (level_id == ElementId.InvalidElementId && family_instance.Host is Level)
          {
            level_id = (family_instance.Host as Level).Id;
          }
        }
        else continue;

        // Elements without a resolvable level are skipped rather than grouped under the invalid
        // id.
        if (level_id == ElementId.InvalidElementId)
          continue;

        Level? level = doc.GetElement (level_id) as Level;

        // harvest list
        if (!elements_per_level.ContainsKey (level.Id))
        {
          elements_per_level[level.Id] = new List<Element>();
        }
        elements_per_level[level.Id].Add (el);
      }

      return elements_per_level;
    }

    /// <summary>
    /// Expects the grouping from DetermineStoreysToAnalyse and returns one result row per key that
    /// resolves to a Level, sorted by elevation.
    /// </summary>
    public List<StoreyPropertiesResults> AnalyseStoreys (Dictionary<ElementId, List<Element>> elements_per_level)
    {
      List<StoreyPropertiesResults> results = new List<StoreyPropertiesResults>();

      // Building manager
      BuildingManager? building_manager = BuildingManager.GetInitializedInstance (_revit_document);

      // A missing or empty building graph stops the analysis, since stiffness comes only from
      // graph relations.
      if ((building_manager?.BuildingGraph?.CountNodes ?? 0) < 1)
        throw new Exception (LocalResources.Instance.GetString ("FEAX_STR_ALERT_MAIN_SYSTEM_EXPORT"));

      // analyse per storey
      foreach (KeyValuePair<ElementId, List<Element>> kv in elements_per_level)
      {
        Level? level = _revit_document.GetElement (kv.Key) as Level;
        if (level is object)
        {
          List<Element> floor_elements = kv.Value;

          Tuple<double, XYZ, BoundingBoxXYZ> geometry_properties = ComputeGeometryProperties (
            building_manager!,
            floor_elements
          );

          StiffnessItem storey_stiffnesses = ComputeStiffnessProperties(
            building_manager!,
            floor_elements
          );

          // Values computed in metres, kilograms and kilonewtons are converted to internal units;
          // Elevation and ZR stay as the level's internal elevation.
          results.Add(new StoreyPropertiesResults()
          {
            LevelName = level.Name,
            Elevation = level.Elevation,
            Lx        = Units.toInternal(geometry_properties.Item3.Max.X-geometry_properties.Item3.Min.X, UnitTypeId.Meters),
            Ly        = Units.toInternal(geometry_properties.Item3.Max.Y-geometry_properties.Item3.Min.Y, UnitTypeId.Meters),
            Mass      = Units.toInternal(geometry_properties.Item1, UnitTypeId.Kilograms),
            XM        = Units.toInternal(geometry_properties.Item2.X, UnitTypeId.Meters),
            YM        = Units.toInternal(geometry_properties.Item2.Y, UnitTypeId.Meters),
            ZM        = Units.toInternal(geometry_properties.Item2.Z, UnitTypeId.Meters),
            StiffX    = Units.toInternal(storey_stiffnesses.kx, UnitTypeId.KilonewtonsPerMeter),
            StiffY    = Units.toInternal(storey_stiffnesses.ky, UnitTypeId.KilonewtonsPerMeter),
            XR        = Units.toInternal(storey_stiffnesses.center.X, UnitTypeId.Meters),
            YR        = Units.toInternal(storey_stiffnesses.center.Y, UnitTypeId.Meters),
            ZR        = level.Elevation,
            XEcc      = Units.toInternal(storey_stiffnesses.center.X - geometry_properties.Item2.X, UnitTypeId.Meters),
            YEcc      = Units.toInternal(storey_stiffnesses.center.Y - geometry_properties.Item2.Y, UnitTypeId.Meters),
            CapaX     = Units.toInternal(storey_stiffnesses.capa_x, UnitTypeId.Kilonewtons),
            CapaY     = Units.toInternal(storey_stiffnesses.capa_y, UnitTypeId.Kilonewtons)
          });
        }
      }

      // sort results by elevation
      results.Sort(delegate(StoreyPropertiesResults x, StoreyPropertiesResults y)
      {
        return x.Elevation.CompareTo(y.Elevation);
      });

      // After sorting, results[i-1] is the lower storey, and its ratios divide its values by those
      // of the storey above. Example: StiffX 200 below and 100 above gives RatioStiffX = 2. The
      // topmost row gets no ratio from this loop, and any divisor not above 1e-6 leaves that ratio
      // unset.
      for (int i = 1; i < results.Count; ++i)
      {
        StoreyPropertiesResults upper = results[i-1];
        StoreyPropertiesResults lower = results[i];

        if (lower.StiffX > 1e-6)
        {
          upper.RatioStiffX = upper.StiffX / lower.StiffX;
        }
        if (lower.StiffY > 1e-6)
        {
          upper.RatioStiffY = upper.StiffY / lower.StiffY;
        }

        if (lower.CapaX > 1e-6)
        {
          upper.RatioCapaX = upper.CapaX / lower.CapaX;
        }
        if (lower.CapaY > 1e-6)
        {
          upper.RatioCapaY = upper.CapaY / lower.CapaY;
        }
      }

      return results;
    }

    /// <summary>
    /// Returns the total mass, the mass-weighted centre and the plan bounding box of all solids of
    /// the given elements. The building_manager argument is not read.
    /// </summary>
    private Tuple<double, XYZ, BoundingBoxXYZ> ComputeGeometryProperties(
      BuildingManager building_manager,
      List<Element> floor_elements)
    {
      double floor_mass = 0.0;
      XYZ center_of_mass = new XYZ(0.0, 0.0, 0.0);
      // The sentinel corners are replaced by the first solid found. With no qualifying solid, the
      // box keeps them, so Max minus Min comes out negative.
      double [] min_corner = new double[3] {1.0E30, 1.0E30, 1.0E30};
      double [] max_corner = new double[3] {-1.0E30, -1.0E30, -1.0E30};

      foreach (Element floor_element in floor_elements)
      {
        // Every element gets this density, so the mass depends only on solid volume.
        double specific_mass = 2500; // kg/m3

        Options options = new Options();
        options.ComputeReferences = true;
        options.DetailLevel = ViewDetailLevel.Fine;

        GeometryElement geometry_element = floor_element.get_Geometry (options);

        // Only objects that are directly Solid count; other geometry objects in the element's
        // geometry are passed over.
        foreach (GeometryObject geometry_object in geometry_element)
        {
          if (geometry_object is Solid)
          {
            Solid solid = geometry_object as Solid;

            // Empty or degenerate solids are skipped so they neither add mass nor widen the box.
            if (solid.SurfaceArea < 1e-6 || solid.Volume < 1e-6)
              continue;

            BoundingBoxXYZ geometry_bb = solid.GetBoundingBox();

            // store corners converted from internal format
            XYZ min = Units.fromInternal (geometry_bb.Min);
            XYZ max = Units.fromInternal (geometry_bb.Max);
            min_corner[0] = Math.Min(min_corner[0], min.X);
            min_corner[1] = Math.Min(min_corner[1], min.Y);
            min_corner[2] = Math.Min(min_corner[2], min.Z);

            max_corner[0] = Math.Max(max_corner[0], max.X);
            max_corner[1] = Math.Max(max_corner[1], max.Y);
            max_corner[2] = Math.Max(max_corner[2], max.Z);

            double floor_volume = Units.fromInternal(solid.Volume, UnitTypeId.CubicMeters);
            floor_mass += floor_volume * specific_mass;

            XYZ centroid = Units.fromInternal(solid.ComputeCentroid ());
            // Each centroid is weighted by its mass and the sum is divided by the total mass
            // below. Two equal solids with centroids at x = 0 and x = 4 give a centre at x = 2.
            center_of_mass += centroid * floor_volume * specific_mass;
          }
        }
      }

      BoundingBoxXYZ min_max = new BoundingBoxXYZ();
      min_max.set_Bounds (0, new XYZ (min_corner[0], min_corner[1], min_corner[2]));
      min_max.set_Bounds (1, new XYZ (max_corner[0], max_corner[1], max_corner[2]));

      // With no mass the centre stays at the origin instead of dividing by zero.
      if (floor_mass > 1e-6)
      {
        center_of_mass /= floor_mass;
      }

      return new Tuple<double, XYZ, BoundingBoxXYZ> (floor_mass, center_of_mass, min_max);
    }

    /// <summary>
    /// Sums wall and column contributions over every element that supports the storey's elements,
    /// following ToSupportingElement relations from the building graph.
    /// </summary>
    private StiffnessItem ComputeStiffnessProperties(
      BuildingManager building_manager,
      List<Element> floor_elements)
    {
      BuildingGraph building_graph = building_manager.BuildingGraph;

      List<BuildingGraph.Relation> relations = building_graph.AdjacentRelations (floor_elements, BuildingGraph.Relation.TypeEnum.ToSupportingElement);

      StiffnessItem results = new StiffnessItem();

      double center_x = 0.0f;
      double center_y = 0.0f;

      foreach (BuildingGraph.Relation r in relations)
      {
        StiffnessItem r_stiffnesses;

        if (r.Target.MemberType == BuildingGraph.Node.MemberTypeEnum.Wall)
        {
          r_stiffnesses = ComputeWallStiffnessXY(building_manager, r);
        }
        else if (r.Target.MemberType == BuildingGraph.Node.MemberTypeEnum.Column)
        {
          r_stiffnesses = ComputeColumnStiffnessXY (building_manager, r);
        }
        else continue;

        results.kx += r_stiffnesses.kx;
        results.ky += r_stiffnesses.ky;
        results.kx_shear += r_stiffnesses.kx_shear;
        results.ky_shear += r_stiffnesses.ky_shear;
        // Each member centre is already normalised, so multiplying it by its own ky restores its
        // weighted sum. The storey centre then equals weighting over all connectors. Example:
        // members with ky 1 at x = 0 and ky 3 at x = 4 give center_x = 12 / 4 = 3.
        center_x += r_stiffnesses.center.X * r_stiffnesses.ky;
        center_y += r_stiffnesses.center.Y * r_stiffnesses.kx;
        results.capa_x += r_stiffnesses.capa_x;
        results.capa_y += r_stiffnesses.capa_y;
      }

      // If no member contributes stiffness in a direction, that coordinate of the centre stays 0.
      if (results.ky > 1e-6)
      {
        center_x /= results.ky;
      }
      if (results.kx > 1e-6)
      {
        center_y /= results.kx;
      }

      results.center = new XYZ (center_x, center_y, 0.0);

      return results;
    }

    /// <summary>
    /// Treats each linear connector of a wall relation as a cantilever of the wall height and
    /// splits its shear and bending stiffness into global x and y. Shear area times the allowable
    /// stress gives the capacity.
    /// </summary>
    private StiffnessItem ComputeWallStiffnessXY(
      BuildingManager building_manager,
      BuildingGraph.Relation r)
    {
      Wall? wall = _revit_document.GetElement(r.Target.Member) as Wall;
      if (wall is null)
        throw new ArgumentNullException();

      // These defaults apply when the wall lacks a usable height parameter or no material or
      // section data is found.
      double h = 3.0;
      double material_E = 2.0E7;
      double material_G = 7.0E6;
      double thickness = 0.2;

      DBUtils.Parameters.readParameter (wall, BuiltInParameter.WALL_USER_HEIGHT_PARAM, out h);
      h = Units.fromInternal (h, UnitTypeId.Meters);
      BrareRio.Debug.rvt_assert(h > 0.0);

      // Retrieve wall material properties

      if (r.Target.StructuralMember is BuildingGraph.StructuralAreaMember wall_sam)
      {
        // E and G replace the defaults only when the member's material id is in the table; the
        // thickness is taken from the area member either way.
        if (_materials.TryGetValue (wall_sam.MaterialId, out Material? wall_material))
        {
          material_E = wall_material.E;
          material_G = wall_material.G;
        }

        rvt_assert(wall_material is object);

        thickness = wall_sam.ThicknessConstant;
      }

      StiffnessItem result = new StiffnessItem();

      double center_x  = 0.0;
      double center_y  = 0.0;

      double sigma_c = _settings.AllowableShearStressConcrete;

      // per connector
      foreach (BuildingGraph.Connector r_connector in r.Connectors)
      {
        if (r_connector is BuildingGraph.ConnectorLinear connector)
        {
          // compute stiffness in both lateral directions

          XYZ p0 = Units.fromInternal (connector.Geometry.GetEndPoint (0));
          XYZ p1 = Units.fromInternal (connector.Geometry.GetEndPoint (1));
          double wall_l = p0.DistanceTo (p1);
          double wall_angle = Math.Atan2 (p1.Y - p0.Y, p1.X - p0.X);
          double wall_c = Math.Cos (wall_angle);
          double wall_s = Math.Sin (wall_angle);

          double wall_As = 0.0;
          double wall_Ia = 0.0;
          double wall_Ib = 0.0;
          // Each setting switches one stiffness term on; a switched-off term stays 0, so settings
          // can reduce a wall to shear only or bending only.
          if (_settings.ConsiderWallShearStiffness)
          {
            wall_As = wall_l * thickness;
          }
          if (_settings.ConsiderWallBendingInPlane)
          {
            wall_Ia = thickness * Math.Pow(wall_l, 3.0) / 12.0;
          }
          if (_settings.ConsiderWallBendingLateral)
          {
            wall_Ib = wall_l * Math.Pow(thickness, 3.0) / 12.0;
          }
          // The connector direction projects the terms onto the axes. Example: a 4 m wall along x
          // with thickness 0.2 gives As = 0.8, Ia ≈ 1.067 and Ib ≈ 0.0027. At angle 0, x gets the
          // shear area 0.8 and Ia, while y gets no shear and only Ib.
          double wall_shear_integral_x = Math.Abs(wall_As * wall_c);
          double wall_shear_integral_y = Math.Abs(wall_As * wall_s);
          double wall_bending_integral_x = Math.Abs(wall_Ia*wall_c*wall_c + wall_Ib*wall_s*wall_s);
          double wall_bending_integral_y = Math.Abs(wall_Ia*wall_s*wall_s + wall_Ib*wall_c*wall_c);

          // The fixation degree is clamped to [0, 1], so 1.5 acts as 1 and a negative value as 0.
          double rotational_degree = Math.Min(1.0, Math.Max(0.0, _settings.WallBendingFixationDegree));
          rvt_assert(rotational_degree > 0.0);

          // Bending stiffness 3·E·I·degree/h³ and shear stiffness G·A/h are added together per
          // direction below; the shear part is also kept separately.
          double cantilever_kx_plus_top_bottom = 3.0 * material_E * wall_bending_integral_x * rotational_degree / Math.Pow(h, 3.0);
          double cantilever_kx_shear = material_G * wall_shear_integral_x / h;

          double cantilever_ky_plus_top_bottom = 3.0 * material_E * wall_bending_integral_y * rotational_degree / Math.Pow(h, 3.0);
          double cantilever_ky_shear = material_G * wall_shear_integral_y / h;

          XYZ wall_center = 0.5 * (p0 + p1);

          result.capa_x += sigma_c * wall_shear_integral_x;
          result.capa_y += sigma_c * wall_shear_integral_y;
          result.kx += cantilever_kx_plus_top_bottom + cantilever_kx_shear;
          result.ky += cantilever_ky_plus_top_bottom + cantilever_ky_shear;
          result.kx_shear += cantilever_kx_shear;
          result.ky_shear += cantilever_ky_shear;
          // As in the storey sum, x of the centre is weighted by y stiffness and y by x stiffness,
          // using each connector's midpoint.
          center_x += wall_center.X * (cantilever_ky_plus_top_bottom + cantilever_ky_shear);
          center_y += wall_center.Y * (cantilever_kx_plus_top_bottom + cantilever_kx_shear);
        }
      }

      if (result.ky > 1e-6)
      {
        center_x /= result.ky;
      }
      if (result.kx > 1e-6)
      {
        center_y /= result.kx;
      }

      result.center = new XYZ (center_x, center_y, 0.0);

      return result;
    }

    /// <summary>
    /// Gives a column's bending stiffness in x and y at its point connector. When column bending is
    /// switched off, or the line member has zero length, stiffness is zero and only the centre is
    /// set. A zero-stiffness result adds no weight to the storey centre.
    /// </summary>
    private StiffnessItem ComputeColumnStiffnessXY(
      BuildingManager building_manager,
      BuildingGraph.Relation r)
    {
      Element? column = _revit_document.GetElement(r.Target.Member);
      if (column is null)
        throw new ArgumentNullException();

      // Only the first connector is used and it must be a point connector; anything else throws.
      BuildingGraph.ConnectorPoint? column_connector = r.Connectors.FirstOrDefault() as BuildingGraph.ConnectorPoint;
      if (column_connector is null)
        throw new InvalidOperationException();

      XYZ center = Units.fromInternal (column_connector.Geometry.Coord);


      StiffnessItem result = new StiffnessItem()
      {
        center = center
      };

      if (!_settings.ConsiderColumnBending)
        return result;

      // Defaults describe a square 0.3 by 0.3 section with the area and second moment that follow
      // from that side; they apply when no line member or no matching section is found.
      double column_h = 3.0; // default height

      // Square column geometry
      double column_area = 0.09;
      double column_I_weak = Math.Pow (0.3, 4.0) / 12.0;
      double column_I_strong = column_I_weak;

      double material_E = 20000.0;
      double material_G = 7000.0;

      Transform derived_cs = new Transform (Transform.Identity);

      if (r.Target.StructuralMember is BuildingGraph.StructuralLineMember sam)
      {
        column_h = Units.fromInternal (sam.Length, UnitTypeId.Meters);

        if (column_h == 0.0)
          return result;

        // Get additional properties out of the section and material
        if (_sections.TryGetValue (sam.CrossSectionId, out CrossSection? section) == true)
        {
          material_E = section.Physics.E;
          material_G = section.Physics.G;

          column_area = section.Physics.A;
          column_I_weak = section.Physics.Iy;
          column_I_strong = section.Physics.Iz;
        }

        rvt_assert(section is object);

        // Decide on weak or strong axis to the global ones with the lower angle
        derived_cs = sam.CoordinateSystem;
      }

      // The angle comes from the horizontal projection of the member's local z axis. For the
      // identity transform, that axis is vertical and Atan2(0, 0) gives 0, so Ix takes the weak
      // value and Iy the strong one.
      double column_angle = Math.Atan2(derived_cs.BasisZ.Y, derived_cs.BasisZ.X);
      
      double column_c = Math.Cos (column_angle);
      double column_s = Math.Sin (column_angle);
      // Blends the two second moments by the squared cosine and sine of that angle, the same
      // projection used for walls.
      double column_Ix = Math.Abs(column_I_weak*column_c*column_c + column_I_strong*column_s*column_s);
      double column_Iy = Math.Abs(column_I_weak*column_s*column_s + column_I_strong*column_c*column_c);

      double rotational_degree = Math.Min(1.0, Math.Max(0.0, _settings.ColumnBendingFixationDegree));
      rvt_assert(rotational_degree > 0.0);

      // Cantilever bending stiffness 3·E·I·degree/h³ with the clamped fixation degree; columns add
      // no shear stiffness and no capacity.
      result.kx = 3.0 * material_E * column_Ix * rotational_degree / Math.Pow(column_h, 3.0);
      result.ky = 3.0 * material_E * column_Iy * rotational_degree / Math.Pow(column_h, 3.0);

      return result;
    }


    #region Members
    /// <summary>
    /// Accumulator for one member or one whole storey. kx and ky include the shear parts that
    /// kx_shear and ky_shear also hold; center is in plan, with z set to 0.
    /// </summary>
    private class StiffnessItem
    {
      public double kx;
      public double ky;
      public double kx_shear; // wall shear stiffness
      public double ky_shear; // wall shear stiffness
      public double capa_x;
      public double capa_y;
      public XYZ center;
    }

    private Document _revit_document;
    private StoreyPropertiesSettings _settings;

    private CrossSectionDictionary _sections;
    private MaterialDictionary _materials;
    #endregion
  }
}
