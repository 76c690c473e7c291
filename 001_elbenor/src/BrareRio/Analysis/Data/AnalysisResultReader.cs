/*
 * Reads analysis results for the model's database: load cases, actions, design cases, support,
 * member and area forces, and reinforcement. The force readers walk the given load case ids in
 * order and, inside each, the native records, keeping those that match an integer kind code and
 * further filters. Beam, column, wall and design element forces share GetMemberResults, and all
 * reinforcement kinds share GetReinforcement. Positions use Transform and local axes use Rotate,
 * so they follow the transformation set before the call. Each call builds new lists.
 */
using System.Collections.Generic;
using System.Linq;
using BrareRio.Analysis.Data.Info;

namespace BrareRio.Analysis.Data
{
    /// <summary>Reads the results of an AnalysisModel: load cases, design cases and support forces.</summary>
    public class AnalysisResultReader
    {
        /// <summary>
        /// The model that supplies the native results handle, the database index and the
        /// transformation.
        /// </summary>
        private readonly AnalysisModel _model;

        internal AnalysisResultReader(AnalysisModel model)
        {
            _model = model;
        }

        public unsafe List<LoadCase> GetLoadCases()
        {
            return elbenor.fea.AnalysisResults.GetLoadCases(_model.GetAnalysisResults())
                .Select(r => new LoadCase
                {
                    Id = r.id,
                    Name = r.Title,
                    Action = r.Action,
                    Type = r.partCount > 0 ? LoadCase.TypeEnum.Combination : (LoadCase.TypeEnum)r.type,
                    DesignTarget = (LoadCase.DesignTargetEnum)r.designTarget,
                    FactorDeadLoad = r.factorDeadLoad,
                    ContainsAnalysisResults = elbenor.fea.AnalysisResults.GetSupportForces(_model.GetAnalysisResults(), r.id).Length > 0
                        || elbenor.fea.AnalysisResults.GetMemberForces(_model.GetAnalysisResults(), r.id).Length > 0
                        || elbenor.fea.AnalysisResults.GetAreaForces(_model.GetAnalysisResults(), r.id).Length > 0
                }).ToList();
        }

        /// <summary>The actions of the database, stored as CdbActionHelper stores them: key packed from the name, record the title.</summary>
        public List<LoadAction> GetActionDefinitions()
        {
            var result = new List<LoadAction>();
            // Each key under the action key word stands for one action, and its id is unpacked
            // from the key itself.
            foreach (int kwl in elbenor.fea.CdbRecords.Keys(_model.CdbIndex, BrareRio.DB.CdbActionHelper.ActionKwh))
            {
                string id = BrareRio.DB.CdbHelper.cunpack(new int[] { kwl });
                // Only the first record of a key is used. A key without records gets an empty
                // title.
                byte[] record = elbenor.fea.CdbRecords.GetAll(_model.CdbIndex, BrareRio.DB.CdbActionHelper.ActionKwh, kwl).FirstOrDefault();
                // The bytes are decoded as UTF-8 and the trailing NUL padding is cut off.
                string title = record == null ? string.Empty : System.Text.Encoding.UTF8.GetString(record).TrimEnd('\0');
                // An action whose title is missing or empty is named by its id.
                result.Add(new LoadAction { Id = id, Name = title.Length > 0 ? title : id });
            }
            return result;
        }

        public unsafe List<DesignCase> GetDesignCases()
        {
            return elbenor.fea.AnalysisResults.GetDesignCases(_model.GetAnalysisResults())
                .Select(r => new DesignCase { Id = r.id, Name = r.Title, Type = (DesignCase.DesignType)r.type })
                .ToList();
        }

        /// <summary>
        /// The support forces of the given load cases, in their order, restricted to the kinds of
        /// evaluation in force_type. Positions are transformed by the model's transformation.
        /// </summary>
        public unsafe SupportForceCollection GetSupportForces(IEnumerable<int> load_case_ids, ForceType force_type)
        {
            var result = new SupportForceCollection();
            foreach (int lc in load_case_ids)
            {
                foreach (elbenor.fea.SupportForceRecord r in elbenor.fea.AnalysisResults.GetSupportForces(_model.GetAnalysisResults(), lc))
                {
                    // force_type is a set of bit flags, and a record is kept when its evaluation
                    // shares at least one bit with it. For example, force_type 3 keeps evaluations
                    // 1, 2 and 3 but drops 4.
                    if (((int)force_type & r.evaluation) == 0)
                        continue;
                    SupportForce f;
                    // Kind 2 is a line support carrying its relative position xi, and kind 3 is an
                    // area support. Every other kind becomes a point support.
                    if (r.kind == 2)
                        f = new SupportLineForces { xi = r.xi };
                    else if (r.kind == 3)
                        f = new SupportAreaForces();
                    else
                        f = new SupportPointForces();
                    f.LoadCaseId = lc;
                    f.Guid = r.Guid;
                    f.StructuralId = r.structural_id;
                    f.Position = _model.Transform(r.x, r.y, r.z);
                    f.PX = r.px;
                    f.PY = r.py;
                    f.PZ = r.pz;
                    f.MX = r.mx;
                    f.MY = r.my;
                    f.MZ = r.mz;
                    result.Add(f);
                }
            }
            return result;
        }
        public BeamResultCollection GetBeamResults(IEnumerable<int> load_case_ids, Locations locations)
        {
            // Passing null for guids turns off the member filter.
            return GetBeamResults(load_case_ids, null, locations);
        }

