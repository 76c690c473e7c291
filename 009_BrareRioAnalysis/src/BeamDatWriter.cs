/*
 * Writes the text input for the BEAM program through the inherited writer _sw. Each command method
 * formats one keyword with its options into a single line, or into a header row plus data rows for
 * batches. Numeric values go through the inherited NF format provider. A writer is created either
 * on a new file, which gets the brand mark, an optional project define and the PROG header, or on
 * top of an existing DatWriter. Command methods are then called in the order their lines should
 * appear.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using BrareRio.Analysis.Beam;
using BrareRio.Utils;

namespace BrareRio.Analysis {
    public class BeamDatWriter : DatWriter, System.IDisposable {
        /// <summary>
        /// Header order matters: brand mark, a blank line, the #Define Project line only when
        /// project is non-blank, and last the PROG header, so every later command follows PROG.
        /// </summary>
        public BeamDatWriter(string datfilename, string project = null)
            : base(datfilename) {
            WriteRawLine(AnalysisAndDesignVersionAgent.Instance.BrandMark);
            WriteLine();

            if (!string.IsNullOrWhiteSpace(project)) {
                WriteRawLine("#Define Project =\"" + project + "\""); 
                WriteLine();
            }

            WritePROG("BEAM", false);
        }

        /// <summary>
        /// Builds on join_to through the base constructor and writes no brand mark or project
        /// define; two blank lines separate the new PROG header from earlier output.
        /// </summary>
        public BeamDatWriter(DatWriter join_to) : base(join_to) {
            WriteLine();
            WriteLine();
            WritePROG("BEAM", false);
        }

        public override void Dispose() {
            base.Dispose();
        }

        public override void WriteTEST() {
            _sw.WriteLine("TEST VRED BEME DSLN");
        }

        public void WriteDSLN(int designelementId) {
            _sw.WriteLine("DSLN NO {0}", designelementId);
        }

        /// <summary>
        /// Builds one POS line; TITL, PLAC and TEXT are each added only when their text is
        /// non-blank, in that order, and KOTE always comes last.
        /// </summary>
        public void WritePOS(string pos_title, string place_name, double elevation, string description = null) {
            StringBuilder sbr = new StringBuilder("POS", 80);
            if (!string.IsNullOrWhiteSpace(pos_title)) {
                sbr.AppendFormat(" TITL \"{0}\"", pos_title);
            }
            if (!string.IsNullOrWhiteSpace(place_name)) {
                sbr.AppendFormat(" PLAC \"{0}\"", place_name);
            }
            if (!string.IsNullOrWhiteSpace(description)) {
                sbr.AppendFormat(" TEXT \"{0}\"", description);
            }
            // Non-negative values get an explicit plus sign, zero included: 2.5 gives KOTE +2.500
            // and 0 gives KOTE +0.000, while -1.25 already carries its minus and gives KOTE
            // -1.250.
            if (elevation < 0) {
                sbr.AppendFormat(NF, " KOTE {0:F3}", elevation);
            }
            else {
                sbr.AppendFormat(NF, " KOTE +{0:F3}", elevation);
            }
            _sw.WriteLine(sbr.ToString());
        }


        /// <summary>
        /// X is always written with three decimals; the description follows without a keyword, in
        /// double quotes, only when non-blank.
        /// </summary>
        public void WriteLPOS(double xlocation, string description = null) {
            StringBuilder sbr = new StringBuilder("LPOS", 80);
            sbr.AppendFormat(NF, " X {0:F3}", xlocation);
            if (!string.IsNullOrWhiteSpace(description)) {
                sbr.AppendFormat(" \"{0}\"", description);
            }
            _sw.WriteLine(sbr.ToString());
        }

        /// <summary>
        /// The runtime type of As picks the unit tag: a boxed int gets [-], a boxed double gets
        /// [cm2], and anything else is written through ToString with no tag; e.g. As = 4 gives AS
        /// 4[-], As = 3.14 gives AS 3.14[cm2].
        /// </summary>
        public void WriteLRF(int layer, double xBegin, double xEnd, object As, double D, int matNr) {
            if (As is int?) {
                _sw.WriteLine(string.Format(NF, "LRF LAY {0} XB {1:F3} XE {2:F3} AS {3}[-] D {4:F1} MRF {5}", layer, xBegin, xEnd, As, D, matNr));
            }
            else if (As is double?) {
                _sw.WriteLine(string.Format(NF, "LRF LAY {0} XB {1:F3} XE {2:F3} AS {3}[cm2] D {4:F1} MRF {5}", layer, xBegin, xEnd, As, D, matNr));
            }
            else {
                _sw.WriteLine(string.Format(NF, "LRF LAY {0} XB {1:F3} XE {2:F3} AS {3} D {4:F1} MRF {5}", layer, xBegin, xEnd, As.ToString(), D, matNr));
            }
        }

        /// <summary>
        /// Zero entries write nothing and one entry falls back to the single-line overload; two or
        /// more write a column header row and then one indented row per entry without keywords,
        /// using the same unit-tag rule for Item4.
        /// </summary>
        public void WriteLRF(IEnumerable<(int, double, double, object, double, int)> data) {
            int n = data.Count();
            if (n == 0) { return; }
            if (n == 1) {
                var f = data.First();
                WriteLRF(f.Item1, f.Item2, f.Item3, f.Item4, f.Item5, f.Item6);
                return;
            }

            _sw.WriteLine("LRF LAY   XB   XE   AS   D   MRF");
            foreach (var d in data) {
                if (d.Item4 is int?) {
                    _sw.WriteLine(string.Format(NF, "     {0}  {1:F3}  {2:F3}  {3}[-]  {4:F1}  {5}", d.Item1, d.Item2, d.Item3, d.Item4, d.Item5, d.Item6));
                }
                else if (d.Item4 is double?) {
                    _sw.WriteLine(string.Format(NF, "     {0}  {1:F3}  {2:F3}  {3}[cm2]  {4:F1}  {5}", d.Item1, d.Item2, d.Item3, d.Item4, d.Item5, d.Item6));
                }
                else {
                    _sw.WriteLine(string.Format(NF, "     {0}  {1:F3}  {2:F3}  {3}  {4:F1}  {5}", d.Item1, d.Item2, d.Item3, d.Item4.ToString(), d.Item5, d.Item6));
                }
            }
        }

        /// <summary>
        /// Keeps the line short by leaving out near-default values: XB and XE only when their
        /// magnitude exceeds 1e-5, D only when its magnitude exceeds 5, NRFB only above 1; LAY and
        /// MRF are always written.
        /// </summary>
        public void WriteSRF(int lay, double xb, double xe, double asw, double sw, double d, int nrfb, int mrf) {
            StringBuilder sbr = new StringBuilder("SRF", 80);
            sbr.AppendFormat($" LAY {lay}");
            if (System.Math.Abs(xb) > 1e-5) {
                sbr.AppendFormat(NF, " XB {0:F3}", xb);
            }
            if (System.Math.Abs(xe) > 1e-5) {
                sbr.AppendFormat(NF, " XE {0:F3}", xe);
            }
            // Exactly one of ASW or SW is written: a practically zero spacing means the area per
            // metre is given, e.g. sw = 0, asw = 5.65 gives ASW 5.650[cm2/m], while sw = 0.2 gives
            // SW 0.200 and drops asw.
            if (System.Math.Abs(sw) < 1e-5) {
                sbr.AppendFormat(NF, " ASW {0:F3}[cm2/m]", asw);
            }
            else {
                sbr.AppendFormat(NF, " SW {0:F3}", sw);
            }
            if (System.Math.Abs(d) > 5) {
                sbr.AppendFormat(NF, " D {0:F1}", d);
            }
            if (nrfb > 1) {
                sbr.AppendFormat($" NRFB {nrfb}");
            }
            sbr.AppendFormat($" MRF {mrf}");
            _sw.WriteLine(sbr.ToString());
        }

        /// <summary>
        /// Same zero/one/many split as the LRF batch, but in table form every column, ASW and SW
        /// included, is written for each row with no omission of small values.
        /// </summary>
        public void WriteSRF(IEnumerable<(int, double, double, double, double, double, int, int)> data) {
            int n = data.Count();

            if (n == 0) { return; }
            if (n == 1) {
                var f = data.First();
                WriteSRF(f.Item1, f.Item2, f.Item3, f.Item4, f.Item5, f.Item6, f.Item7, f.Item8);
                return;
            }


            _sw.WriteLine("SRF LAY  XB  XE  ASW SW  D  NRFB MRF");
            foreach (var d in data) {
                _sw.WriteLine(string.Format(NF, "   {0}  {1:F3} {2:F3} {3:F3}[cm2/m] {4:F3} {5:F1} {6} {7}", d.Item1, d.Item2, d.Item3, d.Item4, d.Item5, d.Item6, d.Item7, d.Item8));
            }
        }

        public void WriteCOMB(string load_case, string action_type, string designation) {
            _sw.WriteLine("COMB " + load_case + " " + action_type + " TITL \"" + designation + "\"");
        }

        /// <summary>
        /// Writes one ECHO line per option in a fixed order, each value taken from its ToString
        /// text.
        /// </summary>
        public void Write(ECHO data) {
            WriteLabelLine("Label Echo Options");
            var defined = new ECHO();
            DatItemAttribute.SetDefaultValues(defined);

            _sw.WriteLine("ECHO MAT  " + data.mat.ToString());
            _sw.WriteLine("ECHO NCS  " + data.ncs.ToString());
            _sw.WriteLine("ECHO SYST " + data.syst.ToString());
            _sw.WriteLine("ECHO ULS  " + data.uls.ToString());
            _sw.WriteLine("ECHO SLS  " + data.sls.ToString());
            _sw.WriteLine("ECHO FACT " + data.fact.ToString());
            _sw.WriteLine("ECHO COMB " + data.comb.ToString());
            _sw.WriteLine("ECHO FORC " + data.forc.ToString());
            _sw.WriteLine("ECHO RFC " + data.rfc.ToString());
            _sw.WriteLine("ECHO CRCK " + data.crck.ToString());
            _sw.WriteLine("ECHO DEFL " + data.defl.ToString());
        }

        public void Write(CTRL data) {
            StringBuilder sbr = new StringBuilder(128);

            WriteLabelLine("Label Ctrl Options");
            _sw.WriteLine("CTRL SMOO " + data.smoo.ToString());
            _sw.WriteLine("CTRL AXIA " + data.axia.ToString());
            _sw.WriteLine("CTRL NETT " + data.nett.ToString());
        }

        /// <summary>
        /// With echo_extended the DEFL value is followed by ,I,II, giving CTRL DEFL (value),I,II;
        /// the CTRL EPCS NO line is added only when creep and shrinkage are excluded.
        /// </summary>
        public void Write_DeflectionCTRL(CTRL.DEFL defl, bool no_creep_and_shrinkage, bool echo_extended) {
            StringBuilder sbr = new StringBuilder(128);

            sbr.Append("CTRL DEFL (").Append(defl.ToString()).Append(")");
            if (echo_extended) { sbr.Append(",I,II"); }
            _sw.WriteLine(sbr.ToString());
            if (no_creep_and_shrinkage) { _sw.WriteLine("CTRL EPCS NO"); }
        }

        /// <summary>
        /// TETA VAR replaces the numeric angle when teta_var is set; otherwise teta is formatted
        /// with the pattern FormatOf returns for the TETA key, and TYPE always follows.
        /// </summary>
        public void Write(DESI data) {
            WriteLabelLine("Label Ctrl Options for the Design");
            StringBuilder sbr = new StringBuilder("DESI", 80);
            if (data.teta_var) {
                sbr.Append(" TETA VAR");
            }
            else {
                sbr.AppendFormat(NF, FormatOf(data, "TETA"), data.teta);
            }
            sbr.Append(" TYPE " + data.type.ToString());
            _sw.WriteLine(sbr.ToString());
        }

        public void WriteDELR(double ratio) {
            _sw.WriteLine(string.Format(NF, "DELR DELT {0:F3} TYPE ALL", ratio));
        }

        /// <summary>
        /// The two modes write different item sets: the plain mode gives PHI, EPCS and BETA, the
        /// extended mode gives BETA followed by T, RH, TEMP, T0 and TS, so BETA is the only item in
        /// both.
        /// </summary>
        public void Write(DEFL data, bool extended = false) {
            DEFL defined = new DEFL();
            StringBuilder sbr = new StringBuilder("DEFL", 80);
            if (!extended) {
                sbr.AppendFormat(NF, FormatOf(data, "PHI"), data.phi);
                sbr.AppendFormat(NF, FormatOf(data, "EPCS"), data.epcs);
            }
            sbr.AppendFormat(NF, FormatOf(data, "BETA"), data.beta);
            if (extended) {
                sbr.AppendFormat(NF, FormatOf(data, "T"), data.t);
                sbr.AppendFormat(NF, FormatOf(data, "RH"), data.rh);
                sbr.AppendFormat(NF, FormatOf(data, "TEMP"), data.temp);
                sbr.AppendFormat(NF, FormatOf(data, "T0"), data.t0);
                sbr.AppendFormat(NF, FormatOf(data, "TS"), data.ts);
            }
            _sw.WriteLine(sbr.ToString());
        }

        /// <summary>
        /// WK is multiplied by 1000 before formatting, so a value of 0.0003 is written as 0.3 using
        /// the WK pattern from FormatOf; FCTE is written unscaled.
        /// </summary>
        public void Write(CRCK data) {
            CRCK m_defined = new CRCK();
            DatItemAttribute.SetDefaultValues(m_defined);
            StringBuilder sbr = new StringBuilder("CRCK", 80);
            sbr.AppendFormat(NF, FormatOf(data, "WK"), data.wk * 1000);    // Revit is in m - BrareRio expects it in mm. Thus, we have to scale up.
            sbr.AppendFormat(NF, FormatOf(data, "FCTE"), data.fcte);
            _sw.WriteLine(sbr.ToString());
        }

    }
}
