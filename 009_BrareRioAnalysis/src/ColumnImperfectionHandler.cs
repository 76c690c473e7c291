/*
 * Works out geometric column imperfections for each selected load combination and each column
 * line, and supplies them as offsets with a direction and position. SetupImperfections must run
 * first. It builds dense index maps, sums factored internal forces per combination, estimates
 * lateral displacements from the end and mid moments, and then chooses the bending direction. The
 * direction is chosen from those displacements, moments and slenderness. The maps and the arrays
 * they index are private state shared by every step, so each step depends on the one before.
 * ColumnCreepHandler then queries the results by combination number to write imperfect creep load
 * cases.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

using static BrareRio.Debug;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.UI;
using BrareRio;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    public class ColumnImperfectionHandler
    {
        private ColumnDesignDlgModel _dlg;
        private BuildingManager _bmng;
        /// <summary>
        /// Indexed as [combination, column line, elevation, component]; elevation 0, 1 and 2 are
        /// base, internal and top, and components 0 to 4 are N, My, Mz, Vy and Vz.
        /// </summary>
        private double[,,,] _comb_forces;
        /// <summary>
        /// One entry per [combination index, column line index]; entries stay null when no
        /// imperfection is configured.
        /// </summary>
        private ImperfectionItem[,] _imperfections;

        /// <summary>
        /// Each map turns an external id into a dense array index, numbered 0, 1, 2 in order of
        /// first appearance.
        /// </summary>
        private Dictionary<int, int> _lc_map;
        private Dictionary<int, int> _sln_map;
        private Dictionary<int, int> _comb_map;

        public ColumnImperfectionHandler(ColumnDesignDlgModel dlg)
        {
            _dlg = dlg;
            _bmng = dlg.BuildingManager;
            // Both the dialog model and its building manager must be present.
            rvt_assert(_dlg != null && _bmng != null);
        }

        /// <summary>
        /// Prepares the internal structures of the handler class.
        /// After that the functions '...OfCombination(combid)' can
        /// be called to query structures of the handler class.
        /// It has no interactions with the UI.
        /// </summary>
        public void SetupImperfections()
        {
            // The order matters: forces are sized by the maps, and imperfections need the
            // combination forces.
            SetupInternalMaps();
            CalculateCombinationForces();
            CalculateImperfections();
        }

        public bool HasImperfectionsOfCombination(int comb_id)
        {
            // Throws before SetupImperfections has run, since the combination map only exists
            // after it.
            return _comb_map.ContainsKey(comb_id);
        }

        public Dictionary<int, ImperfectionItem> GetImperfectionsOfCombination(int comb_id)
        {
            var res = new Dictionary<int, ImperfectionItem>();
            // Returns an empty map before setup or for unselected combinations.
            if(_imperfections == null || !_comb_map.ContainsKey(comb_id))
                return res;

            var ix = _comb_map[comb_id];
            // The result is keyed by structural line id, which ColumnCreepHandler writes as the
            // SLN of each LINE record.
            foreach(var p in _sln_map)
                res.Add(p.Key, _imperfections[ix, p.Value]);

            return res;
        }

        public string CreateImperfectionString(int comb_id)
        {
            // Only the first column line is inspected; it is non-null whenever
            // CalculateImperfections got past its early return.
            if(_imperfections == null || !_comb_map.ContainsKey(comb_id) || _sln_map.Count == 0)
                return String.Empty;

            var item = _imperfections[_comb_map[comb_id], 0];
            if(item == null)
                return String.Empty;

            // works only because at the moment there is either
            // one direction or none
            return "+I";
        }

        private void SetupInternalMaps()
        {
            _lc_map = new Dictionary<int, int>();
            _sln_map = new Dictionary<int, int>();
            _comb_map = new Dictionary<int, int>();

            // Collects the distinct load case numbers used by any selected combination.
            var active_lc = _dlg.AllCombinations.Where(
                    co => co.Selected
                ).SelectMany(
                    co => co.Factors.Select(fi => fi.LoadCaseNumber)
                ).Distinct();

            // Only forces of the selected design option count, so a load case without such forces
            // gets no index and is ignored in the sums.
            var lc_forces = _dlg.InternalForces.Where(
                    fi => active_lc.Contains(fi.LoadCaseId) && fi.DesignOption == _dlg.SelectedDesignOption
                );

            foreach(var fi in lc_forces)
            {
                // A load case with several force records keeps the index of its first record.
                if(!_lc_map.ContainsKey(fi.LoadCaseId))
                    _lc_map[fi.LoadCaseId] = _lc_map.Count;
            }

            foreach(var rc in _dlg.Columns)
            {
                // Every column line gets an index, even one without forces; its force rows then
                // stay zero.
                if(!_sln_map.ContainsKey(rc.StructuralLineId))
                    _sln_map[rc.StructuralLineId] = _sln_map.Count;
            }

            foreach(var comb in _dlg.AllCombinations)
            {
                // Only selected combinations are indexed, matching the ones that get creep cases.
                if(comb.Selected && !_comb_map.ContainsKey(comb.Number))
                    _comb_map[comb.Number] = _comb_map.Count;
            }
        }

        private void CalculateCombinationForces()
        {
            // Per-load-case forces, laid out like _comb_forces but indexed by load case.
            var lc_forces = new double[_lc_map.Count, _sln_map.Count, 3, 5];

            // not very performant, but its okay..
            foreach(var fi in _dlg.InternalForces)
            {
                // Every matching force record must belong to a column line in the map, otherwise
                // the lookup below throws.
                if(!_lc_map.ContainsKey(fi.LoadCaseId) || fi.DesignOption != _dlg.SelectedDesignOption) continue;

                var lc = _lc_map[fi.LoadCaseId];
                var sln = _sln_map[fi.StructuralLineId];

                int elev = 0;
                // Records at any other elevation location are skipped; a later record for the same
                // slot overwrites an earlier one.
                if(fi.Elevation.ElevationLocation == ColumnDesignDlgModel.ElevationLocation.Base)
                    elev = 0;
                else if(fi.Elevation.ElevationLocation == ColumnDesignDlgModel.ElevationLocation.Internal)
                    elev = 1;
                else if(fi.Elevation.ElevationLocation == ColumnDesignDlgModel.ElevationLocation.Top)
                    elev = 2;
                else
                    continue;
                
                lc_forces[lc, sln, elev, 0] = fi.N;
                lc_forces[lc, sln, elev, 1] = fi.My;
                lc_forces[lc, sln, elev, 2] = fi.Mz;
                lc_forces[lc, sln, elev, 3] = fi.Vy;
                lc_forces[lc, sln, elev, 4] = fi.Vz;
            }

            // introduce some smoothing
            for(int lc = 0; lc <= lc_forces.GetUpperBound(0); lc++)
            {
                for(int sln = 0; sln <= lc_forces.GetUpperBound(1); sln++)
                {
                    for(int i = 0; i <= lc_forces.GetUpperBound(3); i++)
                    {
                        // Fills a missing internal value with the mean of base and top, e.g. base
                        // My 10 and top My -4 give 3; a true internal zero is also replaced.
                        var elev = 1;
                        if(lc_forces[lc, sln, elev, i] == 0.0)
                        {
                            lc_forces[lc, sln, elev, i] = 0.5 * (
                                lc_forces[lc, sln, 0, i] +
                                lc_forces[lc, sln, 2, i]);
                        }
                    }
                }
            }

            // Summed as factor times load-case force; e.g. factors 1.35 and 1.5 on My 10 and 4
            // give 19.5.
            _comb_forces = new double[_comb_map.Count, _sln_map.Count, 3, 5];
            _comb_forces.Initialize();

            // please note that this is NOT the way two calculate factor forces
            // from combinations, because factors, actions and combinations are 
            // connected
            foreach(var comb in _dlg.AllCombinations)
            {
                if(!_comb_map.ContainsKey(comb.Number))
                    continue;

                // Combination factors pointing at load cases without an index add nothing.
                var iter = _comb_map[comb.Number];
                foreach(var lc_fac in comb.Factors)
                {
                    if(!_lc_map.ContainsKey(lc_fac.LoadCaseNumber))
                        continue;

                    var lc_iter = _lc_map[lc_fac.LoadCaseNumber];
                    for(int sln = 0; sln < _sln_map.Count; sln++)
                    {
                        for(int elev = 0; elev < 3; elev++)
                        {
                            for(int fi = 0; fi < 5; fi++)
                            {
                                _comb_forces[iter, sln, elev, fi] +=
                                    (lc_fac.Factor * lc_forces[lc_iter, sln, elev, fi]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the imperfections and their direction for every
        /// combination and every available column (structural line element)
        /// </summary>
        private void CalculateImperfections()
        {
            // Initialize does nothing for this array of class references, so every entry starts as
            // null.
            _imperfections = new ImperfectionItem[_comb_map.Count, _sln_map.Count];
            _imperfections.Initialize();

            double imp_xy = _dlg.Design.GeometricImperfectionXY;
            double imp_xz = _dlg.Design.GeometricImperfectionXZ;

            // Bit 1 of FixBendingDirection removes the XY imperfection and bit 2 the XZ one; a
            // value of 3 removes both and returns early.
            if((_dlg.Design.FixBendingDirection & 1) > 0)
                imp_xy = 0.0;

            if((_dlg.Design.FixBendingDirection & 2) > 0)
                imp_xz = 0.0;

            // no imperfections - so nothing to do
            if(Math.Abs(imp_xy) < 0.00001 && Math.Abs(imp_xz) < 0.00001)
                return;

            // The fixation type of each plane decides both which moment is read and the offset
            // position factor.
            var xy_type = _dlg.FixationTypeXYplane();
            var xz_type = _dlg.FixationTypeXZplane();

            // Displacements are indexed [combination, column line, 0 for y or 1 for z].
            var disp = CalculateDisplacements();
            var lambda_y = 1.0;
            var lambda_z = 1.0;
            var iy = 1.0;
            var iz = 1.0;

            // All columns are assumed to share the first column's length, and Columns must not be
            // empty.
            double ly = _dlg.Columns.First().Length_Meters;

            // check cross-section values
            var phys = _dlg.CrossSectionData.Physics;
            if(phys != null)
            {
                // Radius of gyration i = sqrt(I/A) and slenderness lambda = beta*L/i; a 0.4 by 0.4
                // section with beta 2 and L 4 gives i 0.115 and lambda about 69.
                iy = Math.Sqrt(phys.Iy/phys.A);
                iz = Math.Sqrt(phys.Iz/phys.A);
                // Without section data both slendernesses stay 1.0, so the direction tests
                // comparing them see equal values.
                lambda_y = _dlg.Design.BetaY * ly / iy;
                lambda_z = _dlg.Design.BetaZ * ly / iz;
            }
            else
            {
                rvt_assert(false, "Missing cross section data");
            }

            // The direction is decided for the combination as a whole: flags of all its column
            // lines are ORed together.
            for(int comb = 0; comb < _comb_map.Count; comb++)
            {
                // Reset for each combination, so flags from one combination never carry into the
                // next.
                var imp = ImpFlag.None;

                for(int col = 0; col < _sln_map.Count; col++)
                {
                    var uy = disp[comb, col, 0];
                    var uz = disp[comb, col, 1];

                    var N = _comb_forces[comb, col, 0, 0];
                    // A cantilever uses the top moment (elevation 2), any other fixation uses the
                    // internal moment (elevation 1).
                    var My = xy_type == ColumnDesignDlgModel.FixationType.Cantilever ?
                            _comb_forces[comb, col, 2, 1] : _comb_forces[comb, col, 1, 1];

                    var Mz = xz_type == ColumnDesignDlgModel.FixationType.Cantilever ?
                            _comb_forces[comb, col, 2, 2] : _comb_forces[comb, col, 1, 2];

                    // Every column line is then given the same directions but with the sign of its
                    // own displacement.
                    imp |= DetermineImperfectionDirection(
                            uy, uz, N, My, Mz, lambda_y, lambda_z, iy, iz);
                }

                // nicht super geil aber irgendwie die Zuweisung zusammenbauen
                for(int col = 0; col < _sln_map.Count; col++)
                {
                    var uy = disp[comb, col, 0];
                    var uz = disp[comb, col, 1];

                    var iitem = new ImperfectionItem();
                    // A plane is also used when the other plane has no imperfection, so with
                    // imp_xz zero every column gets the XY offset; uy at or above -1e-8 gives a
                    // positive offset.
                    if((imp & (ImpFlag.Y)) > 0 || imp_xz == 0.0)
                        iitem.imp_y = uy >= -1e-08 ? imp_xy : -imp_xy;
                    if((imp & (ImpFlag.Z)) > 0 || imp_xy == 0.0)
                        iitem.imp_z = uz >= -1e-08 ? imp_xz : -imp_xz;

                    // Position factor 1.0 for a cantilever and 0.5 otherwise; ColumnCreepHandler
                    // writes 0.5 as quam and every other value as line.
                    iitem.xi_y = xy_type == ColumnDesignDlgModel.FixationType.Cantilever ? 1.0 : 0.5;
                    iitem.xi_z = xz_type == ColumnDesignDlgModel.FixationType.Cantilever ? 1.0 : 0.5;

                    _imperfections[comb, col] = iitem;
                }
            }
        }

        /// <summary>
        /// The composite members Y (9) and Z (18) are the ones the code assigns; tests use any
        /// overlapping bit.
        /// </summary>
        [Flags]
        private enum ImpFlag : Int16
        {
            None = 0,
            YPlus = 1, ZPlus = 1 << 1,
            YMinus = 1 << 3, ZMinus = 1 << 4,
            Y = YPlus | YMinus,
            Z = ZPlus | ZMinus
        };


        /// <summary>
        /// Chooses which bending directions get an imperfection; displacements below 1e-6 count as
        /// zero.
        /// </summary>
        private ImpFlag DetermineImperfectionDirection(double u_y, double u_z, double N, double My, double Mz, double lambda_y, double lambda_z, double iy, double iz)
        {
            ImpFlag retval = ImpFlag.None;

            // With no displacement at all, the direction belongs to the plane with the higher
            // slenderness: equal or larger lambda_y gives Z.
            if(Math.Abs(u_y) < 1e-6 && Math.Abs(u_z) < 1e-6)
            {
                // just guess based on lamda or use default 90 deg.
                if(lambda_y >= lambda_z)
                    retval = ImpFlag.Z;
                else
                    retval = ImpFlag.Y;
            }
            else if(Math.Abs(u_y) < 1e-6)
            {
                // Only z displacement: Z is always set, and Y is added when the y slenderness is
                // lower.
                retval = ImpFlag.Z;
                if(lambda_y < lambda_z)
                {
                    retval |= ImpFlag.Y;
                }
            }
            else if(Math.Abs(u_z) < 1e-6)
            {
                retval = ImpFlag.Y;
                if(lambda_z < lambda_y)
                {
                    retval |= ImpFlag.Z;
                }
            }
            else  // (other.py(2712) 22.09.2017):
            {
                var XI_y = 0.0;
                var XI_z = 0.0;

                // If either moment is zero both ratios stay 0, which forces the single-direction
                // branch below.
                if(Math.Abs(My) > 1e-6 && Math.Abs(Mz) > 1e-6)
                {
                    // E.g. My 10, Mz 4 and iz/iy 1 give XI_z 2.5 and XI_y 0.4; both exceed 0.2, so
                    // XI_z must lie between 0.2 and 5.
                    XI_z = Math.Abs(My / Mz) * (iz / iy);
                    XI_y = 1.0 / XI_z;
                }

                // With comparable moments, near-equal slenderness (within 0.1) picks the larger
                // displacement, and a tie picks Z; otherwise both directions are used.
                if(XI_z > 0.2 && XI_y > 0.2) // XI_RATIO_MIN from other.py (2709) 22.09.2017
                {
                    if(Math.Abs(lambda_z - lambda_y) < 0.1) // if not lambda_tol: (other.py(2721) 22.09.2017)
                    {   
                        // this could potentially be written cleaner, if the
                        // - active - retval were not ORed at the end, so I
                        // could just assign without ORing..
                        if(Math.Abs(u_y) > Math.Abs(u_z)) 
                            retval = ImpFlag.Y;
                        else
                            retval = ImpFlag.Z;
                    }
                    else
                    {
                        // this makes the ORing above work, but is
                        // kinda redundant..
                        retval = (ImpFlag.Y | ImpFlag.Z);
                    }
                }
                else
                {
                    // ok, one direction vertical.
                    // Then check the other direction.
                    if(Math.Abs(u_y) > Math.Abs(u_z) + 1e-6)
                    {
                        // The larger displacement wins only if it leads by more than 1e-6; the
                        // other direction is added when its slenderness is lower.
                        retval = ImpFlag.Y;
                        if(lambda_z < lambda_y)
                        {
                            retval |= ImpFlag.Z;
                        }
                    }
                    else if(Math.Abs(u_z) > Math.Abs(u_y) + 1e-6)
                    {
                        retval = ImpFlag.Z;
                        if(lambda_y < lambda_z)
                        {
                            retval |= ImpFlag.Y;
                        }
                    }
                    else // final condition of imperfection direction setting
                    {
                        // Displacements equal within 1e-6 give no direction, and imperfections
                        // then come only from the zero-plane rule in the caller.
                        retval = ImpFlag.None;
                    }
                }
            }

            return retval;
        }

        private double[,,] CalculateDisplacements()
        {
            // Gives an estimated y and z displacement for each combination and column line.
            var res = new double[_comb_map.Count, _sln_map.Count, 2];

            ColumnDesignDlgModel.FixationType xy_type = _dlg.FixationTypeXYplane();
            ColumnDesignDlgModel.FixationType xz_type = _dlg.FixationTypeXZplane();

            // A single fixed stiffness is used for both axes and for every column.
            double EIy = 21600.0;
            double EIz = 21600.0;

            // works, because we have only one length
            double ly = _dlg.Columns.First().Length_Meters;

            for(int comb = 0; comb < _comb_map.Count; comb++)
            {
                for(int col = 0; col < _sln_map.Count; col++)
                {
                    double u_y = 0.0;
                    double u_z = 0.0;

                    // The _top values read elevation 0, which CalculateCombinationForces fills
                    // from base records, and the _bot values read elevation 2.
                    var My_top  = _comb_forces[comb, col, 0, 1];
                    var My_bot  = _comb_forces[comb, col, 2, 1];
                    var My_intv = _comb_forces[comb, col, 1, 1];
                    // The internal moment's deviation from a straight line between the ends, e.g.
                    // ends 6 and 0 with internal 3 give 0.
                    var dMy_intv = My_intv - 0.5 * (My_top + My_bot);

                    var Mz_top  = _comb_forces[comb, col, 0, 2];
                    var Mz_bot  = _comb_forces[comb, col, 2, 2];
                    var Mz_intv = _comb_forces[comb, col, 1, 2];
                    var dMz_intv = Mz_intv - 0.5 * (Mz_top + Mz_bot);

                    // the comments correspond to the original PL functions
                    // see: other.py, ~(2297)
                    // (return value (other.py (2337-2340))
                    // yz is the structs.fn.setup_term(list) built
                    // and then parsed as float.
                    if(xy_type == ColumnDesignDlgModel.FixationType.Cantilever)
                    {
                        // Cantilever: u_y = ((2*M0 + M2)/6 + dM/3) * L/EI; ends 6 and 0 with dM 0
                        // and L 4 give 2 * 4/21600, about 0.00037.
                        u_y = (2.0 * Mz_top + Mz_bot) / 6.0 + dMz_intv / 3.0;
                        u_y = u_y * ly / EIz;
                    }
                    else // (other.py (2351/2352))
                    {
                        // Other fixation uses quarter weights and a further factor 0.25, with the
                        // opposite sign to the cantilever case.
                        u_y = (Mz_top + Mz_bot) / 4.0 + dMz_intv / 2.4;
                        u_y = (-1.0) * u_y * 0.25 * ly / EIz;
                    }

                    if(xz_type == ColumnDesignDlgModel.FixationType.Cantilever)
                    {
                        // In the XZ plane the signs are reversed compared with the XY plane:
                        // negative for a cantilever, positive otherwise.
                        u_z = (2.0 * My_top + My_bot) / 6.0 + dMy_intv / 3.0;
                        u_z = (-1.0) * u_z * ly / EIy;
                    }
                    else // (other.py (2386/2387))
                    {
                        u_z = (My_top + My_bot) / 4.0 + dMy_intv / 2.4;
                        u_z = u_z * 0.25 * ly / EIy;
                    }
                    
                    res[comb, col, 0] = u_y;
                    res[comb, col, 1] = u_z;
                }
            }

            return res;
        }

        /// <summary>
        /// Fields left unset stay 0, so a direction without an imperfection has a zero offset.
        /// </summary>
        public class ImperfectionItem
        {
            // imperfection offsets am column ends (i:offset, j:offset_end)
            public double imp_y;
            public double imp_z;

            //offset position relative to the column height
            public double xi_y;
            public double xi_z;
        }
    }
}
