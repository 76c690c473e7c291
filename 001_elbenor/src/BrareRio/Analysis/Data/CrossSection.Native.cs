using System.Collections.Generic;
using fea = elbenor.fea;

namespace BrareRio.Analysis.Data
{
    public partial class CrossSection
    {
        public int Id;

        /// <summary>Takes the values read from the database; the section keeps its native counterpart until disposed.</summary>
        internal unsafe void Load(int cdb_index, fea.CrossSectionRecord r)
        {
            _data = (fea.CrossSection*)std.@new.Invoke((ulong)sizeof(fea.CrossSection));
            _data->cdb_index = cdb_index;
            _data->id = r.id;
            Id = r.id;
            Designation = r.Designation;
            IdMaterial = r.id_material;
            IdReinforcementMaterial = r.id_reinforcement_material;
            IdShearReinforcementMaterial = r.id_shear_reinforcement_material;
            _phy = new CrossSectionPhysics
            {
                A = r.A, Ay = r.Ay, Az = r.Az, It = r.It, Iy = r.Iy, Iz = r.Iz, Iyz = r.Iyz,
                ys = r.ys, zs = r.zs, ysc = r.ysc, zsc = r.zsc, E = r.E, G = r.G, gam = r.gam
            };
            _boundingBox = new CrossSectionBoundingBox { YMin = r.ymin, YMax = r.ymax, ZMin = r.zmin, ZMax = r.zmax };
        }

        /// <summary>Frees the native cross section; a repeated call does nothing.</summary>
        private unsafe void ReleaseNative()
        {
            if (_data != null)
            {
                std.delete.Invoke(_data);
                _data = null;
            }
        }

        /// <summary>
        /// The point reinforcements of the native vector; the stand-in keeps none, so the list
        /// holds as many empty entries as the vector counts.
        /// </summary>
        private unsafe List<CrossSectionPointReinforcement> InitializeCrossSectionPointReinforcementList(std.PointReinforcementVector* pointReinforcements, bool pointsOnly)
        {
            var list = new List<CrossSectionPointReinforcement>();
            if (pointReinforcements == null)
                return list;
            for (int i = 0; i < pointReinforcements->count; i++)
                list.Add(new CrossSectionPointReinforcement());
            return list;
        }
    }
}
