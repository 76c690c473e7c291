/*
 * Reads the structural members, design elements, prestressing systems and tendons from the native
 * user model of an AnalysisModel and turns them into managed info objects. Every member getter
 * filters the results of one shared Read pass over all member records by type code, and Read
 * builds the subclass that matches each record. The other getters project their own native record
 * lists. Positions pass through the model's Transform and directions through Rotate. Both use the
 * transformation that SetTransformation stored before the call.
 */
using System.Collections.Generic;
using System.Linq;
using BrareRio.Analysis.Data.Info;
using elbenor.fea;

namespace BrareRio.Analysis.Data
{
    /// <summary>Reads the structural data of an AnalysisModel; positions in the model's transformation.</summary>
    public class AnalysisDataReader
    {
        /// <summary>
        /// The owning model. Each read asks it again for the native user model and applies its
        /// current transformation.
        /// </summary>
        private readonly AnalysisModel _model;

        internal AnalysisDataReader(AnalysisModel model)
        {
            _model = model;
        }

        /// <summary>Every structural member, each as its own kind (point, column, beam, line, wall, slab, area).</summary>
        public List<StructuralMember> GetStructuralMemberInfos()
        {
            // The predicate accepts every record, so records of an unknown type code come back as
            // plain StructuralMember objects.
            return Read(r => true).ToList();
        }

        public List<StructuralPoint> GetStructuralPointInfos() => Read(r => r.type == StructuralMemberRecord.Point).Cast<StructuralPoint>().ToList();

        /// <summary>
        /// This is a numeric range of type codes. It must cover only Column, Beam and Line, because
        /// Cast throws on any element that Read built as a plain StructuralMember.
        /// </summary>
        public List<StructuralLine> GetStructuralLineInfos() => Read(r => r.type >= StructuralMemberRecord.Column && r.type <= StructuralMemberRecord.Line).Cast<StructuralLine>().ToList();

        /// <summary>
        /// The range is open upward, so every type code at or above Wall has to be Wall, Slab or
        /// Area for the Cast to succeed.
        /// </summary>
        public List<StructuralArea> GetStructuralAreaInfos() => Read(r => r.type >= StructuralMemberRecord.Wall).Cast<StructuralArea>().ToList();

        public List<StructuralColumn> GetColumnInfos() => Read(r => r.type == StructuralMemberRecord.Column).Cast<StructuralColumn>().ToList();

        public List<StructuralBeam> GetBeamInfos() => Read(r => r.type == StructuralMemberRecord.Beam).Cast<StructuralBeam>().ToList();

        public List<StructuralWall> GetWallInfos() => Read(r => r.type == StructuralMemberRecord.Wall).Cast<StructuralWall>().ToList();

        public List<StructuralSlab> GetSlabInfos() => Read(r => r.type == StructuralMemberRecord.Slab).Cast<StructuralSlab>().ToList();

        /// <summary>The design elements with their stations and members; positions in the model's transformation.</summary>
        public unsafe List<DesignElement> GetDesignElements()
        {
            var result = new List<DesignElement>();
            // The user model is fetched again for each call, and each element's members and
            // stations are read by the element's id.
            foreach (elbenor.desi.DesignElement r in StructuralUserModel.GetDesignElements(_model.GetStructuralUserModel()))
            {
                result.Add(new DesignElement
                {
                    Id = r.id,
                    Guid = r.Guid,
                    Title = r.Title,
                    SectionId = r.section_id,
                    Length = r.length,
                    LocalZ = _model.Rotate(r.zx, r.zy, r.zz),
                    AssociatedMembers = StructuralUserModel.GetDesignMembers(_model.GetStructuralUserModel(), r.id).Select(g => g.Guid).ToList(),
                    Sections = StructuralUserModel.GetDesignSections(_model.GetStructuralUserModel(), r.id)
                        .Select(d => new DesignSections { Xi = d.xi, Position = _model.Transform(d.x, d.y, d.z) }).ToList()
                });
            }
            return result;
        }

        public unsafe List<PrestressingSystem> GetPrestressingSystems()
        {
            return StructuralUserModel.GetPrestressingSystems(_model.GetStructuralUserModel()).Select(PrestressingSystem.FromRecord).ToList();
        }