        /// <summary>Beam forces of the given load cases, of the members with the given Guids (all when null).</summary>
        public BeamResultCollection GetBeamResults(IEnumerable<int> load_case_ids, List<string> guids, Locations locations)
        {
            var result = new BeamResultCollection();
            // Kind 1 selects the beam records among the member forces.
            result.AddRange(GetMemberResults<BeamResults>(load_case_ids, guids, locations, 1));
            return result;
        }

        public ColumnResultCollection GetColumnResults(IEnumerable<int> load_case_ids, Locations locations)
        {
            return GetColumnResults(load_case_ids, null, locations);
        }

        /// <summary>Column forces of the given load cases, of the members with the given Guids (all when null).</summary>
        public ColumnResultCollection GetColumnResults(IEnumerable<int> load_case_ids, List<string> guids, Locations locations)
        {
            var result = new ColumnResultCollection();
            // Kind 2 selects the column records.
            result.AddRange(GetMemberResults<ColumnResults>(load_case_ids, guids, locations, 2));
            return result;
        }

        public List<WallResultants> GetWallResultants(IEnumerable<int> load_case_ids, Locations locations)
        {
            return GetWallResultants(load_case_ids, null, locations);
        }

        /// <summary>Wall resultants of the given load cases, of the walls with the given Guids (all when null).</summary>
        public List<WallResultants> GetWallResultants(IEnumerable<int> load_case_ids, List<string> guids, Locations locations)
        {
            // Kind 3 selects the wall records.
            return GetMemberResults<WallResultants>(load_case_ids, guids, locations, 3);
        }

        /// <summary>Internal forces of the design elements for the given load cases.</summary>
        public List<DesignElementResults> GetDesignElementResults(IEnumerable<int> load_case_ids, Locations locations)
        {
            // Kind 4 selects design elements, which are never filtered by Guid.
            return GetMemberResults<DesignElementResults>(load_case_ids, null, locations, 4);
        }

