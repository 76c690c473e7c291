/*
 * Manages prestressing systems by integer number: lists pairs, creates, imports, edits with a ref
 * name and deletes in bulk; unlike materials, validation checks one system and returns a string.
 */
using System.Collections.Generic;
using System.Windows;

namespace BrareRio.Analysis
{
    public interface IPrestressingSystemManagment
    {
        IEnumerable<(int Number, string Name)> ListPrestressingSystems();

        bool CreatePrestressingSystem(out int number, out string name);

        bool ImportPrestressingSystem();

        bool EditPrestressingSystem(int number, ref string name);

        bool DeletePrestressingSystems(IEnumerable<int> numbers);

        string ValidatePrestressingSystem(int number);

    }
}
