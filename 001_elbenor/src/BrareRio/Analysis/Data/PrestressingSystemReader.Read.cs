using System.Collections.Generic;
using System.Linq;
using fea = elbenor.fea;

namespace BrareRio.Analysis.Data
{
    public partial class PrestressingSystemReader
    {
        /// <summary>All prestressing systems of the database, by ascending number.</summary>
        public unsafe List<PrestressingSystem> ReadSystems()
        {
            if (_pReader == null)
                return new List<PrestressingSystem>();
            return fea.PrestressingSystemDataReader.ReadAll(_pReader).Select(PrestressingSystem.FromRecord).ToList();
        }

        /// <summary>The prestressing system with the given number; null when there is none.</summary>
        public PrestressingSystem ReadSystem(int number)
        {
            return ReadSystems().FirstOrDefault(s => s.Id == number);
        }
    }
}
