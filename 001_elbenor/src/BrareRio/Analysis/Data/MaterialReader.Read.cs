/*
 * Turns stored material records into Material objects. ReadMaterial picks the subclass from the
 * record kind, and only concrete adds strengths of its own. It then copies the id, designation,
 * moduli, Poisson's ratio and unit weight shared by every kind. GetMaterialNumbers lists the
 * stored numbers.
 */
using System.Collections.Generic;
using elbenor.fea;
using fea = elbenor.fea;

namespace BrareRio.Analysis.Data
{
    public partial class MaterialReader
    {
        /// <summary>The material with the given number, as its kind (concrete, steel, wood); null when there is none.</summary>
        public unsafe Material ReadMaterial(int number)
        {
            MaterialRecord r = default(MaterialRecord);
            // Null covers two cases: no data is open, or there is no record under this number.
            if (_pData == null || !fea.MaterialReader.Read(_pData, number, out r))
                return null;
            Material m;
            switch (r.kind)
            {
                case MaterialRecord.Concrete:
                    // The record's fk becomes fck and its ft becomes ftm.
                    m = new MaterialConcrete { fck = r.fk, ftm = r.ft };
                    break;
                case MaterialRecord.Steel:
                    m = new MaterialSteel();
                    break;
                case MaterialRecord.Wood:
                    m = new MaterialWood();
                    break;
                // Unknown kinds fall back to a plain Material, which still receives the common
                // values below.
                default:
                    m = new Material();
                    break;
            }
            m.Id = r.nr;
            m.Designation = r.Designation;
            m.E = r.E;
            m.G = r.G;
            m.mue = r.mue;
            m.gam = r.gam;
            return m;
        }

        /// <summary>The numbers of all stored materials, ascending.</summary>
        public unsafe List<int> GetMaterialNumbers()
        {
            return _pData == null ? new List<int>() : fea.MaterialReader.GetNumbers(_pData);
        }
    }
}
