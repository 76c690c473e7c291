/*
 * Manages cross sections by integer number: lists number-name pairs, gives a WPF brush per number,
 * and creates, copies, imports, edits, deletes and validates them, with complaint strings. Create
 * and copy hand back the number and name through out parameters.
 */
using System.Collections.Generic;


namespace BrareRio.Analysis
{
    public interface ICrossSectionsManagment
    {
        IEnumerable<(int Number, string Name)> ListCrossSections();

        System.Windows.Media.Brush GetBrush(int number);

        bool CreateCrossSection(out int number, out string name);

        bool CopyCrossSection(int source, out int number, out string name);

        bool ImportCrossSection(); 

        bool EditCrossSection(int number, ref string name);

        bool DeleteCrossSections(IEnumerable<int> numbers);

        bool ValidateCrossSections(int[] numbers, out string[] complaints);

        void GetCrossSectionInfos(int[] numbers, out string[] infos);

        bool IsCrossSectionEditable(int number);

    }
}
