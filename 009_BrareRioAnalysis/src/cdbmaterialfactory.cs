/*
 * Turns Revit materials into numbered materials in the work database, using the lower-level
 * CdbMaterialInterface. The class keeps its own set of material numbers already in the database,
 * so free-number lookups and contains checks never query the database again. Each create call adds
 * its number to that set, which keeps GetFreeMaterialNumber consistent with what was created.
 * Dispose releases the underlying interface, so the object must not be used afterwards.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.Analysis
{
  // Description:
  //  The CdbMaterialFactory class provides a simplified interface for material
  //  based on the existing CdbMaterialInterface.
  //  It does not create any Materials in Revit, but will auto create the needed material
  //  in WORK.
  //  If no material is provided then concrete with a strength of 30MPa is created.
  public class CdbMaterialFactory
    :
    System.IDisposable
  {
    /// <summary>
    /// The number set is filled once, here, with the keys of the WING_MAT keyword; materials added
    /// to the database by other code later are not seen.
    /// </summary>
    public CdbMaterialFactory(Document doc, DB.ICdb sdb)
    {
      _document = doc;
      _factory = new CdbMaterialInterface(sdb.Index);
      _sdb_materials = new System.Collections.Generic.HashSet<int>();
      sdb.getKeysForKwh((int)DB.KW_TYPE.WING_MAT, _sdb_materials);
    }
    public void Dispose()
    {
      _factory.Dispose();
    }

    // Description:
    //  Get a new valid material number.
    public int GetFreeMaterialNumber()
    {
      // Returns the lowest unused number starting at 1: with {1, 2, 4} taken it returns 3. It does
      // not reserve the number, so two calls without a create in between return the same value.
      var material_number = 1;
      while (_sdb_materials.Contains(material_number))
      {
        ++material_number;
      }
      return material_number;
    }
    public bool CdbContainsMaterial(int material_id)
    {
      return _sdb_materials.Contains(material_id);
    }
    /// <summary>
    /// Returns true on every path; an unreadable or unsupported material falls back to concrete
    /// with strength 30.0 instead of failing.
    /// </summary>
    public bool CreateMaterial(Material material, int material_id)
    {
      if (material == null)
      {
        // A null material is reported with an empty element list, because there is no element id
        // to attach to the message.
        _factory.createConcrete(material_id, 30.0);
        Revit.Supplements.FailureHandler.AddMessage(Revit.Supplements.FailureHandler.FailureCode.CO_CMD_MAT_DEFAULT_CREATED, new System.Collections.Generic.List<ElementId>());
        _sdb_materials.Add(material_id);
        return true;
      }

      if (!DBUtils.MaterialHelper.getMaterialProperties(material, out var mat_props))
      {
        _factory.createConcrete(material_id, 30.0);
        Revit.Supplements.FailureHandler.AddMessage(Revit.Supplements.FailureHandler.FailureCode.CO_CMD_MAT_DEFAULT_CREATED, material.Id);
        _sdb_materials.Add(material_id);
        return true;
      }

      switch (mat_props.Class)
      {
        case StructuralMaterialType.Concrete:
          _factory.createConcrete(material_id, mat_props.ConcreteCompression);
          break;
        case StructuralMaterialType.Steel:
          var steel_type = CdbMaterialInterface.SteelType.StructuralSteel;
          _factory.createSteel(material_id, steel_type, mat_props.YieldStress, mat_props.TensileStrength);
          break;
        case StructuralMaterialType.Aluminum:
          var aluminium_type = CdbMaterialInterface.AluminiumType.GeneralAluminium;
          _factory.createAluminium(material_id, aluminium_type, mat_props.YieldStress, mat_props.TensileStrength);
          break;
        case StructuralMaterialType.Wood:
          var wood_type = CdbMaterialInterface.WoodType.SolidSoftWood;
          // Wood receives a hundredth of the Revit density, so 500 is passed as 5.0.
          var density = mat_props.Density / 100.0;
          _factory.createWood(material_id, wood_type, mat_props.WoodBendingStrength, density);
          break;
        // Structural classes other than the four handled above become default concrete, but unlike
        // the fallbacks above, no message is added.
        default:
          _factory.createConcrete(material_id, 30.0);
          break;
      }

      _sdb_materials.Add(material_id);
      return true;
    }
    /// <summary>
    /// Only a readable steel material is taken over; anything else, including null, becomes
    /// reinforcing steel with 500.0 and a tensile strength of 0.0.
    /// </summary>
    public bool CreateReinforcementMaterial(Material material, int material_id)
    {
      if (material != null)
      {
        if (DBUtils.MaterialHelper.getMaterialProperties(material, out var mat_props) &&
            mat_props.Class == StructuralMaterialType.Steel)
        {
          var steel_type = CdbMaterialInterface.SteelType.ReinforcingSteel;
          _factory.createSteel(material_id, steel_type, mat_props.YieldStress, mat_props.TensileStrength);

          _sdb_materials.Add(material_id);
          return true;
        }
      }

      const double default_sigma_s = 500.0;
      _factory.createSteel(material_id, CdbMaterialInterface.SteelType.ReinforcingSteel, default_sigma_s, 0.0);
      _sdb_materials.Add(material_id);
      return true;
    }
    private Document _document;
    private CdbMaterialInterface _factory;
    private System.Collections.Generic.HashSet<int> _sdb_materials;
  }
}
