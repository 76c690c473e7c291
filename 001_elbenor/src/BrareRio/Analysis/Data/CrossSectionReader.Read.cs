using System.Collections.Generic;
using fea = elbenor.fea;

namespace BrareRio.Analysis.Data
{
    public partial class CrossSectionReader
    {
        /// <summary>The cross section with the given number; null when there is none.</summary>
        public unsafe CrossSection ReadSection(int id)
        {
            fea.CrossSectionRecord r = default(fea.CrossSectionRecord);
            if (_pData == null || !fea.CrossSectionReader.Read(_pData, id, out r))
                return null;
            return new CrossSection(_pData->cdb_index, r);
        }

        /// <summary>The numbers of all stored cross sections, ascending.</summary>
        public unsafe List<int> GetSectionIds()
        {
            return _pData == null ? new List<int>() : fea.CrossSectionReader.GetIds(_pData);
        }
    }
}
