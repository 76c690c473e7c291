// Stand-in for the native elbenor::fea::AnalysisResults: not the maker's code; reads the results stored in a CDB and superposes combinations.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [StructLayout(LayoutKind.Sequential, Size = 144)]
    public struct AnalysisResults
    {
        public int cdb_index;

        public static unsafe AnalysisResults* Create(AnalysisResults* p, int cdb_index)
        {
            p->cdb_index = cdb_index;
            return p;
        }

        public static unsafe void Destroy(AnalysisResults* p)
        {
            p->cdb_index = 0;
        }

        public static unsafe LoadCaseRecord[] GetLoadCases(AnalysisResults* p)
        {
            var list = new List<LoadCaseRecord>();
            foreach (int kwl in CdbRecords.Keys(p->cdb_index, FeaKeys.LoadCase))
                list.AddRange(CdbRecords.ReadRows<LoadCaseRecord>(p->cdb_index, FeaKeys.LoadCase, kwl));
            return list.ToArray();
        }

        public static unsafe DesignCaseRecord[] GetDesignCases(AnalysisResults* p)
        {
            var list = new List<DesignCaseRecord>();
            foreach (int kwl in CdbRecords.Keys(p->cdb_index, FeaKeys.DesignCase))
                list.AddRange(CdbRecords.ReadRows<DesignCaseRecord>(p->cdb_index, FeaKeys.DesignCase, kwl));
            return list.ToArray();
        }

        /// <summary>
        /// The support force rows of a load case. A combination without rows of its own gets the
        /// sum of its load cases' rows times their factors, row by row (same support, kind,
        /// evaluation and position).
        /// </summary>
        public static unsafe SupportForceRecord[] GetSupportForces(AnalysisResults* p, int load_case)
        {
            return Superpose<SupportForceRecord>(p->cdb_index, FeaKeys.SupportForces, load_case, 0,
                r => string.Join("|", r.Guid, r.kind, r.evaluation, r.x, r.y, r.z, r.xi),
                (ref SupportForceRecord s, SupportForceRecord r, double f) =>
                {
                    s.px += f * r.px; s.py += f * r.py; s.pz += f * r.pz;
                    s.mx += f * r.mx; s.my += f * r.my; s.mz += f * r.mz;
                });
        }

        /// <summary>The member force rows of a load case; a combination is superposed like the support forces.</summary>
        public static unsafe MemberForceRecord[] GetMemberForces(AnalysisResults* p, int load_case)
        {
            return Superpose<MemberForceRecord>(p->cdb_index, FeaKeys.MemberForces, load_case, 0,
                r => string.Join("|", r.Guid, r.kind, r.structural_id, r.xi),
                (ref MemberForceRecord s, MemberForceRecord r, double f) =>
                {
                    s.n += f * r.n; s.vy += f * r.vy; s.vz += f * r.vz;
                    s.mt += f * r.mt; s.my += f * r.my; s.mz += f * r.mz;
                });
        }

        /// <summary>The area force rows of a load case; a combination is superposed like the support forces.</summary>
        public static unsafe AreaForceRecord[] GetAreaForces(AnalysisResults* p, int load_case)
        {
            return Superpose<AreaForceRecord>(p->cdb_index, FeaKeys.AreaForces, load_case, 0,
                r => string.Join("|", r.Guid, r.kind, r.node_id),
                (ref AreaForceRecord s, AreaForceRecord r, double f) =>
                {
                    s.mxx += f * r.mxx; s.myy += f * r.myy; s.mxy += f * r.mxy;
                    s.nxx += f * r.nxx; s.nyy += f * r.nyy; s.nxy += f * r.nxy;
                    s.vx += f * r.vx; s.vy += f * r.vy;
                });
        }

        /// <summary>The required reinforcement rows of a design case.</summary>
        public static unsafe ReinforcementRecord[] GetReinforcement(AnalysisResults* p, int design_case)
        {
            return CdbRecords.ReadRows<ReinforcementRecord>(p->cdb_index, FeaKeys.Reinforcement, design_case);
        }

        private delegate void Accumulate<T>(ref T sum, T row, double factor);

        /// <summary>
        /// The rows stored for the load case; for a combination without rows of its own, the sum
        /// of its load cases' rows times their factors, matched by key, in first-seen order.
        /// </summary>
        private static unsafe T[] Superpose<T>(int cdb_index, int kwh, int load_case, int depth, Func<T, string> key, Accumulate<T> add) where T : unmanaged
        {
            T[] rows = CdbRecords.ReadRows<T>(cdb_index, kwh, load_case);
            if (rows.Length > 0 || depth > LoadCaseRecord.MaxParts)
                return rows;
            LoadCaseRecord[] lc = CdbRecords.ReadRows<LoadCaseRecord>(cdb_index, FeaKeys.LoadCase, load_case);
            if (lc.Length == 0 || lc[0].partCount <= 0)
                return rows;
            var sum = new List<T>();
            var index = new Dictionary<string, int>();
            LoadCaseRecord combination = lc[0];
            for (int i = 0; i < Math.Min(combination.partCount, LoadCaseRecord.MaxParts); i++)
            {
                double factor = combination.partFactors[i];
                foreach (T row in Superpose(cdb_index, kwh, combination.partIds[i], depth + 1, key, add))
                {
                    string k = key(row);
                    int at;
                    if (!index.TryGetValue(k, out at))
                    {
                        at = sum.Count;
                        index.Add(k, at);
                        T zero = row;
                        add(ref zero, row, -1.0);
                        sum.Add(zero);
                    }
                    T s = sum[at];
                    add(ref s, row, factor);
                    sum[at] = s;
                }
            }
            return sum.ToArray();
        }
    }
}
