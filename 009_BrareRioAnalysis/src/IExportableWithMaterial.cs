/*
 * An exportable element with its Revit material, assigned Brarerio material and reinforcement
 * material ids, and a unique material key.
 */
using Autodesk.Revit.DB;


namespace BrareRio.Analysis
{
    public interface IExportableWithMaterial
    {
        Element Element { get; }

        Material Material { get; }

        int BrarerioMaterialId { get; set; }

        int BrarerioReinforcementMaterialId { get; set; }

        string CreateUniqueMaterialKey();

    }
}
