/*
 * Builds a text input file for one beam design and queues it as a task for an external analysis
 * program. StartBeamCalculation checks the project name and the results container, makes sure the
 * working directory exists and picks an ECHO preset. It then calls WriteBeamProjectDat inside a
 * pushed Revit document context and, if that succeeds, passes the file to ScheduleCalculation.
 * WriteBeamProjectDat writes two blocks in order, the first through a DecreatorDatWriter and the
 * second through a BeamDatWriter built on it. ScheduleCalculation finds sps.exe, builds a task
 * title and command-line options, and registers the task with a callback that writes the same file
 * again.
 */
using Autodesk.Revit.DB;

using static BrareRio.Analysis.BuildingGraph;

using BrareRio;
using BrareRio.Analysis;
using BrareRio.Analysis.Beam;
using BrareRio.Analysis.UI;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.FileSystem;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Stateless helpers; everything they need is passed in as arguments, and the Revit document is
    /// read for load combinations and stored presets.
    /// </summary>
    public static class BeamDesignCalculation
    {
        #region Construction of DAT files
        /// <summary>
        /// Writes the file at dat_fullfilename and returns true once both blocks are written; an
        /// exception is not turned into false and reaches the caller. The set of load case numbers
        /// is gathered first because the first block lists them before the second block writes the
        /// full combinations.
        /// </summary>
        public static bool WriteBeamProjectDat(Document doc, string dat_fullfilename, BeamDesignItem beamDesign, ECHO echo_data)
        {
            try
            {
                DesignDataSourcePath cdb_info = DesignDataSourcePath.CreateFromDesignItem(doc, beamDesign);
                string cdbPathname = cdb_info.RelativePath;
                // Removes only a trailing ".cdb", so "model.cdb" becomes "model" while "model.xyz"
                // is kept unchanged.
                string cdbName = cdbPathname.EndsWith(".cdb") ? cdbPathname.Substring(0, cdbPathname.Length-4) : cdbPathname;

                // A SortedSet removes duplicates and keeps ascending order, so combinations
                // "1*G+1*Q" and "1.35*G+1.5*Q" that name the same case numbers add each number
                // once.
                SortedSet<int> loadcases = new SortedSet<int>();
                if (beamDesign.UseRevitDefinedLoadCombinations)
                {
                    var loadcombinations = RevitLoadCombinationAgent.GetLoadCombinations(doc, beamDesign.RevitLoadCombinationBlackList);
                    foreach (var combination in loadcombinations)
                    {
                        List<AnalysisDesignWorkflow.LoadcaseComponent> loadcomponents;
                        loadcomponents = AnalysisDesignWorkflow.ParseLoadCaseCombinationString(combination.Formula);
                        loadcomponents.ForEach(a => loadcases.Add(a.LcNumber));
                    }
                }
                else
                {
                    foreach (string comb in beamDesign.LoadcaseCombinations)
                    {
                        string[] fragments = comb.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        // The formula is the last field of a three- or four-field line, for
                        // example "1\tULS\t1.35*1+1.5*2" gives "1.35*1+1.5*2"; a line with any
                        // other field count uses its first field.
                        string formulaStr = fragments.Count() == 3 ? fragments[2] : fragments.Count() == 4 ? fragments[3] : fragments[0];
                        List<AnalysisDesignWorkflow.LoadcaseComponent> loadcomponents;
                        loadcomponents = AnalysisDesignWorkflow.ParseLoadCaseCombinationString(formulaStr);
                        loadcomponents.ForEach(a => loadcases.Add(a.LcNumber));
                    }
                }

                using (DecreatorDatWriter writer = new DecreatorDatWriter(beamDesign.Name, dat_fullfilename, cdbName))
                {
                    writer.WriteLine();

                    writer.WriteHEAD(null);
                    writer.WritePAGE();


                    writer.WriteECHO();
                    writer.WriteDSLN(beamDesign.DesignElementSLN, beamDesign.Name, 0.15);
                    {
                        StringBuilder sb = new StringBuilder(64);
                        char[] delimiter = new char[] { '-' };
                        foreach (DesignFollower d in beamDesign.Followers)
                        {
                            if (!string.IsNullOrWhiteSpace(d.UniqueId))
                            {
                                // The last dash-separated token of UniqueId is replaced by
                                // ElementId as eight lowercase hex digits, so "a-b-c" with
                                // ElementId 255 gives "a-b-000000ff". With no dash, the single
                                // token is kept and the hex part is appended to it.
                                string[] tokens = d.UniqueId.Split(delimiter);
                                sb.Clear().Append(tokens[0]);
                                for (int i = 1, limit = tokens.Length - 1; i < limit; i++)
                                {
                                    sb.Append('-').Append(tokens[i]);
                                }
                                sb.Append('-').Append(string.Format("{0:x8}", d.ElementId));
                                writer.WriteDGEO(sb.ToString());
                            }
                        }
                    }

                    {
                        // Starts from SECT, so a first run of SECT locations does not trigger a
                        // flush before anything has been collected.
                        DesignBendingType last_type = DesignBendingType.SECT; //<-- NONE should hide everything, SECT should be default, but we don't yet support position definition via an instance link or something
                        List<DesignLocation> block = new List<DesignLocation>();
                        foreach (DesignLocation l in beamDesign.DesignLocations)
                        {
                            // A location with a non-blank name and no comma is written on its own
                            // as SUPP. It does not flush the pending run, so unnamed locations of
                            // the same type on both sides of it still go into one DSLC call.
                            if (!string.IsNullOrWhiteSpace(l.Name) && !l.Name.Contains(","))
                            {
                                writer.WriteDSLC(l.Location, DesignBendingType.SUPP);
                            }
                            else
                            {
                                // Consecutive locations with the same MainBendingType are grouped;
                                // types X, X, Y, X produce three DSLC calls: two locations, then
                                // one, then one.
                                if (l.MainBendingType != last_type)
                                {
                                    if (block.Count > 0)
                                    {
                                        writer.WriteDSLC(
                                            block.Select(b => b.Location),
                                            last_type
                                            );
                                        block.Clear();
                                    }
                                    last_type = l.MainBendingType;
                                }
                                block.Add(l);
                            }
                        }
                        // Writes the run still pending after the loop; without this the last group
                        // of locations would be lost.
                        if (block.Count > 0)
                        {
                            writer.WriteDSLC(
                                block.Select(l => l.Location),
                                last_type
                                );
                        }
                    }
                    // Joins the sorted case numbers with commas, so {3, 1, 1} gives "1,3". With no
                    // numbers found, "ALL" is written instead.
                    if (loadcases.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder(loadcases.First().ToString());
                        foreach (int lc in loadcases.Skip(1))
                        {
                            sb.Append(',').Append(lc);
                        }
                        writer.WriteLC(sb.ToString());
                    }
                    else
                    {
                        writer.WriteLC("ALL");
                    }
                    // The first block is closed before the second writer starts, so the two blocks
                    // follow each other in the file.
                    writer.WriteEnd();

                    // BeamDatWriter is created from the open writer, so its output goes to the
                    // same file after the first block.
                    using (BeamDatWriter w = new BeamDatWriter(writer))
                    {
                        w.WriteLine();

                        w.WriteHEAD(beamDesign.Name);
                        w.WritePAGE();

                        // per element
                        w.WriteLine();

                        w.Write(echo_data);
                        w.WriteLine();

                        w.Write(beamDesign.CtrlData);

                        // DeflectionAnalysisRequest 0 means no deflection output. A value of 1
                        // sets the flag passed here, and the ECHO deflection setting EXTR sets the
                        // third argument.
                        if (beamDesign.DeflectionAnalysisRequest > 0)
                        {
                            //no data specified, so use default values (e.g. requested by tools helper)w                            The data of the Control element Analysis will be used
                            w.Write_DeflectionCTRL(beamDesign.CtrlData.defl, beamDesign.DeflectionAnalysisRequest == 1, echo_data.defl == ECHO.DEFL.EXTR);
                        }

                        w.WriteLine();

                        w.WriteDSLN(beamDesign.DesignElementSLN);
                        w.WriteLine();

                        w.Write(beamDesign.DesiDataWeb);

                        if (beamDesign.RedistAllBendingMoments)
                        {
                            w.WriteDELR(beamDesign.RedistBendingMomentsRatio);
                        }

                        w.WriteLine();

                        w.WritePOS(beamDesign.Name, string.Empty, beamDesign.LevelElevation, null);

                        w.WriteCommentLine("Label Axes");
                        // Only locations that have an axis name get an LPOS label line.
                        foreach (var loc in beamDesign.DesignLocations)
                        {
                            if (!string.IsNullOrWhiteSpace(loc.AxesName))
                            {
                                w.WriteLPOS(loc.Location, loc.AxesName);
                            }
                        }

                        w.WriteLine();
                        w.WriteLabelLine("Label Loadcase Combinations");

                        // The Revit combinations are read again here, with the same black list, so
                        // that their numbers, action types and formulas are written in full.
                        if (beamDesign.UseRevitDefinedLoadCombinations)
                        {
                            var loadcombinations = RevitLoadCombinationAgent.GetLoadCombinations(doc, beamDesign.RevitLoadCombinationBlackList);
                            foreach (var combination in loadcombinations)
                            {
                                w.WriteCOMB(combination.Number.ToString(), combination.ActionType.ToAbbreviation(), combination.Formula);
                            }
                        }
                        else
                        {
                            foreach (string comb in beamDesign.LoadcaseCombinations)
                            {
                                string[] fragments = comb.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                                int max_elems = fragments.Length;
                                // In a four-field line the first field acts as a switch, and only
                                // "+" keeps the line; three-field lines and lines of any other
                                // length are always kept.
                                bool takeit = max_elems == 4 ? fragments[0] == "+" : true;
                                if (!takeit)
                                {
                                    continue;
                                }

                                // Fields are read by position: four fields are switch, number,
                                // class, formula; three fields are number, class, formula. Other
                                // lengths give an empty class and number and use the first field
                                // as the formula.
                                string classname = max_elems == 4 ? fragments[2] : max_elems == 3 ? fragments[1] : string.Empty;

                                var cattype = CombinationRule.ActionTypeFromString(classname);
                                // Fcrack combinations are dropped only when neither deflection nor
                                // crack width analysis is requested.
                                if ((cattype == CombinationRule.ActionTypeEnum.Fcrack && beamDesign.DeflectionAnalysisRequest == 0) && beamDesign.CrackWidthAnalysisRequest == 0)
                                {
                                    continue;
                                }
                                // Quasi-permanent and frequent combinations are written only when
                                // a deflection analysis is requested.
                                if ((cattype == CombinationRule.ActionTypeEnum.Qperm || cattype == CombinationRule.ActionTypeEnum.Freq) && beamDesign.DeflectionAnalysisRequest == 0)
                                {
                                    continue;
                                }

                                string lcStr = max_elems == 4 ? fragments[1] : max_elems == 3 ? fragments[0] : string.Empty;
                                string formulaStr = max_elems == 4 ? fragments[3] : max_elems == 3 ? fragments[2] : fragments[0];
                                w.WriteCOMB(lcStr, classname, formulaStr);
                            }
                        }

                        w.WriteLine();
                        if (beamDesign.DeflectionAnalysisRequest > 0)
                        {
                            w.WriteCommentLine("Calculation of deflection");

                            // Request 1 writes the bare DEFL keyword. Higher values write the
                            // stored DeflData, with the extra flag set only for request 3.
                            if (beamDesign.DeflectionAnalysisRequest == 1)
                            {
                                w.WriteRawLine("DEFL");
                            }
                            else
                            {
                                w.Write(beamDesign.DeflData, beamDesign.DeflectionAnalysisRequest == 3);
                            }
                            w.WriteLine();
                        }

                        // The crack width block is written for any positive request value,
                        // independent of the deflection setting.
                        if (beamDesign.CrackWidthAnalysisRequest > 0)
                        {
                            w.WriteCommentLine("Crack Width Analysis");

                            w.Write(beamDesign.CrckData);
                            w.WriteLine();
                        }
                        w.WriteEnd();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            // Reached only when no exception was thrown, so a normal return is always true.
            return true;
        }
        #endregion

        /// <summary>
        /// Prepares and queues one beam design run. It returns without doing anything when the
        /// project file name is blank or the container has no analysis results, and it starts
        /// waiting tasks only after the file was written and the task was accepted.
        /// </summary>
        public static void StartBeamCalculation(Document rvtDoc, BrarerioSystem system,  string workingDirectory, IEnumerable<Node> beamNodes,  BeamDesignItem beamDesign)
        {
            string projectName = beamDesign.ProjectFile;
            if (string.IsNullOrWhiteSpace(projectName))
            {
                Debug.rvt_assert(false, "Projekt filename for design calculation may not be null or empty!");
                return;
            }

            #region guard: check CDB result container for existence
            DesignDataSourcePath cdb_info = DesignDataSourcePath.CreateFromDesignItem(rvtDoc, beamDesign);
            // A container without analysis results ends the call silently, with no file written
            // and no task queued.
            if (!CDBaseIntegration.CheckCdbContainsAnalysisResults(cdb_info.FullPath))
            {
                return;
            }
            #endregion

            #region create directory if not exists
            DirectoryInfo dirInfo = new DirectoryInfo(workingDirectory);
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
                // Waits and refreshes the directory information before checking again; if the
                // directory still does not exist, an exception is thrown.
                Thread.Sleep(500);
                dirInfo.Refresh();
                if (!dirInfo.Exists)
                {
                    throw new System.Exception("File Operation failed!");
                }
            }
            #endregion

            #region generate a list of the unique cross section ids of the nodes
            // Members that are not StructuralLineMember are mapped to -1, so all of them share one
            // entry after Distinct.
            List<int> crossSectionIds = beamNodes
                .Select(n => ((n.StructuralMember as StructuralLineMember)?.CrossSectionId) ?? -1)
                .Distinct().ToList();
            #endregion

            #region prepare list of ids
            {
                FeaxProjectCommonSettings rvtFeaxSettings = new FeaxProjectCommonSettings();
                rvtFeaxSettings.ReadFromDocument(rvtDoc);
                // The converter is built from the coordinate system type stored in the document
                // settings, and the export converter is then initialized from the document.
                ISystemConverter converter = system.CreateSystemConverter(rvtDoc, rvtFeaxSettings.CoordinateSystemType);
                Analysis.Export.ExportManager.InitializeConverterFromSdb(rvtDoc);
            }
            #endregion

            #region read ECHO set
            List<BeamDesignEchoSet> known_echo_presets = StorableDataHelper<BeamDesignEchoSet>.Read(rvtDoc);
            // Both a null result and an empty list fall back to the default presets.
            if ((known_echo_presets?.Count ?? 0) == 0)
            {
                known_echo_presets = BeamDesignEchoSet.CreateDefaultPresets();
            }
            // A preset is chosen by matching its name to UtilizedEchoSet; if none matches, the
            // first preset is used.
            BeamDesignEchoSet used_echo_preset = known_echo_presets.FirstOrDefault(p => p.Name == beamDesign.UtilizedEchoSet) ?? known_echo_presets.First();
            if (used_echo_preset == null)
            {
                Debug.rvt_assert(false, "Beam Design associates unknown ECHO set");
                used_echo_preset = new BeamDesignEchoSet("Standard"); //<-- unnecessary
            }
            #endregion

            bool calc_executed = false;

            #region write *.dat file
            string dat_file = Path.Combine(workingDirectory, projectName) + ".dat";
            try
            {
                // The document context is pushed before writing and popped in finally, so a failed
                // write still restores the context.
                BrareRio.Application.Instance.pushRevitDocumentContext(rvtDoc);

                calc_executed = WriteBeamProjectDat(rvtDoc, dat_file, beamDesign, used_echo_preset.EchoData);
                if (!calc_executed)
                {
                    MessageBox.error("Creation of input file for calculation has failed!");
                }
            }
            catch (Exception e)
            {
                // An exception while writing is reported through the assert helper and stops the
                // call from scheduling the task.
                calc_executed = false;
                Debug.rvt_assert(false, e.Message);
            }
            finally
            {
                BrareRio.Application.Instance.popRevitDocumentContext();
            }
            #endregion

            #region start calculation
            if (calc_executed)
            {
                calc_executed = ScheduleCalculation(rvtDoc.Title,
                    dat_file,
                    beamDesign.Handle.ToString(),
                    string.Empty,
                    delegate ()
                    {
                        bool result = true;
                        try
                        {
                            BrareRio.Application.Instance.pushRevitDocumentContext(rvtDoc);

                            List <BeamDesignEchoSet> stored_echo_presets = StorableDataHelper<BeamDesignEchoSet>.Read(rvtDoc);
                            // If no stored preset matches, it falls back to the first preset
                            // captured from the first read.
                            BeamDesignEchoSet current_echo_preset = stored_echo_presets.FirstOrDefault(p => p.Name == beamDesign.UtilizedEchoSet) ?? known_echo_presets.First();

                            result = WriteBeamProjectDat(rvtDoc, dat_file, beamDesign, current_echo_preset.EchoData);
                        }
                        catch (Exception e)
                        {
                            // Any exception, including one from reading the stored presets, makes
                            // the callback return false after the assert helper reports it.
                            result = false;
                            Debug.rvt_assert(false, e.Message);
                        }
                        finally
                        {
                            BrareRio.Application.Instance.popRevitDocumentContext();
                        }

                        return result;
                    } );
            }
            #endregion

            if (calc_executed)
            {
                Calculation.StartWaitingTasks();
            }
        }

        /// <summary>
        /// Returns true only when the task manager accepts the task. An empty file path, a missing
        /// sps.exe or a path that CheckAndNotify rejects all return false, and only the missing
        /// program produces a notification here.
        /// </summary>
        public static bool ScheduleCalculation(string projectName, string dat_file, string client, string option, Func<bool> restartPreprocessor)
        {
            if (dat_file.Length > 0)
            {
                FindFile ff = new FindFile(Plugin.instance().GetAnalysisExecutablePath());

                // The service executable is searched for under the analysis executable path of the
                // plugin.
                string service = ff.find("sps.exe").fullpath;
                if (string.IsNullOrEmpty(service))
                {
                    MessageBox.notification(LocalResources.Instance.GetString("FEAX_ALERT_TITLE_EMERGENCY"), string.Format(LocalResources.Instance.GetString("FEAX_ALERT_PROGRAM_NOT_FOUND"), "sps.exe"));
                    return false;
                }

                if (!CheckAndNotify.IsInvalidPathName(dat_file))
                {

                    string workingDirectory = System.IO.Path.GetDirectoryName(dat_file);
                    string fileName = System.IO.Path.GetFileName(dat_file);
                    // The title is the project name plus the file name without its extension, for
                    // example "House, beam_12".
                    string analysisTitle = projectName + ", " + System.IO.Path.GetFileNameWithoutExtension(fileName);

                    // A "beam_" or "slab_" prefix is replaced by the localized label, so "House,
                    // beam_12" becomes "House, <beam label>: 12". Only the first matching prefix
                    // kind is replaced.
                    if (analysisTitle.Contains(", beam_"))
                    {
                        string bTitle = string.Format(", {0}: ", LocalResources.Instance.GetString("ANALYSIS_TASK_LABEL_BEAM"));
                        analysisTitle = analysisTitle.Replace(", beam_", bTitle);
                    }
                    else if (analysisTitle.Contains(", slab_"))
                    {
                        string sTitle = string.Format(", {0}: ", LocalResources.Instance.GetString("ANALYSIS_TASK_LABEL_SLAB"));
                        analysisTitle = analysisTitle.Replace(", slab_", sTitle);
                    }

                    string extension = System.IO.Path.ChangeExtension(fileName, ".dat");
                    if (!string.IsNullOrEmpty(option))
                    {
                        // The file name is quoted so that names with spaces stay a single
                        // argument, and any option text is placed in front of it.
                        fileName = option + " \"" + fileName + "\"";
                    }
                    else
                    {
                        fileName = "\"" + fileName + "\"";
                    }
                    // Adds the service's own directory in quotes after /S and requests UTF-8, for
                    // example "\"beam_12.dat\" /S\"<service dir>\" /utf8".
                    string options = fileName + string.Format(" /S\"{0}\"", Path.GetDirectoryName(service)) + " /utf8";

                    // The program runs in the file's directory. client identifies the requester
                    // (the design handle in StartBeamCalculation), and the callback is passed
                    // along as the restart preprocessor.
                    return AnalysisTaskManager.Instance.AddTask(service, workingDirectory, options, analysisTitle, client, "GENF", restartPreprocessor);
                }
            }
            return false;
        }
    }
}