        /// <summary>Area forces at the FE nodes for the given load cases; positions and directions in the model's transformation.</summary>
        public unsafe AreaResultCollection GetAreaResults(IEnumerable<int> load_case_ids, AreaResultType type)
        {
            var result = new AreaResultCollection();
            foreach (int lc in load_case_ids)
            {
                foreach (elbenor.fea.AreaForceRecord r in elbenor.fea.AnalysisResults.GetAreaForces(_model.GetAnalysisResults(), lc))
                {
                    // All (0) passes every record. Otherwise the record's kind must equal the enum
                    // value, so Shell keeps only kind 1.
                    if (type != AreaResultType.All && r.kind != (int)type)
                        continue;
                    result.Add(new AreaResults
                    {
                        LoadCaseId = lc,
                        Guid = r.Guid,
                        NodeId = r.node_id,
                        Position = _model.Transform(r.x, r.y, r.z),
                        localX = _model.Rotate(r.lx, r.ly, r.lz),
                        localZ = _model.Rotate(r.zx, r.zy, r.zz),
                        MXX = r.mxx,
                        MYY = r.myy,
                        MXY = r.mxy,
                        NXX = r.nxx,
                        NYY = r.nyy,
                        NXY = r.nxy,
                        VX = r.vx,
                        VY = r.vy
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Filters by kind and location first, then by Guid. The Guid test is a linear search of
        /// the list for each record, so a long list slows reading.
        /// </summary>
        private unsafe List<T> GetMemberResults<T>(IEnumerable<int> load_case_ids, List<string> guids, Locations locations, int kind) where T : MemberResults, new()
        {
            var result = new List<T>();
            foreach (int lc in load_case_ids)
            {
                foreach (elbenor.fea.MemberForceRecord r in elbenor.fea.AnalysisResults.GetMemberForces(_model.GetAnalysisResults(), lc))
                {
                    if (r.kind != kind || !IsAt(r.xi, locations))
                        continue;
                    string guid = r.Guid;
                    // A null list keeps every member, while an empty list keeps none.
                    if (guids != null && !guids.Contains(guid))
                        continue;
                    result.Add(new T
                    {
                        LoadCaseId = lc,
                        Guid = guid,
                        StructuralId = r.structural_id,
                        Xi = r.xi,
                        Position = _model.Transform(r.x, r.y, r.z),
                        N = r.n,
                        Vy = r.vy,
                        Vz = r.vz,
                        Mt = r.mt,
                        My = r.my,
                        Mz = r.mz
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// xi is the relative position along the member. StartEnd keeps 0 and 1, and StartMiddleEnd
        /// also keeps 0.5. Any other Locations value keeps every station.
        /// </summary>
        private static bool IsAt(double xi, Locations locations)
        {
            // The tolerance treats, for example, xi 0.4999995 as the middle, because it differs
            // from 0.5 by 0.0000005, which is below 1e-6.
            const double tol = 1.0e-6;
            bool end = System.Math.Abs(xi) < tol || System.Math.Abs(xi - 1.0) < tol;
            switch (locations)
            {
                case Locations.StartEnd:
                    return end;
                case Locations.StartMiddleEnd:
                    return end || System.Math.Abs(xi - 0.5) < tol;
                default:
                    return true;
            }
        }

        public List<BeamReinforcement> GetBeamReinforcement(List<int> design_cases)
        {
            // Kind 1 selects beam reinforcement records; their five values as0 to as4 map in
            // order.
            return GetReinforcement(design_cases, 1, (r, x) => new BeamReinforcement
            {
                Xi = x.xi,
                LongitudinalLowerAs = x.as0,
                LongitudinalUpperAs = x.as1,
                LongitudinalLateralAs = x.as2,
                TransverseStirrupAsw = x.as3,
                TransverseStirrupFlange = x.as4,
                Influence = x.influence
            });
        }

        public List<ColumnReinforcement> GetColumnReinforcement(List<int> design_cases)
        {
            // Kind 2 selects column reinforcement, which uses only as0 to as2.
            return GetReinforcement(design_cases, 2, (r, x) => new ColumnReinforcement
            {
                Xi = x.xi,
                LongitudinalAs = x.as0,
                ConstructiveAs = x.as1,
                ShearReinforcement = x.as2,
                Influence = x.influence
            });
        }

        public List<DesignElementReinforcement> GetDesignElementReinforcement(List<int> design_cases)
        {
            // Kind 3 selects design element reinforcement, with as0 to as3.
            return GetReinforcement(design_cases, 3, (r, x) => new DesignElementReinforcement
            {
                Xi = x.xi,
                LongitudinalAs1 = x.as0,
                LongitudinalAs2 = x.as1,
                TransverseStirrupAsw = x.as2,
                TransverseStirrupFlange = x.as3,
                Influence = x.influence
            });
        }

        /// <summary>Area reinforcement at the nodes; positions in the model's transformation.</summary>
        public List<AreaReinforcement> GetAreaReinforcement(List<int> design_cases)
        {
            // Kind 4 selects area reinforcement at nodes, with six values. LocalX and LocalZ are
            // not filled here.
            return GetReinforcement(design_cases, 4, (r, x) => new AreaReinforcement
            {
                NodeId = x.node_id,
                Position = _model.Transform(x.x, x.y, x.z),
                LongitudinalUpperASO = x.as0,
                TransverseUpperASQ = x.as1,
                LongitudinalLowerASU = x.as2,
                TransverseLowerASQ = x.as3,
                TransverseStirrupASS = x.as4,
                AreaDeterminant = x.as5
            });
        }

        /// <summary>
        /// The maker fills only the kind-specific fields. DesignCase, Guid and Id are then set here
        /// for every kind. Design cases are read in the given order, and a repeated id is read
        /// twice.
        /// </summary>
        private unsafe List<T> GetReinforcement<T>(List<int> design_cases, int kind, System.Func<int, elbenor.fea.ReinforcementRecord, T> make) where T : Reinforcement
        {
            var result = new List<T>();
            foreach (int dc in design_cases)
            {
                foreach (elbenor.fea.ReinforcementRecord x in elbenor.fea.AnalysisResults.GetReinforcement(_model.GetAnalysisResults(), dc))
                {
                    if (x.kind != kind)
                        continue;
                    T r = make(dc, x);
                    r.DesignCase = dc;
                    r.Guid = x.Guid;
                    r.Id = x.id;
                    result.Add(r);
                }
            }
            return result;
        }
    }
}
