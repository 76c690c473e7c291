/*
 * Turns a column design dialog's data into a text input file for an external analysis program,
 * then hands that file to a task scheduler. WriteColumnProjectDat checks the database, keeps the
 * internal forces of load cases that selected combinations use, sorts them, writes the file header
 * and passes control to WriteNCMColumnCalculation. That method relies on CreateEchoLine,
 * CreatePosLine and CreateFireProtectionProofLine for shared line formats. ScheduleCalculation
 * registers the written file, and StartWaitingTasks launches queued tasks. The remaining helpers
 * write combination blocks, point loads, identifiers, a default def file and support spring values
 * from fixation degrees.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis.UI;
using BrareRio.Analysis;
using BrareRio.Analysis.Column;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.Export;
using BrareRio.DB;
using BrareRio.FileSystem;
using BrareRio.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.IO;
using System.Text;
using Units = BrareRio.Utils.Units;
using Math = System.Math;

namespace BrareRio.Analysis
{
    // do not localize any constant string in this file, as they are used for computation,
    // not for visualization!
    public static class Calculation
    {
        /// <summary>
        /// Returns the base name of the written file, without directory or ".dat". It returns an
        /// empty string when there are no columns, when the database check fails, or when any
        /// exception is thrown. The full path is the design subdirectory plus this name plus
        /// ".dat".
        /// </summary>
        public static string WriteColumnProjectDat(UIDocument uiDoc, ColumnDesignDlgModel dialog_data)
        {
            // Declared outside the try so the name is still in scope for the final return, after
            // the using block has closed the file.
            string dat_file_header = string.Empty;

            try
            {
                Document rvtDoc = dialog_data.RevitDocument;
                // The dialog keeps its own document reference, and every later step reads from it,
                // so it has to match the active UI document.
                Debug.rvt_assert(uiDoc.Document.Equals(rvtDoc), "Different Revit documents!");

                // Exits before any directory or file is created.
                if (dialog_data.Columns.Count == 0) return string.Empty;

                // 00 pepare variables
                string dir_subpath = AnalysisDesignUtil.DesignSubdirectoryPath(rvtDoc, DesignCategory.Column);

                // Directory.CreateDirectory does nothing when the folder already exists, so
                // repeated runs reuse it.
                Directory.CreateDirectory(dir_subpath);

                // The same string serves as the file name stem and as the return value.
                dat_file_header = AnalysisDesignUtil.CreateDesignFileName(DesignCategory.Column, dialog_data.Name);

                FeaxProjectCommonSettings pcs = new FeaxProjectCommonSettings();
                pcs.ReadFromDocument(rvtDoc);
                // The database's Work instance is read only if CheckAndUpdateActiveSdb succeeds.
                // On failure sdb stays null and the method returns without writing anything.
                bool initial_update_db = CDBaseIntegration.CheckAndUpdateActiveSdb(rvtDoc, false);
                ICdb sdb = initial_update_db ? BrarerioDB.Instance(rvtDoc)?.Work : null;

                if (sdb == null)
                {
                    return string.Empty;
                }

                BrarerioSystem brarerio_sys = new BrarerioSystem(sdb);

                // The converter follows the project's coordinate system type. Later, toCdbVec of
                // the up vector decides the sign of the column base elevations.
                ISystemConverter conv = brarerio_sys.CreateSystemConverter(rvtDoc, pcs.CoordinateSystemType);

                // This language code is written into every PAGE ... LANO line.
                int ilang = ResourceProvider.getCurrentBrarerioLanguageCode(ResourceProvider.RevitAddin.COLUMN_CALC);

                // LC number verification
                IEnumerable<int> lc_assigned = dialog_data.AllCombinations.Where(co => co.Selected).SelectMany(co => co.Factors.Select(fi => fi.LoadCaseNumber)).Distinct();

                // Keeps forces whose load case appears in lc_assigned and that belong to the
                // selected design option. For example, with lc_assigned {1, 2}, forces of LC 3 or
                // of another design option are dropped.
                IEnumerable<ColumnDesignDlgModel.InternalForce> active_lc =
                    dialog_data.InternalForces.Where(fi => lc_assigned.Contains(fi.LoadCaseId)
                                                            && fi.DesignOption == dialog_data.SelectedDesignOption);

                // Builds a link one folder up from the design subdirectory, for example "..\Tower"
                // for a source database named "Tower.cdb" on Windows.
                string project_link = Path.GetFileNameWithoutExtension(dialog_data.SourceDatabaseName);
                project_link = Path.Combine(@"..", project_link);

                // The using block disposes the DatFile, so the file is closed even when writing
                // throws and the catch below runs.
                using (DatFile dw_dat = new DatFile(dir_subpath + dat_file_header + ".dat"))
                {
                    Analysis.Export.ExportManager.InitializeConverterFromSdb(rvtDoc);

                    var feawriter = dw_dat.Writer;
                    // Every numeric value below is formatted through this NumberFormatInfo, not
                    // the thread culture.
                    var nf = dw_dat.NumberFormat;

                    feawriter.WriteLine(AnalysisAndDesignVersionAgent.Instance.BrandMark);
                    feawriter.WriteLine();

                    feawriter.WriteLine("#define project=\"{0}\"", project_link);
                    feawriter.WriteLine();

                    // Sorting by load case, then structural line, then elevation puts all forces
                    // of one load case on one line next to each other. WriteNCMColumnCalculation
                    // detects the end of such a group by looking at the next item.
                    IOrderedEnumerable<ColumnDesignDlgModel.InternalForce> point_loads =
                        active_lc.OrderBy(pi => pi.LoadCaseId).ThenBy(pi => pi.StructuralLineId).ThenBy(pi => pi.Elevation.LevelElevation);
                    feawriter.WriteLine("!#!Chapter {0}", dialog_data.Name);

                    WriteNCMColumnCalculation(feawriter, dialog_data, point_loads, ilang, nf, conv);
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported through the assertion and becomes an empty result, the
                // same one callers get when nothing is written.
                Debug.rvt_assert(false, ex.Message);
                return string.Empty;
            }
            return dat_file_header;
        }
        //###########################################################################################
        static string CreateCoorString(XYZ pnt, string numfix, NumberFormatInfo nf)
        {
            // Produces "X<numfix> x Y<numfix> y Z<numfix> z ", with each coordinate passed through
            // Units.ft2m and given five decimals. numfix sits directly after each axis letter, and
            // the string ends with a trailing space.
            var coor = new StringBuilder();
            coor.AppendFormat("X{3} {0} Y{3} {1} Z{3} {2} ",
                Units.ft2m(pnt.X).ToString("F5", nf),
                Units.ft2m(pnt.Y).ToString("F5", nf),
                Units.ft2m(pnt.Z).ToString("F5", nf),
                numfix);

            return coor.ToString();
        }

        /// <summary>
        /// Writes two program blocks. The first defines each selected combination as a load case
        /// built from factored COPY lines plus imperfection and creep entries. The second holds the
        /// per-combination calculation settings, either as STAR2 or as FEABENCH depending on
        /// isFeaBenchEnabled. Both loops skip unselected combinations, so each block covers the
        /// same combination numbers.
        /// </summary>
        static void
        WriteStar2Calculation(
            StreamWriter dw,
            ColumnDesignDlgModel dialog_data,
            ColumnImperfectionHandler imperfections,
            ColumnCreepHandler creep_handler,
            bool isFeaBenchEnabled,
            int ilang,
            NumberFormatInfo nf)
        {
            dw.WriteLine("+PROG SOFILOAD urs:xxx");
            dw.WriteLine("HEAD Combination load cases");
            dw.WriteLine("PAGE UNII 0 LANO {0}", ilang);
            dw.WriteLine();

            foreach (var combination in dialog_data.AllCombinations) {
                if (combination.Selected) {
                    // The title starts with the formula, gains "+C" when creep factors exist, then
                    // the imperfection text. For example, formula "1.35G+1.5Q" with creep becomes
                    // "1.35G+1.5Q+C" plus any imperfection suffix.
                    StringBuilder st_comb = new StringBuilder(combination.Formula);

                    if (creep_handler.HasCreepFactorsOfCombination(combination.Number))
                        st_comb.Append("+C");

                    if (imperfections.HasImperfectionsOfCombination(combination.Number))
                        st_comb.Append(imperfections.CreateImperfectionString(combination.Number));

                    // A blank action type text is written as NONE.
                    string acttype = string.IsNullOrWhiteSpace(combination.ActionTypeAsString) ? "NONE" : combination.ActionTypeAsString;


                    dw.WriteLine("LC {0} TYPE {1} TITL \"{2}\"", combination.Number, acttype, st_comb.ToString());

                    foreach (var factor in combination.Factors) {
                        // Each factor copies one primary load case, scaled, with three decimals.
                        // For example, factor 1.35 on LC 2 gives "COPY 2 FACT 1.350".
                        dw.WriteLine("  COPY {0} FACT {1}", factor.LoadCaseNumber, factor.Factor.ToString("F3", nf));
                    }

                    if (imperfections.HasImperfectionsOfCombination(combination.Number))
                    {
                        foreach (var item in imperfections.GetImperfectionsOfCombination(combination.Number))
                        {
                            // Imperfection values are multiplied by 1000 and printed with one
                            // decimal, so 0.0025 becomes "2.5".
                            double val_y = item.Value.imp_y * 1000.0;
                            double val_z = item.Value.imp_z * 1000.0;

                            // Only an exact 0.5 selects "quam"; any other xi, such as 0.4999,
                            // selects "line".
                            string nref_y = item.Value.xi_y == 0.5 ? "quam" : "line";
                            string nref_z = item.Value.xi_z == 0.5 ? "quam" : "line";

                            // A component whose scaled size is 0.0001 or less is not written, so a
                            // line with only a y imperfection gets a single LINE entry.
                            if (Math.Abs(val_y) > 0.0001)
                                dw.WriteLine("  LINE SLN {0} NREF {1} TYPE uy {2}", item.Key, nref_y, val_y.ToString("F1", nf));

                            if (Math.Abs(val_z) > 0.0001)
                                dw.WriteLine("  LINE SLN {0} NREF {1} TYPE uz {2}", item.Key, nref_z, val_z.ToString("F1", nf));
                        }
                    }
                    if (creep_handler.HasCreepFactorsOfCombination(combination.Number))
                        foreach (var item in creep_handler.GetCreepFactorsOfCombination(combination.Number))
                        {
                            // OPT is the combination number plus 8000, so combination 12 writes
                            // OPT 8012. P has two decimals.
                            dw.WriteLine("  BEPL SLN {0} TYPE prim P {1} OPT {2}", 
                                item.Key, item.Value.ToString("F2", nf), combination.Number + 8000);
                        }

                    dw.WriteLine();
                } // if (co.bSelected)
            } // foreach(combination)
            dw.WriteLine("END");
            dw.WriteLine();
            // Exactly one of the two solver blocks is written.
            if (!isFeaBenchEnabled)
            {
                dw.WriteLine("+PROG STAR2 urs:xxx");
                dw.WriteLine("HEAD Calculation of combination load cases");
                dw.WriteLine("PAGE UNII 0 LANO {0}", ilang);
                dw.WriteLine();
                foreach (var combination in dialog_data.AllCombinations)
                {
                    if (combination.Selected)
                    {
                        // ULTI/UK1 are defaults that stay for any action type the switch does not
                        // list.
                        string acttype = "ULTI";
                        string acttypename = "UK1";
                        switch (combination.ActionType)
                        {
                            case CombinationRule.ActionTypeEnum.ULS:
                                acttype = "ULTI";
                                acttypename = "UK1";
                                break;
                            case CombinationRule.ActionTypeEnum.SLS:
                            // SLS, SDL and None all share the ACCI/AK1 setting.
                            case CombinationRule.ActionTypeEnum.SDL:
                            case CombinationRule.ActionTypeEnum.None:
                                acttype = "ACCI";
                                acttypename = "AK1";
                                break;
                        } // switch (actiontype)
                        dw.WriteLine("CTRL II 100");
                        // SVRF is 1 for net cross-section design and 0 otherwise.
                        dw.WriteLine("CTRL SVRF {0}", dialog_data.Design.NetCrossSection ? "1" : "0");
                        dw.WriteLine("LC {0}", combination.Number);
                        dw.WriteLine("REIN beam sing LCR {0}", combination.Number);
                        dw.WriteLine("DESI {0} SMOD yes AMAX 20", acttype);
                        dw.WriteLine("NSTR {0}", acttypename);
                        dw.WriteLine("END");
                        dw.WriteLine();
                    }
                }
                dw.WriteLine("END");
                dw.WriteLine();
            }
            else
            {
                dw.WriteLine("+PROG FEABENCH urs:xxx");
                dw.WriteLine("HEAD Calculation of combination load cases");
                dw.WriteLine("PAGE UNII 0 LANO {0}", ilang);
                dw.WriteLine();
                foreach (var combination in dialog_data.AllCombinations)
                {
                    if (combination.Selected)
                    {
                        // The quoted defaults stay only for action types the switch does not
                        // match. ULS gives 'ULTI' and the listed others give 'ACCI', with 'SLD' in
                        // every case.
                        string combimode = "'ULD'";
                        string stabilitymode = "'SLD'";
                        switch (combination.ActionType)
                        {
                            case CombinationRule.ActionTypeEnum.ULS:
                                combimode = "'ULTI'";
                                stabilitymode = "'SLD'";
                                break;
                            case CombinationRule.ActionTypeEnum.SLS:
                            case CombinationRule.ActionTypeEnum.SDL:
                            case CombinationRule.ActionTypeEnum.None:
                                combimode = "'ACCI'";
                                stabilitymode = "'SLD'";
                                break;
                        } // switch (actiontype)
                        dw.WriteLine("TASK 'FEA' PHYS 'NONL' GEOM 'TH3'");
                        dw.WriteLine("CONV IMAX 30");
                        dw.WriteLine("DESI STAT {0}", combimode);
                        dw.WriteLine("MCRL STAT {0}", stabilitymode);
                        // The reinforcement cross-section keyword follows the same net/gross
                        // choice as SVRF in the other branch.
                        dw.WriteLine("REIN DIST 'SLN' RFCS {0}", dialog_data.Design.NetCrossSection ? "'NET'" : "'GROS'");
                        dw.WriteLine("LC {0}", combination.Number);
                        dw.WriteLine();
                    }
                }
                dw.WriteLine("END");
                dw.WriteLine();
            }
        } // WriteStar2Calculation

        /// <summary>
        /// Writes one COLUMN block: the echo settings, control, position, creep and imperfection
        /// lines, the length, the buckling fixation, a COMB line per selected combination and fire
        /// combination, one SLN line per column found in the building graph, and then the fire
        /// proof lines. It needs at least one column, because the length is read from the first
        /// one.
        /// </summary>
        static void
        WriteStar2ColumnResult(
            StreamWriter dw,
            ColumnDesignDlgModel dialog_data,
            Dictionary<int, CrossSection> cross_section_dict,
            ColumnImperfectionHandler imperfections,
            ColumnCreepHandler creep_handler,
            int ilang,
            NumberFormatInfo nf,
            ISystemConverter system_converter
            )
        {
            dw.WriteLine("+PROG COLUMN $ Item S1");
            dw.WriteLine("HEAD");
            dw.WriteLine("PAGE UNII 0 LANO {0}", ilang);

            // Passing false keeps the REAC and DEFO echo lines.
            CreateEchoLine(dw, dialog_data, false);

            dw.WriteLine("CTRL TH2");
            dw.WriteLine("CTRL DESI");
            if (dialog_data.Design.NetCrossSection)
                dw.WriteLine("CTRL NETT yes");

            dw.WriteLine(CreatePosLine(dialog_data));

            if (dialog_data.Design.ConsiderCreep)
                dw.WriteLine("CREP PHI {0}", dialog_data.Design.FinalCreepCoefficient.ToString("F2", nf));

            // The IMP line is written only when at least one imperfection is positive; zero and
            // negative values both leave it out.
            if (dialog_data.Design.GeometricImperfectionXY > 0.0
                || dialog_data.Design.GeometricImperfectionXZ > 0.0)
            {
                dw.WriteLine("IMP EIXY {0} EIXZ {1}",
                    dialog_data.Design.GeometricImperfectionXY.ToString("F5", nf),
                    dialog_data.Design.GeometricImperfectionXZ.ToString("F5", nf));
            }

            // The first column's length stands for the whole group.
            dw.WriteLine("GEOM L {0}", dialog_data.Columns[0].Length_Meters.ToString("F3", nf));

            // FixBendingDirection 1 writes BUCK FIX XY and 2 writes BUCK FIX XZ; any other value
            // writes no BUCK line.
            if (dialog_data.Design.FixBendingDirection == 1)
                dw.WriteLine("BUCK FIX XY");
            else if (dialog_data.Design.FixBendingDirection == 2)
                dw.WriteLine("BUCK FIX XZ");

            foreach (var combination in dialog_data.AllCombinations) {
                if (combination.Selected) {
                    StringBuilder st_comb = new StringBuilder(combination.Formula);

                    if (creep_handler.HasCreepFactorsOfCombination(combination.Number))
                        st_comb.Append("+C");

                    // imperfections may be null here, and a null handler adds no suffix.
                    if (imperfections != null && imperfections.HasImperfectionsOfCombination(combination.Number))
                        st_comb.Append(imperfections.CreateImperfectionString(combination.Number));

                    dw.WriteLine("COMB {0} {1} TITL \"{2}\"", 
                        combination.Number, combination.ActionTypeAsString, st_comb.ToString());
                }
            } // foreach(combination)

            // Fire proof combinations follow the regular ones only when method A is requested.
            if (dialog_data.FireProtectionProof.ProofToMethodA) {
                foreach (var combi in dialog_data.FireProofCombinations)
                    dw.WriteLine("COMB {0} {1} TITL \"{2}\"", combi.Number, combi.ActionTypeAsString, combi.Formula);
            }

            // If the converted up vector has positive Z, base elevations are written as they are;
            // otherwise they are negated. For example, a base level 10 ft up in a downward-Z
            // system gives a negative Z0.
            var zreference = system_converter.toCdbVec(new XYZ(0, 0, 1));
            foreach (var column in dialog_data.Columns)
            {
                // A column with no node in the building graph gets no SLN line.
                BuildingGraph.Node node = dialog_data.BuildingManager.BuildingGraph.FindNode(column.RevitElement);
                if (node != null) {
                    var sln_member = node.StructuralMember as BuildingGraph.StructuralLineMember;

                    double bottomz = zreference.Z > 0.0 ? column.ElevationBottom.LevelElevation :
                                                    -column.ElevationBottom.LevelElevation;

                    dw.Write("SLN {0} Z0 {1}", sln_member.StructuralId, Units.ft2m(bottomz).ToString("F3", nf));
                    dw.Write(" AXIS \"{0}\" LEV \"{1}\"", column.LocationMark, column.BottomElevationIdentifier);
                    // A blank column name falls back to the cross-section designation.
                    // cross_section_dict must then contain the member's cross-section id, or the
                    // Dictionary indexer throws KeyNotFoundException.
                    if (string.IsNullOrWhiteSpace(column.Name))
                        dw.Write(" TITL \"{0}\"", cross_section_dict[sln_member.CrossSectionId].Designation ?? string.Empty);
                    else
                        dw.Write(" TITL \"{0}\"", column.Name);
                    dw.WriteLine();
                } // if (node != nullptr)
            } // foreach(column)

            CreateFireProtectionProofLine(dw, dialog_data, nf);

            dw.WriteLine("END");
            dw.WriteLine();
        } // WriteStar2ColumnResult

        /// <summary>
        /// Writes the COLUMN block in NCM mode. It sets up the control, support, eccentricity,
        /// geometry, imperfection and combination lines, then writes one LC/SCHN pair per column
        /// for each group of that column's forces. point_loads must be ordered by load case and
        /// then structural line, as WriteColumnProjectDat supplies it, because a group ends when
        /// the next item's load case or line differs.
        /// </summary>
        static void
        WriteNCMColumnCalculation(
            StreamWriter dw,
            ColumnDesignDlgModel dialog_data,
            IOrderedEnumerable<ColumnDesignDlgModel.InternalForce> point_loads,
            int ilang,
            NumberFormatInfo nf,
            ISystemConverter system_converter
            )
        {
            dw.WriteLine("+PROG COLUMN");
            dw.WriteLine("HEAD");
            dw.WriteLine("PAGE UNII 0 LANO {0}", ilang);

            // Passing true leaves out the REAC and DEFO echo lines.
            CreateEchoLine(dw, dialog_data, true);

            dw.WriteLine("CTRL NCM");

            var type_XYplane = dialog_data.FixationTypeXYplane();
            var type_XZplane = dialog_data.FixationTypeXZplane();

            bool is_cantilever_xyplane = type_XYplane == ColumnDesignDlgModel.FixationType.Cantilever;
            bool is_cantilever_xzplane = type_XZplane == ColumnDesignDlgModel.FixationType.Cantilever;
            bool is_pinned_xzplane = type_XZplane == ColumnDesignDlgModel.FixationType.PinEnded;
            bool is_pinned_xyplane = type_XYplane == ColumnDesignDlgModel.FixationType.PinEnded;
            
            // CANT is followed by xy, xz or xyxz. A "g" is added when the planes are not both
            // cantilevers and at least one is pin-ended. For example, a cantilever in XY with pin
            // ends in XZ gives "CTRL CANT xyg", and cantilevers in both planes give "CTRL CANT
            // xyxz".
            if (is_cantilever_xyplane || is_cantilever_xzplane)
            {
                dw.Write("CTRL CANT ");
                if (is_cantilever_xyplane)
                    dw.Write("xy");
                if (is_cantilever_xzplane)
                    dw.Write("xz");
                if (!(is_cantilever_xyplane & is_cantilever_xzplane) && ( is_pinned_xzplane | is_pinned_xyplane))
                    dw.Write("g");
                dw.WriteLine("");
            }

            if (dialog_data.Design.NetCrossSection)
                dw.WriteLine("CTRL NETT yes");

            // Any MinEccentricity above 1 is written as -1, so 1.5 gives -1; values of 1 or less
            // are written unchanged.
            var emin = dialog_data.Design.MinEccentricity > 1 ? -1 : dialog_data.Design.MinEccentricity;
            dw.WriteLine("CTRL EMIN {0}", emin);

            dw.WriteLine(CreatePosLine(dialog_data));

            // creep
            if (dialog_data.Design.ConsiderCreep)
                dw.WriteLine("CREP PHI {0}", dialog_data.Design.FinalCreepCoefficient.ToString("F2", nf));

            // Writes the first column's length with three decimals and both beta factors with
            // four.
            dw.Write("GEOM L {0} BETY {1} BETZ {2}",
                dialog_data.Columns[0].Length_Meters.ToString("F3", nf),
                dialog_data.Design.BetaY.ToString("F4", nf),
                dialog_data.Design.BetaZ.ToString("F4", nf));

            // Math.Round with no mode rounds halves to even, so a curvature distribution of 2.5
            // becomes 2 and 3.5 becomes 4.
            dw.Write(" CY {0:D} CZ {1:D}",
                (int)Math.Round(dialog_data.Design.CurvatureDistributionY, 0),
                (int)Math.Round(dialog_data.Design.CurvatureDistributionZ, 0));
            dw.WriteLine("");

            dw.Write("IMP");
            // With a Brace imperfection source, EIXY and EIXZ are left out and only the AMXY and
            // AMXZ counts follow IMP.
            if (dialog_data.Design.GeometricImperfectionSource != ColumnAnalysisDesign.ImperfectionSource.Brace)
                dw.Write(" EIXY {0} EIXZ {1}",
                dialog_data.Design.GeometricImperfectionXY.ToString("F4", nf),
                dialog_data.Design.GeometricImperfectionXZ.ToString("F4", nf));
            dw.Write(" AMXY {0:D} AMXZ {1:D}",
                dialog_data.Design.ParticipantsXY, dialog_data.Design.ParticipantsXZ);
            dw.WriteLine("");

            if (dialog_data.Design.FixBendingDirection == 1)
                dw.WriteLine("BUCK FIX XY");
            else if (dialog_data.Design.FixBendingDirection == 2)
                dw.WriteLine("BUCK FIX XZ");

            // Titles here are the bare formula, without the creep or imperfection suffixes used in
            // the other writers.
            foreach (var combination in dialog_data.AllCombinations) {
                if (combination.Selected) {
                    dw.WriteLine("COMB {0} {1} TITL \"{2}\"", combination.Number, combination.ActionTypeAsString, combination.Formula);
                }
            } // foreach(combination)

            // fire protection: add load combinations of fire protection proof calculation
            if (dialog_data.FireProtectionProof.ProofToMethodA) {
                foreach (var combi in dialog_data.FireProofCombinations)
                    dw.WriteLine("COMB {0} {1} TITL \"{2}\"", combi.Number, combi.ActionTypeAsString, combi.Formula);
            }

            var zreference = system_converter.toCdbVec(new XYZ(0, 0, 1));

            foreach (var column in dialog_data.Columns)
            {
                // write column line
                BuildingGraph.Node node = dialog_data.BuildingManager.BuildingGraph.FindNode(column.RevitElement);
                if (node != null)
                {
                    var sln_member = node.StructuralMember as BuildingGraph.StructuralLineMember;

                    // Uses the same up-vector sign rule as in WriteStar2ColumnResult.
                    double bottomz = zreference.Z > 0.0 ? column.ElevationBottom.LevelElevation :
                                        -column.ElevationBottom.LevelElevation;

                    dw.Write("SLN {0} Z0 {1}", sln_member.StructuralId, Units.ft2m(bottomz).ToString("F3", nf));
                    dw.Write(" AXIS \"{0}\" LEV \"{1}\"", column.LocationMark, column.BottomElevationIdentifier);
                    // Unlike WriteStar2ColumnResult, there is no cross-section fallback: an
                    // unnamed column gets no TITL.
                    if (!string.IsNullOrWhiteSpace(column.Name))
                        dw.Write(" TITL \"{0}\"", column.Name);
                    dw.WriteLine();

                    // These hold the values for one load case on this column until its LC/SCHN
                    // lines are written, then they are reset.
                    double ntop = 0.0, nbot = 0.0;
                    double mytop = 0.0, mybot = 0.0, myint = 0.0;
                    double mztop = 0.0, mzbot = 0.0, mzint = 0.0;

                    uint num_nonzero_forces = 0u;

                    // A new enumerator for each column reruns the ordered query and walks every
                    // force, skipping those on other structural lines.
                    var next_load = point_loads.GetEnumerator();
                    bool has_next = next_load.MoveNext();

                    while (has_next)
                    {
                        var pointload = next_load.Current;

                        if (pointload.StructuralLineId != column.StructuralLineId)
                        {
                            has_next = next_load.MoveNext();
                            continue;
                        }

                        // Top values are negated when AtStartOfLine, while bottom values are
                        // negated when it is not. For example, N = 100 at the start of the line
                        // gives ntop = -100 for a top force but nbot = 100 for a bottom force.
                        if (pointload.Elevation.ElevationLocation ==
                            ColumnDesignDlgModel.ElevationLocation.Top) // top, == eccentricity 1
                        {
                            ntop = pointload.AtStartOfLine ? -pointload.N : pointload.N;
                            mytop = pointload.AtStartOfLine ? -pointload.My : pointload.My;
                            mztop = pointload.AtStartOfLine ? -pointload.Mz : pointload.Mz;
                            ++num_nonzero_forces;
                        }
                        else if (pointload.Elevation.ElevationLocation ==
                            ColumnDesignDlgModel.ElevationLocation.Bottom) // bottom == eccentricity 2
                        {
                            nbot = pointload.AtStartOfLine ? pointload.N : -pointload.N;
                            mybot = pointload.AtStartOfLine ? pointload.My : -pointload.My;
                            mzbot = pointload.AtStartOfLine ? pointload.Mz : -pointload.Mz;
                            ++num_nonzero_forces;
                        }
                        else if (pointload.Elevation.ElevationLocation ==
                            ColumnDesignDlgModel.ElevationLocation.Internal) // internal, == eccentricity 3
                        {
                            // An internal force puts N into ntop unchanged and its moments into
                            // the internal accumulators.
                            ntop = pointload.N;
                            myint = pointload.My;
                            mzint = pointload.Mz;
                            ++num_nonzero_forces;
                        }

                        // Advancing first lets next_load.Current serve as a lookahead, which tells
                        // whether the current group has ended.
                        has_next = next_load.MoveNext();

                        // A group whose forces match none of the three locations leaves the
                        // counter at zero and writes nothing.
                        if (num_nonzero_forces > 0)
                        {
                            // Writes the group when the enumeration is over, or when the next
                            // force has another load case or lies on another structural line.
                            if (!has_next || next_load.Current.LoadCaseId != pointload.LoadCaseId ||
                                 next_load.Current.StructuralLineId != column.StructuralLineId)
                            {
                                string acttypename = string.IsNullOrWhiteSpace(pointload.Action) ? "NONE" : pointload.Action;
                                dw.WriteLine("LC {0} {1} TITL \"{2}\"", pointload.LoadCaseId, acttypename, pointload.LoadCaseDesignation);
                                dw.Write("SCHN");
                                // Two positive values give the larger one; otherwise the smaller
                                // one is taken. For example, 120 and 80 give 120, -150 and -140
                                // give -150, and 50 and -30 give -30. Only this single N is
                                // written.
                                nbot = (nbot > 0.0 && ntop > 0.0) ? Math.Max(nbot, ntop) : Math.Min(nbot, ntop);
                                dw.Write(" N {0}", nbot.ToString("F2", nf));
                                // Y moments are left out when FixBendingDirection is 2 and Z
                                // moments when it is 1. Any moment of size 1e-5 or less is also
                                // left out.
                                if (dialog_data.Design.FixBendingDirection != 2)
                                {
                                    if (Math.Abs(mytop) > 0.00001)
                                        dw.Write(" MY1 {0}", mytop.ToString("F2", nf));
                                    if (Math.Abs(mybot) > 0.00001)
                                        dw.Write(" MY2 {0}", mybot.ToString("F2", nf));
                                    if (Math.Abs(myint) > 0.00001)
                                        dw.Write(" MY3 {0}", myint.ToString("F2", nf));
                                }
                                if (dialog_data.Design.FixBendingDirection != 1)
                                {
                                    if (Math.Abs(mztop) > 0.00001)
                                        dw.Write(" MZ1 {0}", mztop.ToString("F2", nf));
                                    if (Math.Abs(mzbot) > 0.00001)
                                        dw.Write(" MZ2 {0}", mzbot.ToString("F2", nf));
                                    if (Math.Abs(mzint) > 0.00001)
                                        dw.Write(" MZ3 {0}", mzint.ToString("F2", nf));
                                }
                                dw.WriteLine();

                                num_nonzero_forces = 0;
                                // Without this reset, a top or bottom value from the previous load
                                // case would carry into a later one that lacks it.
                                mzint = mzbot = mztop = myint = mybot = mytop = nbot = ntop = 0.0;
                            }
                        }  // has internal forces
                    } // while (internal force)
                } // if (node)
            } // foreach(column)

            // The fire proof lines come after all column lines and before END.
            CreateFireProtectionProofLine(dw, dialog_data, nf);

            dw.WriteLine("END");
            dw.WriteLine();
        } // WriteNCMColumnCalculation

        /// <summary>
        /// Writes ECHO lines from one output preset, picked by Design.OutputPresetIdx from the
        /// dialog's presets, or from the defaults when the dialog has none. An index outside the
        /// list writes no ECHO lines at all. Each style maps in order to no, yes, full or extr; a
        /// value the switch does not list writes no line for that item.
        /// </summary>
        static void
        CreateEchoLine(
            StreamWriter dw,
            ColumnDesignDlgModel dialog_data,
            bool ncm_calculation)
        {
            // prepare presets
            var presets = dialog_data.EchoPresets ?? ColumnDesignEchoSet.CreateDefaultPresets();

            int preset_index = dialog_data.Design.OutputPresetIdx;

            if (preset_index >= 0 && preset_index < presets.Count)
            {
                ColumnDesignEchoSet preset = presets[preset_index];

                // Materials and sections are always echoed when a valid preset is found.
                dw.WriteLine("ECHO MAT,SECT yes");
                // SYST full is written only when the preset is not limited to the design column;
                // otherwise no SYST line appears.
                if (!preset.DesignColumnOnly) 
                    dw.WriteLine("ECHO SYST full");
                // Every Actions style other than None writes yes.
                if (preset.Actions == ColumnDesignEchoSet.ActionsStyle.None)
                    dw.WriteLine("ECHO ACT no");
                else
                    dw.WriteLine("ECHO ACT yes");
                switch (preset.CharacteristicLoads)
                {
                    case ColumnDesignEchoSet.CharacteristicLoadsStyle.None:
                        dw.WriteLine("ECHO LOAD no");
                        break;

                    case ColumnDesignEchoSet.CharacteristicLoadsStyle.Table:
                        dw.WriteLine("ECHO LOAD yes");
                        break;

                    case ColumnDesignEchoSet.CharacteristicLoadsStyle.Grafic:
                        dw.WriteLine("ECHO LOAD full");
                        break;

                    case ColumnDesignEchoSet.CharacteristicLoadsStyle.All:
                        dw.WriteLine("ECHO LOAD extr");
                        break;
                }
                switch (preset.Combinations)
                {
                    case ColumnDesignEchoSet.CombinationsStyle.None:
                        dw.WriteLine("ECHO COMB no");
                        break;

                    case ColumnDesignEchoSet.CombinationsStyle.Standard:
                        dw.WriteLine("ECHO COMB yes");
                        break;

                    case ColumnDesignEchoSet.CombinationsStyle.All:
                        dw.WriteLine("ECHO COMB full");
                        break;
                }
                // Support reactions are echoed only outside NCM mode; the same applies to
                // deformations below.
                if (!ncm_calculation)
                {
                    switch (preset.SupportingForces)
                    {
                        case ColumnDesignEchoSet.SupportingForcesStyle.None:
                            dw.WriteLine("ECHO REAC no");
                            break;

                        case ColumnDesignEchoSet.SupportingForcesStyle.Characteristic:
                            dw.WriteLine("ECHO REAC yes");
                            break;

                        case ColumnDesignEchoSet.SupportingForcesStyle.All:
                            dw.WriteLine("ECHO REAC full");
                            break;

                        case ColumnDesignEchoSet.SupportingForcesStyle.Combined:
                            dw.WriteLine("ECHO REAC extr");
                            break;
                    }
                }
                switch (preset.InternalForces)
                {
                    case ColumnDesignEchoSet.InternalForcesStyle.None:
                        dw.WriteLine("ECHO FORC no");
                        break;

                    case ColumnDesignEchoSet.InternalForcesStyle.Standard:
                        dw.WriteLine("ECHO FORC yes");
                        break;

                    case ColumnDesignEchoSet.InternalForcesStyle.All:
                        dw.WriteLine("ECHO FORC full");
                        break;
                }
                if (!ncm_calculation)
                {
                    switch (preset.Deformations)
                    {
                        case ColumnDesignEchoSet.DeformationsStyle.None:
                            dw.WriteLine("ECHO DEFO no");
                            break;

                        case ColumnDesignEchoSet.DeformationsStyle.Standard:
                            dw.WriteLine("ECHO DEFO yes");
                            break;

                        case ColumnDesignEchoSet.DeformationsStyle.All:
                            dw.WriteLine("ECHO DEFO full");
                            break;
                    }
                }
                switch (preset.Reinforcement)
                {
                    case ColumnDesignEchoSet.ReinforcementStyle.None:
                        dw.WriteLine("ECHO REIN no");
                        break;

                    case ColumnDesignEchoSet.ReinforcementStyle.Required:
                        dw.WriteLine("ECHO REIN yes");
                        break;

                    case ColumnDesignEchoSet.ReinforcementStyle.Standard:
                        dw.WriteLine("ECHO REIN full");
                        break;

                    case ColumnDesignEchoSet.ReinforcementStyle.All:
                        dw.WriteLine("ECHO REIN extr");
                        break;
                }

                switch (preset.ReinforcementDraft)
                {
                    case ColumnDesignEchoSet.ReinforcementDraftStyle.None:
                        dw.WriteLine("ECHO PICT no");
                        break;

                    case ColumnDesignEchoSet.ReinforcementDraftStyle.Default:
                        dw.WriteLine("ECHO PICT yes");
                        break;

                    case ColumnDesignEchoSet.ReinforcementDraftStyle.Optimal:
                        dw.WriteLine("ECHO PICT full");
                        break;
                }
            }
        } // CreateEchoLine

        /// <summary>
        /// Writes a POIN line for one force on a structural line. The value has two decimals, and
        /// the location passes through Units.ft2m with five decimals. A force of size 1e-7 or less
        /// writes nothing.
        /// </summary>
        static void
        CreateLoadLine(StreamWriter dw,int slnId,string forceName, double forceValue, XYZ location,
            NumberFormatInfo nf)
        {
            if(Math.Abs(forceValue) > 1.0e-7) 
            dw.WriteLine( " POIN SLN {0} PROJ n TYPE {1} {2} {3} X {4} Y {5} Z {6}",
                            slnId,
                            forceName,
                            forceValue.ToString("F2", nf),
                            Units.ft2m(location.X).ToString("F5", nf),
                            Units.ft2m(location.Y).ToString("F5", nf),
                            Units.ft2m(location.Z).ToString("F5", nf));
        }

        /// <summary>
        /// Builds the POS line. It holds the quoted dialog name, a PLAC part made from the sorted,
        /// distinct first and second tokens of the location marks, and a TEXT part made from the
        /// column names grouped by TermTree. The result is cut to at most 99 characters.
        /// </summary>
        static string CreatePosLine(ColumnDesignDlgModel dialog_data)
        {
            StringBuilder sbPosnr = new StringBuilder(100);
            char[] parse_sep = new char[] { '/', '-' };

            SortedSet<string> add_coor_major = new SortedSet<string>();
            SortedSet<string> add_coor_minor = new SortedSet<string>();

            SortedSet<string> add_locationmark = new SortedSet<string>();


            var typegroup = new TermTree();
            foreach (var column in dialog_data.Columns)
            {
                // Despite the set's name it collects column names; only its count is read, to
                // decide whether TEXT is written.
                add_locationmark.Add(column.Name);

                // Location marks are split at '/' or '-', and RemoveEmptyEntries drops empty
                // pieces, so "A--3" gives A and 3. Tokens after the second are ignored.
                string[] tokens = column.LocationMark.Split(parse_sep, StringSplitOptions.RemoveEmptyEntries);
                int tk = tokens.Length;
                // The post-decrement means the first test asks for at least one token and the
                // second for at least two.
                if (tk-- > 0) add_coor_major.Add(tokens[0]);
                if (tk-- > 0) add_coor_minor.Add(tokens[1]);

                typegroup.Add(column.Name);
            }

            sbPosnr.Append("POS \"").Append(dialog_data.Name).Append("\"");

            if (add_coor_major.Count > 0)
            {
                // Tokens are joined with "+" and minor tokens follow after "/". For example, marks
                // "B/2" and "A-2" give PLAC "A+B/2", because the sets sort and drop repeats.
                sbPosnr.Append(" PLAC \"");
                int rk = add_coor_major.Count;
                foreach (var token in add_coor_major) {
                    sbPosnr.Append(token);
                    if((--rk) > 0) sbPosnr.Append("+");
                }

                if (add_coor_minor.Count > 0)
                {
                    sbPosnr.Append("/");
                    int rl = add_coor_minor.Count;
                    foreach (var token in add_coor_minor)
                    {
                        sbPosnr.Append(token);
                        if ((--rl) > 0) sbPosnr.Append("+");
                    }
                }

                sbPosnr.Append("\"");
            } // major coors in location mark
            // The set gains one entry per column, so TEXT is written whenever there is at least
            // one column.
            if (add_locationmark.Count > 0) {
                sbPosnr.Append(" TEXT \"").Append(typegroup.ToString()).Append("\"");
            }

            // A line longer than 99 characters is cut to 95 and closed with three dots and a
            // quote. For example, 130 characters become 95 + 4 = 99.
            if (sbPosnr.Length > 99)
            {
                sbPosnr.Length = 95;
                sbPosnr.Append("...\"");
            }

            return sbPosnr.ToString();
        } // CreatePosLine

        /// <summary>
        /// Writes output only when method A is requested. It writes FIRE with the class string,
        /// then T52A, GL57 or T52A+GL57, then ALCC with two decimals only when the table is used,
        /// followed by an L0FI line with the effective length to three decimals. For example, both
        /// flags with alpha 0.85 give "FIRE &lt;class&gt; T52A+GL57 ALCC 0.85".
        /// </summary>
        static void CreateFireProtectionProofLine(StreamWriter dw, ColumnDesignDlgModel dialog_data,
            NumberFormatInfo nf)
        {
            if(dialog_data.FireProtectionProof.ProofToMethodA) {
                FireProtectionProof fpp = dialog_data.FireProtectionProof;

                StringBuilder sbFipr = new StringBuilder(64);
                sbFipr.Append("FIRE ").Append(fpp.GetFireProtectionClassString()).Append(" ");

                if (fpp.UseTable5_2a) {
                    sbFipr.Append("T52A");
                    if (fpp.UseEquation5_7)
                        sbFipr.Append("+");
                }
                if (fpp.UseEquation5_7)
                    sbFipr.Append("GL57");
                if (fpp.UseTable5_2a)
                    sbFipr.Append(" ALCC ").AppendFormat((IFormatProvider)nf, "{0:F2}", fpp.NRdAlphaCC);

                dw.WriteLine(sbFipr.ToString());
                dw.WriteLine("L0FI L0 {0}", fpp.LengthEff.ToString("F3", nf));
            } // if(dialog_data.FireProtectionProof.ProofToMethodA)
        } // CreateFireProtectionProofLine

        /// <summary>
        /// Prefers DesignName; when it is null or empty, joins the location mark and the bottom
        /// level name, so "B-3" on "Level 1" gives "B-3_Level 1". A whitespace-only DesignName is
        /// returned as it is.
        /// </summary>
        private static string GetColumnIdentifier(ColumnDesignDlgModel.ColumnElement column)
        {
            if (string.IsNullOrEmpty(column.DesignName))
                return column.LocationMark + "_" + column.ElevationBottom.LevelName;
            else
                return column.DesignName;
        }

        // call system scheduler
        public static bool ScheduleCalculation(Autodesk.Revit.DB.Document rvtDoc, string dat_file, string client, string license)
        {
            // Returns false for an empty path, a missing sps.exe (after a notification), or an
            // invalid system path (without a message). Otherwise it returns what AddTask reports.
            // dat_file must include its directory, because that directory becomes the working
            // directory and only the file name is passed on.
            if (dat_file.Length > 0)
            {
                var sps = new FindFile(Plugin.instance().GetAnalysisExecutablePath());
                // fullpath is the path of the executable itself, not its folder; the folder is
                // derived from it below for the /S option.
                string brarerio_install_dir = sps.find("sps.exe")?.fullpath;
                if (string.IsNullOrEmpty(brarerio_install_dir))
                {
                    MessageBox.notification("FEAX_ALERT_TITLE_EMERGENCY",
                        string.Format(LocalResources.Instance.GetString("FEAX_ALERT_PROGRAM_NOT_FOUND"), "sps.exe"));
                }
                else
                {
                    string cwDir = Path.GetDirectoryName(dat_file);

                    string strFileName = Path.GetFileName(dat_file);

                    string strSysDB = Application.Instance.MainSystemPathName(rvtDoc);

                    if (!CheckAndNotify.IsInvalidPathName(strSysDB))
                    {
                        // The display label is the system name, a comma and the file stem, with ",
                        // column_" replaced by the localized label. For example, "Tower, column_A"
                        // becomes "Tower, <label>: A".
                        string disp_file = Path.GetFileNameWithoutExtension(strSysDB) + ", " + Path.GetFileNameWithoutExtension(strFileName);
                        string subsys_label = LocalResources.Instance.GetString("ANALYSIS_TASK_LABEL_COLUMN");
                        string separator = string.Format(", {0}: ", subsys_label);
                        disp_file = disp_file.Replace(", column_", separator);

                        // The quotes keep a file name with spaces as one argument.
                        strFileName = "\"" + strFileName + "\"";  // encode for spaces in filename / parameter

                        string opts = strFileName + string.Format(@" /S""{0}""", Path.GetDirectoryName(brarerio_install_dir));

                        // register analysis task at scheduler
                        return AnalysisTaskManager.Instance.AddTask(
                            brarerio_install_dir, cwDir, opts + " /utf8", disp_file, client, license);
                    }
                }
            }
            return false;
        } // ScheduleCalculation

        /// <summary>
        /// Shows the task list first, then starts the tasks still waiting.
        /// </summary>
        public static void StartWaitingTasks()
        {
            AnalysisTaskManager.Instance.DisplayTasks();
            AnalysisTaskManager.Instance.StartWaitingTasks();
        }

        /// <summary>
        /// Creates the directory when needed, then writes a default def file only if none exists
        /// yet.
        /// </summary>
        public static void CreateBrarerioDefFile(string dirpath)
        {

            DirectoryInfo dir = new DirectoryInfo(dirpath);
            if(!dir.Exists) {
                dir.Create();
                // DirectoryInfo caches Exists, so without Refresh the check below would still
                // report false right after Create.
                dir.Refresh();
            }

            if (dir.Exists)
            {
                string file_path = Path.Combine(dirpath, @"brarerio.def");

                FileInfo fileInfo = new FileInfo(file_path);
                // An existing brarerio.def is never overwritten, so any language setting it holds
                // is kept.
                if (!fileInfo.Exists)
                {
                    int ilang = ResourceProvider.getCurrentBrarerioLanguageCode(ResourceProvider.RevitAddin.COLUMN_CALC);

                    // CreateText writes a new UTF-8 file, and Close flushes the two lines to disk.
                    StreamWriter dw = fileInfo.CreateText();
                    dw.WriteLine("[BrareRio]");
                    dw.WriteLine("BRARERIO_A=1,{0},-1", ilang);
                    dw.Close();
                }
            }
        } // CreateBrarerioDefFile

        /// <summary>
        /// Turns fixation degrees from 0 to 1 into either fixity letters or spring values. A degree
        /// above 0.99 adds its letter pair to FixationLiteral. A degree at or below 0.01 leaves its
        /// value 0. Anything in between gives a spring that grows as the degree nears 1. For
        /// example, 0.5 gives d/(1-d) = 1, and 0.9 gives 9.
        /// </summary>
        private class SupportFixationParameters
        {
            /// <summary>
            /// Spring values stay 0 when their degree is fully fixed, is at or below tolerance, or
            /// when the constructor exits early.
            /// </summary>
            public double Cpy;
            public double Cpz;
            public double Cmy;
            public double Cmz;
            /// <summary>
            /// Built from PY, PZ, MY and MZ in that order, so full fixity in Y translation and Z
            /// rotation gives "PYMZ".
            /// </summary>
            public string FixationLiteral = string.Empty;

            /// <summary>
            /// Exits early, leaving all values at zero and the literal empty, when the node's
            /// member is not a structural line or its cross section has no physics.
            /// cross_section_dict must hold the member's cross-section id.
            /// </summary>
            public SupportFixationParameters(
                Dictionary<int, CrossSection> cross_section_dict,
                BuildingGraph.Node nd,
                FixationDegree degree,
                ColumnDesignDlgModel.ColumnElement col)
            {
                double tolerance = 0.01;

                var sln_member = nd.StructuralMember as BuildingGraph.StructuralLineMember;
                if (sln_member == null)
                    return;

                CrossSectionPhysics physics = cross_section_dict[sln_member.CrossSectionId].Physics;
                if (physics == null)
                    return;

                // Length is the distance between the top and bottom structural points, passed
                // through Units.ft2m. Translational springs divide by its cube, rotational ones by
                // the length itself.
                double length = (col.ElevationTop.StructuralPointCoordinate - col.ElevationBottom.StructuralPointCoordinate).GetLength();
                length = Units.ft2m(length);

                // A degree of exactly 0.99 is not above 1 - tolerance, so it takes the spring
                // branch with factor 99.
                if (degree.TranslationY > 1.0 - tolerance)
                    FixationLiteral += "PY";
                else if (degree.TranslationY > tolerance)
                    Cpy = physics.E * physics.Iz / Math.Pow(length, 3.0) * degree.TranslationY / (1.0 - degree.TranslationY);

                if (degree.TranslationZ > 1.0 - tolerance)
                    FixationLiteral += "PZ";
                else if (degree.TranslationZ > tolerance)
                    Cpz = physics.E * physics.Iy / Math.Pow(length, 3.0) * degree.TranslationZ / (1.0 - degree.TranslationZ);

                if (degree.RotationY > 1.0 - tolerance)
                    FixationLiteral += "MY";
                else if (degree.RotationY > tolerance)
                    Cmy = physics.E * physics.Iy / length * degree.RotationY / (1.0 - degree.RotationY);

                if (degree.RotationZ > 1.0 - tolerance)
                    FixationLiteral += "MZ";
                else if (degree.RotationZ > tolerance)
                    Cmz = physics.E * physics.Iy / length * degree.RotationZ / (1.0 - degree.RotationZ);
            }
        } // class SupportFixationParameters
    } // class Calculation
}
