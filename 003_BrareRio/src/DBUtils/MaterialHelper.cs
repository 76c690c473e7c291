/*
 * Finds an element's structural material and reads that material's structural asset.
 * getStructuralAsset resolves the asset through the material's document, getMaterialType maps its
 * class to a material type, and getMaterialProperties converts its values out of Revit's internal
 * units. A missing link gives InvalidElementId, Undefined or false rather than an exception.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// The structural material of elements and what its structural asset says.
    /// </summary>
    public static class MaterialHelper
    {
        /// <summary>
        /// The structural material of the element, else of its type; InvalidElementId when neither
        /// names one.
        /// </summary>
        public static ElementId getElementMaterial(Element element)
        {
            if (element == null)
                return ElementId.InvalidElementId;

            Parameter param = element.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM);
            if (param == null || !param.HasValue)
            {
                // An element without a document or a type leaves param null here and ends with
                // InvalidElementId below.
                Element type = element.Document?.GetElement(element.GetTypeId());
                param = type?.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM);
            }

            if (param == null || !param.HasValue)
                return ElementId.InvalidElementId;

            return param.AsElementId();
        }

        /// <summary>
        /// The kind of material its structural asset gives (metals by their sub class); Undefined
        /// when it has none.
        /// </summary>
        public static StructuralMaterialType getMaterialType(Material material)
        {
            StructuralAsset asset = getStructuralAsset(material);
            if (asset == null)
                return StructuralMaterialType.Undefined;

            switch (asset.StructuralAssetClass)
            {
                case StructuralAssetClass.Concrete:
                    return StructuralMaterialType.Concrete;
                case StructuralAssetClass.Wood:
                    return StructuralMaterialType.Wood;
                case StructuralAssetClass.Metal:
                    // Metals are told apart only by the sub class text: a case-insensitive
                    // "alumin" match, as in "Aluminum" or "Aluminium", gives Aluminum; a null or
                    // other sub class gives Steel.
                    return (asset.SubClass ?? "").ToLowerInvariant().Contains("alumin") ? StructuralMaterialType.Aluminum : StructuralMaterialType.Steel;
                case StructuralAssetClass.Undefined:
                    return StructuralMaterialType.Undefined;
                default:
                    return StructuralMaterialType.Other;
            }
        }

        /// <summary>
        /// Reads the material's structural asset: false, with empty properties, when it has none.
        /// </summary>
        public static bool getMaterialProperties(Material material, out MaterialProperties properties)
        {
            // Created before the asset check, so the out value is never null, even when false is
            // returned.
            properties = new MaterialProperties();
            StructuralAsset asset = getStructuralAsset(material);
            if (asset == null)
                return false;

            properties.Class = getMaterialType(material);
            // Revit keeps stresses in kg/(ft·s²); for example, an internal 9,144,000 converts to
            // 30 N/mm².
            properties.ConcreteCompression = UnitUtils.ConvertFromInternalUnits(asset.ConcreteCompression, UnitTypeId.NewtonsPerSquareMillimeter);
            properties.YieldStress = UnitUtils.ConvertFromInternalUnits(asset.MinimumYieldStress, UnitTypeId.NewtonsPerSquareMillimeter);
            properties.TensileStrength = UnitUtils.ConvertFromInternalUnits(asset.MinimumTensileStrength, UnitTypeId.NewtonsPerSquareMillimeter);
            properties.WoodBendingStrength = UnitUtils.ConvertFromInternalUnits(asset.WoodBendingStrength, UnitTypeId.NewtonsPerSquareMillimeter);
            properties.Density = UnitUtils.ConvertFromInternalUnits(asset.Density, UnitTypeId.KilogramsPerCubicMeter);
            return true;
        }

        private static StructuralAsset getStructuralAsset(Material material)
        {
            // A null and an invalid asset id both mean the material has no structural asset.
            if (material == null || material.StructuralAssetId == null || material.StructuralAssetId == ElementId.InvalidElementId)
                return null;

            // The as cast gives null when the id names some other kind of element, so no asset is
            // returned.
            PropertySetElement propertySet = material.Document?.GetElement(material.StructuralAssetId) as PropertySetElement;
            return propertySet?.GetStructuralAsset();
        }
    }
}