        /// <summary>The tendons with their definition points; positions in the model's transformation.</summary>
        public unsafe List<TendonGeometry> GetTendonsGeometry()
        {
            var result = new List<TendonGeometry>();
            foreach (TendonRecord r in StructuralUserModel.GetTendons(_model.GetStructuralUserModel()))
            {
                result.Add(new TendonGeometry
                {
                    Id = r.id,
                    Name = r.Name,
                    PrestressingSystemId = r.prestressing_system_id,
                    ReferenceAxisId = r.reference_axis_id,
                    TendonType = (TendonKind)r.type,
                    DefinitionPoints = StructuralUserModel.GetTendonPoints(_model.GetStructuralUserModel(), r.id)
                        .Select(d => new TendonDefinitionPoints
                        {
                            S = d.s, U = d.u, V = d.v, DUS = d.dus, DVS = d.dvs, DL = d.dl, DR = d.dr,
                            Position = _model.Transform(d.x, d.y, d.z),
                            TendonStationType = d.station_type
                        }).ToList()
                });
            }
            return result;
        }

        public unsafe List<TendonData> GetTendonsData()
        {
            // Tendon data carry no coordinates, so the transformation plays no part here.
            return StructuralUserModel.GetTendonData(_model.GetStructuralUserModel())
                .Select(r => new TendonData { Id = r.id, Name = r.Name, GeometryId = r.geometry_id, ElongationAtStart = r.elongation_start, ElongationAtEnd = r.elongation_end })
                .ToList();
        }

        /// <summary>
        /// Reads every member record on each call and skips those the predicate rejects. The switch
        /// picks the subclass, and Id, Guid and Title are then set the same way for every branch.
        /// </summary>
        private unsafe IEnumerable<StructuralMember> Read(System.Func<StructuralMemberRecord, bool> which)
        {
            var result = new List<StructuralMember>();
            foreach (StructuralMemberRecord r in StructuralUserModel.GetStructuralMembers(_model.GetStructuralUserModel()))
            {
                if (!which(r))
                    continue;
                StructuralMember m;
                switch (r.type)
                {
                    case StructuralMemberRecord.Point:
                        // A point member keeps only its transformed location, stored as the centre
                        // of a BoundingBox.
                        m = new StructuralPoint { BoundingBox = new BoundingBox { Center = _model.Transform(r.x, r.y, r.z) } };
                        break;
                    case StructuralMemberRecord.Column:
                    case StructuralMemberRecord.Beam:
                    case StructuralMemberRecord.Line:
                        // Column and Beam codes get their own subclasses, and the Line code gets a
                        // plain StructuralLine.
                        StructuralLine line = r.type == StructuralMemberRecord.Column ? new StructuralColumn()
                            : r.type == StructuralMemberRecord.Beam ? new StructuralBeam() : new StructuralLine();
                        line.StartNode = r.start_node;
                        line.EndNode = r.end_node;
                        line.sectionId = r.section_id;
                        // Length is copied only for beams. The record's length is not read for
                        // columns or lines.
                        if (line is StructuralBeam beam)
                            beam.Length = r.length;
                        m = line;
                        break;
                    case StructuralMemberRecord.Wall:
                    case StructuralMemberRecord.Slab:
                    case StructuralMemberRecord.Area:
                        StructuralArea area = r.type == StructuralMemberRecord.Wall ? new StructuralWall()
                            : r.type == StructuralMemberRecord.Slab ? new StructuralSlab() : new StructuralArea();
                        // The nodes are fetched per area. Points and NodeIds are built from the
                        // same array, so they stay parallel in node order.
                        AreaNodeRecord[] nodes = StructuralUserModel.GetAreaNodes(_model.GetStructuralUserModel(), r.id);
                        area.Points = nodes.Select(n => _model.Transform(n.x, n.y, n.z)).ToList();
                        area.NodeIds = nodes.Select(n => n.node_id).ToList();
                        area.Indices = StructuralUserModel.GetAreaQuads(_model.GetStructuralUserModel(), r.id)
                            .Select(q => new[] { q.n0, q.n1, q.n2, q.n3 }).ToList();
                        area.Thickness = r.thickness;
                        area.Width = r.width;
                        area.Height = r.height;
                        // The material ids are kept only for walls, not for slabs or plain areas.
                        if (area is StructuralWall wall)
                        {
                            wall.IdMaterial = r.material;
                            wall.IdReinforcementMaterial = r.reinforcement_material;
                        }
                        m = area;
                        break;
                    default:
                        // An unknown type code still yields an entry with id, Guid and title, but
                        // no geometry.
                        m = new StructuralMember();
                        break;
                }
                m.Id = r.id;
                m.Guid = r.Guid;
                m.Title = r.Title;
                result.Add(m);
            }
            return result;
        }
    }
}
