/*
 * Manages materials by integer number: lists number-name pairs, creates, imports, edits with a ref
 * name, deletes several, and validates several, returning complaint strings.
 */
using System.Collections.Generic;


namespace BrareRio.Analysis
{
    public interface IMaterialsManagement
    {
        IEnumerable<(int Number, string Name)> ListMaterials();

        bool CreateMaterial(out int number, out string name);

        bool ImportMaterial();

        bool EditMaterial(int number, ref string name);

        bool DeleteMaterials(IEnumerable<int> number);

        bool ValidateMaterials(int[] numbers, out string[] complaints);

    }
}
