// Stand-in for the native elbenor::cdb::RVTMaterialInterface: not the maker's code, written from the callers; writes material records into a CDB.
using System;
using System.Runtime.InteropServices;
using elbenor.fea;

namespace elbenor.cdb
{
    /// <summary>
    /// Writes one MaterialRecord per material number at (FeaKeys.Material, nr). Concrete gets its
    /// modulus and mean tensile strength from fck (Ecm = 22000 ((fck + 8) / 10)^0.3, fctm = 0.3
    /// fck^(2/3) up to fck 50, else 2.12 ln(1 + (fck + 8) / 10), in MPa); steel and aluminium get
    /// the usual moduli and unit weights. The designation is the kind's letter and strength.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct RVTMaterialInterface
    {
        public int cdb_index;

        public enum SteelType { ReinforcingSteel, PrestressingSteel, StructuralSteel }
        public enum AluminiumType { AluminiumPlates, GeneralAluminium, CastAluminium }
        public enum WoodType { SolidSoftWood, GluedLaminatedTimber, SolidHardWood, Plywood, OSBBoards, ParticleBoards, FibreBoards }

        /// <summary>The stand-in's store is ready as soon as the database is open.</summary>
        public static void PrepareDatabase(int cdb_index)
        {
        }

        public static unsafe RVTMaterialInterface* Construct(RVTMaterialInterface* p, int cdb_index)
        {
            p->cdb_index = cdb_index;
            return p;
        }

        public static unsafe void CreateDefaultMaterial(RVTMaterialInterface* p, int nr, double Emod, double Gmod, double mue, double gam, double alfa)
        {
            Write(p, new MaterialRecord { nr = nr, kind = MaterialRecord.Default, E = Emod, G = Gmod, mue = mue, gam = gam, alfa = alfa });
        }

        public static unsafe void CreateConcrete(RVTMaterialInterface* p, int nr, double fck)
        {
            double E = 22000.0 * Math.Pow((fck + 8.0) / 10.0, 0.3);
            double fctm = fck <= 50.0 ? 0.3 * Math.Pow(fck, 2.0 / 3.0) : 2.12 * Math.Log(1.0 + (fck + 8.0) / 10.0);
            Write(p, new MaterialRecord { nr = nr, kind = MaterialRecord.Concrete, E = E, mue = 0.2, G = E / 2.4, gam = 25.0, alfa = 1.0e-5, fk = fck, ft = fctm, Designation = "C " + fck.ToString(System.Globalization.CultureInfo.InvariantCulture) });
        }

        public static unsafe void CreateSteel(RVTMaterialInterface* p, int nr, SteelType type, double fy, double ft)
        {
            double E = type == SteelType.PrestressingSteel ? 195000.0 : type == SteelType.ReinforcingSteel ? 200000.0 : 210000.0;
            Write(p, new MaterialRecord { nr = nr, kind = MaterialRecord.Steel, subtype = (int)type, E = E, mue = 0.3, G = E / 2.6, gam = 78.5, alfa = 1.2e-5, fk = fy, ft = ft, Designation = "S " + fy.ToString(System.Globalization.CultureInfo.InvariantCulture) });
        }

        public static unsafe void CreateAluminium(RVTMaterialInterface* p, int nr, AluminiumType type, double fy, double ft)
        {
            Write(p, new MaterialRecord { nr = nr, kind = MaterialRecord.Aluminium, subtype = (int)type, E = 70000.0, mue = 0.3, G = 70000.0 / 2.6, gam = 27.0, alfa = 2.3e-5, fk = fy, ft = ft, Designation = "AL " + fy.ToString(System.Globalization.CultureInfo.InvariantCulture) });
        }

        public static unsafe void CreateWood(RVTMaterialInterface* p, int nr, WoodType type, double fmk, double weight)
        {
            Write(p, new MaterialRecord { nr = nr, kind = MaterialRecord.Wood, subtype = (int)type, gam = weight, fk = fmk, Designation = "T " + fmk.ToString(System.Globalization.CultureInfo.InvariantCulture) });
        }

        private static unsafe void Write(RVTMaterialInterface* p, MaterialRecord record)
        {
            CdbRecords.WriteRows(p->cdb_index, FeaKeys.Material, record.nr, new[] { record });
        }
    }
}
