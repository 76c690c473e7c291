/*
 * Turns the selected non-fire load combinations into creep load cases and writes them as analysis
 * input to a stream. It also records, per combination, the creep coefficient for each column line.
 * The first block writes one creep load case per combination: its quasi-permanent load-case shares
 * plus any column imperfections from a ColumnImperfectionHandler, which must already be set up.
 * The second block asks either STAR2 or FEABENCH, chosen by a registry flag, to compute the
 * combinations recorded during the first block. The recorded table is rebuilt on every write, so
 * the query methods only reflect the latest call.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;

using Autodesk.Revit.DB;

using ET = Autodesk.Revit.DB.ExtensibleStorage;

using BrareRio.Analysis.Data;
using BrareRio.Analysis.UI;
using BrareRio;
using static BrareRio.UI.Dialogs;


using CT = BrareRio.Analysis.CombinationRule.ActionTypeEnum;

namespace BrareRio.Analysis
{
    public class ColumnCreepHandler
    {
        /// <summary>
        /// Supplies the design settings, load cases and combinations read during the write.
        /// </summary>
        private ColumnDesignDlgModel _dlg;

        // Mask of 
        //   list(combid)(value)
        Dictionary<int, Dictionary<int, double>> _creep_lc = null;

        /// <summary>
        /// Starts with an empty table, so the query methods answer "none" until
        /// WriteStar2CreepCalculation has filled it.
        /// </summary>
        public ColumnCreepHandler(ColumnDesignDlgModel dlg)
        {
            _dlg = dlg;
            _creep_lc = new Dictionary<int, Dictionary<int, double>>();
        }

        /// <summary>
        /// True only for combinations that got a creep load case during the last write, including
        /// those whose coefficient map stayed empty because they had no imperfections.
        /// </summary>
        public bool HasCreepFactorsOfCombination(int comb_id)
        {
            return _creep_lc?.ContainsKey(comb_id) ?? false;
        }

        /// <summary>
        /// Returns the map from structural line id to creep coefficient, or null for a combination
        /// with no creep case.
        /// </summary>
        public Dictionary<int, double> GetCreepFactorsOfCombination(int comb_id)
        {
            if(_creep_lc?.ContainsKey(comb_id) == false)
                return null;

            return _creep_lc[comb_id];
        }

        /// <summary>
        /// Each creep case is numbered as combination number plus 8000, so combination 12 becomes
        /// load case 8012 in both blocks written here.
        /// </summary>
        public void WriteStar2CreepCalculation(System.IO.StreamWriter dw, int ilang, System.Globalization.NumberFormatInfo nf, ColumnImperfectionHandler imperfections)
        {
            // Clears results of any earlier write first, so a run with creep switched off leaves
            // the handler reporting no creep factors.
            _creep_lc = new Dictionary<int, Dictionary<int, double>>();

            if(!_dlg.Design.ConsiderCreep)
                return;

            // The same final creep coefficient is stored for every imperfect column line of every
            // combination.
            double phi = _dlg.Design.FinalCreepCoefficient;

            dw.WriteLine("+PROG SOFILOAD urs:xxx");
            dw.WriteLine("HEAD Creep load cases");
            dw.WriteLine("PAGE UNII 0 LANO {0}", ilang.ToString());
            dw.WriteLine("ECHO FULL 0");
            dw.WriteLine("ACT C");
            dw.WriteLine();
            // Every factor's load case number must appear in LoadCases, otherwise the lookup below
            // throws KeyNotFoundException.
            var LcDescr = new Dictionary<int, string>();
            foreach(var lc in _dlg.LoadCases)
            {
                LcDescr[lc.Id] = lc.Action;
            }

            // Each entry holds a load case number, its psi2 factor and its action text; the list
            // is cleared and reused per combination.
            var lc_parts = new List<Tuple<int, double, string>>();

            // literatur has evolving psi2 values for fire design
            // which means that a dectivated option still needs to be considered here..

            // Caution:
            // Change of psi to approx. zero (1E-6) leads to the creep cases inadvertently calculated as fire cases
            // Therefore, the code was adapted accordingly
            var relevant_comb = _dlg.AllCombinations.Where(c => c.ActionType != CT.comb_fi &&
                                                                c.ActionType != CT.ac_fi &&
                                                                c.ActionType != CT.comb_fi_lim);
            
            foreach(var comb in relevant_comb)
            {
                // Unselected combinations get no creep case and are therefore also skipped in the
                // second block.
                if(!comb.Selected) continue;

                lc_parts.Clear();

                foreach(var fac in comb.Factors)
                {
                    var act = LcDescr[fac.LoadCaseNumber];
                    if(fac.Psi2 > 0.0)
                    {
                        // Revit gets stuck, if you put the '$' at the end,
                        // also if one of the LC is missing within the F-files
                        // it gets stuck...
                        lc_parts.Add(Tuple.Create(fac.LoadCaseNumber, fac.Psi2, act));
                    }
                }

                // A combination with no positive psi2 factor is neither written nor recorded.
                if(lc_parts.Count == 0) continue;

                // Builds the title from the action and load case number of each share, e.g.
                // "G(1)+Q(3)" for load cases 1 and 3 with actions G and Q.
                var title = new System.IO.StringWriter();
                for(int i = 0; i < lc_parts.Count; i++)
                {
                    var tp = lc_parts[i];
                    title.Write("{0}{1}({2})", i > 0 ? "+" : "", tp.Item3, tp.Item1);
                }

                // If the combination has imperfections, "+I" is appended, turning the example into
                // "G(1)+Q(3)+I".
                if(imperfections.HasImperfectionsOfCombination(comb.Number))
                {
                    title.Write(imperfections.CreateImperfectionString(comb.Number));
                }

                // With combination 12 this writes LC 8012 Type C Titl 'G(1)+Q(3)+I'.
                dw.WriteLine("LC {0} Type {1} Titl '{2}'",
                    comb.Number + 8000, "C", title.ToString());

                foreach(var tp in lc_parts)
                {
                    // The creep case copies each load case scaled by its psi2, e.g. COPY 3 0.30
                    // for psi2 = 0.3; nf fixes the decimal separator.
                    dw.WriteLine("  COPY {0} {1}", tp.Item1, tp.Item2.ToString("F2", nf));
                }

                // finally add the imperfection information if present
                var hash_lc = new Dictionary<int, double>();
                if(imperfections.HasImperfectionsOfCombination(comb.Number))
                {
                    var imp_list = imperfections.GetImperfectionsOfCombination(comb.Number);
                    foreach(var item in imp_list)
                    {
                        // Imperfection offsets are scaled by 1000 before writing, so 0.0025 is
                        // written as 2.5.
                        var iy = item.Value.imp_y * 1000.0;
                        var iz = item.Value.imp_z * 1000.0;
                        
                        // A position factor of exactly 0.5, used for non-cantilever columns,
                        // selects quam; the cantilever value 1.0 selects line.
                        var refy = item.Value.xi_y == 0.5 ? "quam" : "line";
                        var refz = item.Value.xi_z == 0.5 ? "quam" : "line";

                        // Offsets below 0.0001 after scaling are left out, so a column line
                        // imperfect in one direction gets only one LINE record.
                        if(Math.Abs(iy) > 0.0001) 
                            dw.WriteLine("  LINE SLN {0} NREF {1} TYPE uy {2}", item.Key, refy, iy.ToString("F1", nf));
                        
                        if(Math.Abs(iz) > 0.0001) 
                            dw.WriteLine("  LINE SLN {0} NREF {1} TYPE uz {2}", item.Key, refz, iz.ToString("F1", nf));

                        // writing here is okay, because the iterators are both
                        // based on the hashmap of the imperfection handler
                        hash_lc.Add(item.Key, phi);
                    }
                }

                // Recorded even when hash_lc is empty; that makes the combination count as having
                // a creep case below.
                _creep_lc.Add(comb.Number, hash_lc);
                dw.WriteLine();
            }
            dw.WriteLine("END");
            dw.WriteLine();
            //
            // STAR2 describes the creep case """"BrareRio-internal"""" as 
            // linear and normal.. but its geometric non-linear and not-dependent
            // on RespMode Tens/Compr..
            // ---> FEABENCH
            //
            bool _feaBenchMode = Registry.IsFeaBenchModeEnabled(@"Software\BrareRio\FEAX");

            // Both branches list the same recorded combinations; only the program and its control
            // records differ.
            if(!_feaBenchMode)
            {
                dw.WriteLine("+PROG STAR2 urs:xxx");
                dw.WriteLine("Head Calculation of creep load cases");
                dw.WriteLine("PAGE UNII 0 LANO {0}", ilang.ToString());
                dw.WriteLine();

                // Only selected combinations whose creep case was written above are listed here.
                foreach(var comb in _dlg.AllCombinations)
                {
                    // Skips combinations with no creep case, so every LC number written here was
                    // defined in the block above.
                    if(!comb.Selected || !_creep_lc.ContainsKey(comb.Number)) continue;

                    dw.WriteLine("CTRL II 20");
                    dw.WriteLine("GRP FACS 1/1.5");
                    dw.WriteLine("LC {0}", comb.Number + 8000);
                    dw.WriteLine("END");
                    dw.WriteLine();
                }
                dw.WriteLine();
            }
            else
            {
                dw.WriteLine("+PROG FEABENCH urs:xxx");
                dw.WriteLine("Head Calculation of creep load cases");
                dw.WriteLine("PAGE UNII 0 LANO {0}", ilang.ToString());
                dw.WriteLine();

                foreach(var comb in _dlg.AllCombinations)
                {
                    if(!comb.Selected || !_creep_lc.ContainsKey(comb.Number)) continue;

                    dw.WriteLine("TASK 'FEA' PHYS 'LINE' GEOM 'TH3'");
                    dw.WriteLine("CONV IMAX 30"); // see new convergence check (other.py (2863))
                    dw.WriteLine("GRP - FACS 1/1.5");
                    dw.WriteLine("LC {0}", (comb.Number + 8000));
                    dw.WriteLine();
                }
                dw.WriteLine("END");
                dw.WriteLine();
            }
        }
    }
}
