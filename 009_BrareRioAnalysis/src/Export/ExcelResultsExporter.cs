/*
 * Copies finite-element results from a BrareRio analysis database into an Excel workbook, matching
 * each result to its Revit element. ReadResults must run first: it opens the database and loads
 * load cases, materials, cross-sections and, for each member kind the configuration enables,
 * member data and result rows into a shared ExcelAnalysisResults. WriteResults then opens or
 * creates the workbook, fills one property sheet and one force sheet per enabled kind, and saves.
 * Each property exporter stores its row count in a shared MemberCount, so the general-information
 * sheet is written last and can report those counts.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure.StructuralSections;
using BrareRio.Analysis;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.Data.Info;
using BrareRio.Analysis.Properties;
using BrareRio.DB;
using BrareRio.Utils;
using SpreadsheetLight;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace BrareRio.Analysis.Export
{
    /// <summary>
    /// Exporter built for one Revit document and one set of export options. ReadResults fills the
    /// shared result container before WriteResults writes it out.
    /// </summary>
    public class ExcelResultsExporter
    {
        /// <summary>
        /// Revit document used to resolve stored element ids back to Revit elements, their levels,
        /// locations and grids.
        /// </summary>
        Document _document;
        /// <summary>
        /// Export options: output path, worksheet names, which member kinds to include, and whether
        /// only linear load cases are kept.
        /// </summary>
        ExportToExcelDlgData _config;
        /// <summary>
        /// Data read by ReadResults and consumed by every Export method; it stays empty until
        /// ReadResults succeeds.
        /// </summary>
        ExcelAnalysisResults _results;
        /// <summary>
        /// Looks up BrareRio properties of a Revit element; the support sheet uses it for each
        /// support's name.
        /// </summary>
        PropertyManager _structuralPropertyManager;
        /// <summary>
        /// Rows written by each property exporter, read later by ExportGeneralInformation for the
        /// summary block.
        /// </summary>
        MemberCount _count = new MemberCount();
        Dictionary<string, int> _exportCount;
        /// <summary>
        /// Finds the nearest grid to a point and formats it for the beam and wall grid-location
        /// columns.
        /// </summary>
        GridLocator _gridLocator;
        /// <summary>
        /// Durations of the read and write phases, reported together in the log message after
        /// saving.
        /// </summary>
        TimeSpan _timeReading, _timeExporting;

        /// <summary>
        /// Default column widths shared by every sheet so the layout stays consistent across
        /// sheets.
        /// </summary>
        ColumnWidths _widths = new ColumnWidths();

        /// <summary>
        /// Only stores inputs and builds helpers tied to the document; no database access happens
        /// until ReadResults.
        /// </summary>
        public ExcelResultsExporter(Document document, ExportToExcelDlgData configuration)
        {
            _document = document;
            _config = configuration;
            _results = new ExcelAnalysisResults();
            _exportCount = new Dictionary<string, int>();
            _gridLocator = new GridLocator(_document);
            _structuralPropertyManager = new PropertyManager(_document);
        }

        /// <summary>
        /// Reads everything the later write needs from the database, returning (true, empty) on
        /// success or (false, message) on failure. Any exception in the body, including a duplicate
        /// key in one of the ToDictionary calls, is logged and becomes a failure result, and the
        /// elapsed read time is stored only on success.
        /// </summary>
        public (bool, string) ReadResults(string cdb_file)
        {
            var sw = Stopwatch.StartNew();
            FileCdb cdb = null;
            try
            {
                cdb = new BrareRio.DB.FileCdb();
                // Whatever extension the caller passes is replaced by .cdb, so a path ending in
                // another extension still opens the matching database.
                CdbError res = cdb.open(Path.ChangeExtension(cdb_file, ".cdb"));
                if (res != CdbError.CE_OK)
                {
                    Application.Instance.logError($"Excel Export: unable to read from cdb:\n{cdb_file}");
                    // On this early return the finally block below still runs and disposes the
                    // opened database object.
                    return (false, "FEAX_ALERT_SYSTEM_NOT_PROPERLY_EXPORTED");
                }

                // read general info
                _results.cdb_filename = Path.GetFileName(cdb.Path);

                // The design code name is optional; when no provider can be created the general
                // sheet shows an empty design-code cell.
                DesignCodeProvider ncp = DesignCodeProvider.Create(cdb);
                if (ncp != null)
                {
                    _results.DesignCode = ncp.ReadableName;
                }

                // read materials and cross-sections
                _results.Materials = MaterialDictionary.CreateFromCdb(cdb.Index);

                // Sections that fail to read come back null and are skipped, so a member whose
                // section id is missing later gets blank material and section cells instead of an
                // error.
                using (var csreader = new CrossSectionReader(cdb.Index))
                {
                    List<int> sect_ids = csreader.GetSectionIds();
                    foreach (var id in sect_ids)
                    {
                        var cs = csreader.ReadSection(id);
                        if (cs != null)
                        {
                            _results.Sections.Add(id, cs);
                        }
                    }
                }

                // read analysis data
                using (var model = new AnalysisModel(cdb.Index))
                {
                    var data = model.Data;
                    var results = model.Result;

                    // Load cases set the scope of every result query below; when the linear filter
                    // is on, results of nonlinear cases are never requested.
                    _results.LoadCases = results.GetLoadCases();
                    if (_config.FilterLinearLoadCases)
                    {
                        _results.LoadCases = _results.LoadCases.Where(lc => lc.Type == LoadCase.TypeEnum.LINEAR).ToList();
                    }
                    // Lazy projection of the kept load-case ids; each result query below
                    // enumerates it again.
                    IEnumerable<int> loadcases = _results.LoadCases.Select(lc => lc.Id);

                    // Action definitions are used only to turn each load case's action id into a
                    // readable name on the load-case sheet.
                    _results.Actions = results.GetActionDefinitions();

                    // beams
                    if (_config.ExportBeamEndForces)
                    {
                        // Beam infos are keyed by their Guid, the id later passed to
                        // Document.GetElement; two infos with the same Guid make ToDictionary
                        // throw and the read fails.
                        _results.BeamData = data.GetBeamInfos().ToDictionary(b => b.Guid);
                        // Sorting by Guid keeps all result rows of one beam together on the force
                        // sheet.
                        _results.BeamResults = results.GetBeamResults(loadcases, data.GetBeamInfos().Select(b => b.Guid).ToList(), Locations.AVERAGED)
                            .OrderBy(ri => ri.Guid).ToList();
                    }

                    // columns
                    if (_config.ExportColumnEndForces)
                    {
                        _results.ColumnData = data.GetColumnInfos().ToDictionary(c => c.Guid);
                        // Same pattern as beams: column results for the kept load cases, grouped
                        // per element by sorting on Guid.
                        _results.ColumnResults = results.GetColumnResults(loadcases, data.GetColumnInfos().Select(c => c.Guid).ToList(), Locations.AVERAGED)
                            .OrderBy(ri => ri.Guid).ToList();
                    }

                    // walls
                    if (_config.ExportWallForces)
                    {
                        _results.WallData = data.GetWallInfos().ToDictionary(w => w.Guid);
                        // Walls request every result location rather than averaged values, so a
                        // wall can produce several rows per load case.
                        _results.WallResults = results.GetWallResultants(loadcases, data.GetWallInfos().Select(w => w.Guid).ToList(), Locations.ALL)
                            .OrderBy(ri => ri.Guid).ToList();
                    }

                    // design elements
                    if (_config.ExportDesignElementForces)
                    {
                        // Design elements are keyed by their numeric Id, which is what the result
                        // rows carry as StructuralId and what ExportDesignElementResults looks up.
                        _results.DesignElementInfos = data.GetDesignElements().ToDictionary(de => de.Id);
                        // Sorted by element, then load case, then relative position, so each
                        // element's rows read in order along its length for every load case.
                        _results.DesignElementResults = results.GetDesignElementResults(loadcases, Locations.AVERAGED)
                            .OrderBy(ri => ri.StructuralId).ThenBy(ri => ri.LoadCaseId).ThenBy(ri => ri.Xi).ToList();
                    }

                    // supports
                    if (_config.ExportSupportForces)
                    {
                        // Support rows are sorted by Guid so all load cases of one support sit
                        // together; ExportSupportInformation later keeps one row per Guid.
                        _results.SupportResults = results.GetSupportForces(loadcases, ForceType.INTERNAL)
                            .OrderBy(ri => ri.Guid).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Application.Instance.logError("Exception occured reading data from cdb: ", ex);
                // Unlike the open failure above, this path returns a localized message instead of
                // a resource key.
                return (false, LocalResources.Instance.GetString("EXCEL_EXPORT_RESULTS_NOT_FOUND"));
            }
            finally
            {
                cdb?.Dispose();
            }

            sw.Stop();
            _timeReading = sw.Elapsed;
            return (true, string.Empty);
        }

        /// <summary>
        /// Writes the data gathered by ReadResults into the configured workbook, returning (true,
        /// empty) or (false, message). An existing file is loaded so worksheets not named in the
        /// configuration are kept; each exported sheet is cleared and rewritten.
        /// </summary>
        public (bool, string) WriteResults()
        {
            var sw = Stopwatch.StartNew();
            // True when the target file already existed and was loaded, which decides between Save
            // and SaveAs at the end.
            bool fileInUse = false;
            XlsxExporter.ExtendEvidence();
            // Starts as an empty workbook; replaced below when the target file already exists.
            SLDocument sl = new SLDocument();

            // initialize excel document
            if (System.IO.File.Exists(_config.PathExcelFile))
            {
                try
                {
                    // Loading an existing file throws when it cannot be opened, for example while
                    // another program holds it, which is reported as a file-in-use warning.
                    sl = new SLDocument(_config.PathExcelFile);
                    fileInUse = true;
                }
                catch (Exception)
                {
                    return (false, LocalResources.Instance.GetString("WARNING_FILE_IN_USAGE"));
                }
            }

            try
            {
                // The general sheet is created before any other, so in a new workbook it comes
                // ahead of the sheets added afterwards; its content is written last.
                if (!sl.SelectWorksheet(_config.WorksheetGeneralData))
                {
                    sl.AddWorksheet(_config.WorksheetGeneralData);
                }
                // Styles are created on this workbook and used by every sheet writer below.
                LocalStyles styles = new LocalStyles(sl);

                // Load cases are always written, whatever member kinds are enabled.
                ExportLoadCaseInformation(sl, styles);

                if (_config.ExportBeamEndForces)
                {
                    // Each kind writes its property sheet before its force sheet; the property
                    // writer also sets the count shown on the general sheet.
                    ExportBeamInformation(sl, styles);
                    ExportBeamResults(sl, styles);
                }

                if (_config.ExportColumnEndForces)
                {
                    ExportColumnInformation(sl, styles);
                    ExportColumnResults(sl, styles);
                }

                if (_config.ExportWallForces)
                {
                    ExportWallInformation(sl, styles);
                    ExportWallResultants(sl, styles);
                }

                if (_config.ExportDesignElementForces)
                {
                    ExportDesignElementInformation(sl, styles);
                    ExportDesignElementResults(sl, styles);
                }

                if (_config.ExportSupportForces)
                {
                    ExportSupportInformation(sl, styles);
                    ExportSupportForces(sl, styles);
                }

                // Must stay after every property exporter, because it reads the counts they store
                // in _count.
                ExportGeneralInformation(sl, styles);
                sw.Stop();
                // The write time is taken before saving, so the time to save the file is not
                // included.
                _timeExporting = sw.Elapsed;

                if (fileInUse)
                {
                    // Save writes back to the loaded file's path; a new workbook needs SaveAs with
                    // the configured path.
                    sl.Save();
                }
                else
                {
                    sl.SaveAs(_config.PathExcelFile);
                }
                // The timings use the pattern s.fff, giving the seconds component and
                // milliseconds, e.g. 2.345.
                Application.Instance.logMessage($"ExcelExporter: Exported data to file {Path.GetFileName(_config.PathExcelFile)} (time to read cdb: {_timeReading.ToString(@"s\.fff")}, time to wite data {_timeExporting.ToString(@"s\.fff")}");
            }
            catch (Exception ex)
            {
                string s = LocalResources.Instance.GetString("EXCEL_EXPORT_FAILED_WITH_MSG");
                // The full exception text, stack trace included, is placed into the localized
                // message template.
                return (false, string.Format(s, ex.ToString()));
            }
            return (true, string.Empty);
        }

        /// <summary>
        /// Writes the summary sheet: export metadata in rows 1 to 7 and, from row 10, one line per
        /// member kind with either its count from _count or the red text "not exported".
        /// </summary>
        private void ExportGeneralInformation(SLDocument sl, LocalStyles styles)
        {
            if (!sl.SelectWorksheet(_config.WorksheetGeneralData))
            {
                sl.AddWorksheet(_config.WorksheetGeneralData);
            }
            // Clears the previously selected sheet's cells so values left from an earlier export
            // into the same file do not remain.
            sl.ClearCellContent();

            // initialize excel column widths
            sl.SetColumnWidth(1, 30);
            sl.SetColumnWidth(2, 10);
            sl.SetColumnWidth(3, 60);

            // export general result information
            var curr_date = DateTime.Now;

            sl.SetCellValue(1, 1, "General Information");

            sl.SetCellValue(1, 3, _config.AnalysisName);

            sl.SetCellValue(3, 1, "Date of Export:");
            sl.SetCellValue(3, 3, curr_date.ToString());
            sl.SetCellValue(4, 1, "Excel File:");
            sl.SetCellValue(4, 3, _config.PathExcelFile);
            sl.SetCellValue(5, 1, "Revit Project:");
            sl.SetCellValue(5, 3, _document.PathName);
            sl.SetCellValue(6, 1, "BrareRio Database:");
            // Only the database file name is shown, as read in ReadResults; it stays empty if
            // ReadResults was never run.
            sl.SetCellValue(6, 3, _results.cdb_filename);
            sl.SetCellValue(7, 1, "Design Code:");
            sl.SetCellValue(7, 3, _results.DesignCode);

            // Enabled kinds get the theme's dark text colour, disabled kinds red text for "not
            // exported".
            var st_export = sl.CreateStyle();
            st_export.SetFontColor(SLThemeColorIndexValues.Dark1Color);
            var st_none = sl.CreateStyle();
            st_none.SetFontColor(System.Drawing.Color.Red);

            // Row 10 leaves rows 8 and 9 empty between the metadata block and the counts.
            int row = 10;
            sl.SetCellValue(row, 1, "# Beams:");
            if (_config.ExportBeamEndForces)
            {
                sl.SetCellStyle(row, 1, st_export);
                sl.SetCellValue(row, 2, _count.Beams);
            }
            else
            {
                sl.SetCellStyle(row, 2, st_none);
                sl.SetCellValue(row, 2, "not exported");
            }
            row++;

            sl.SetCellValue(row, 1, "# Columns:");
            if (_config.ExportColumnEndForces)
            {
                sl.SetCellStyle(row, 2, st_export);
                sl.SetCellValue(row, 2, _count.Columns);
            }
            else
            {
                sl.SetCellStyle(row, 2, st_none);
                sl.SetCellValue(row, 2, "not exported");
            }
            row++;

            sl.SetCellValue(row, 1, "# Walls:");
            if (_config.ExportWallForces)
            {
                sl.SetCellStyle(row, 2, st_export);
                sl.SetCellValue(row, 2, _count.Walls);
            }
            else
            {
                sl.SetCellStyle(row, 2, st_none);
                sl.SetCellValue(row, 2, "not exported");
            }
            row++;

            sl.SetCellValue(row, 1, "# Design Elements:");
            if (_config.ExportDesignElementForces)
            {
                sl.SetCellStyle(row, 2, st_export);
                sl.SetCellValue(row, 2, _count.DesignElements);
            }
            else
            {
                sl.SetCellStyle(row, 2, st_none);
                sl.SetCellValue(row, 2, "not exported");
            }
            row++;

            sl.SetCellValue(row, 1, "# Supports:");
            if (_config.ExportSupportForces)
            {
                sl.SetCellStyle(row, 2, st_export);
                sl.SetCellValue(row, 2, _count.Supports);
            }
            else
            {
                sl.SetCellStyle(row, 2, st_none);
                sl.SetCellValue(row, 2, "not exported");
            }
        }

        /// <summary>
        /// Writes one row per kept load case: id, name, action id and the action's readable name.
        /// </summary>
        private void ExportLoadCaseInformation(SLDocument sl, LocalStyles styles)
        {
            if (!sl.SelectWorksheet(_config.WorksheetLoadCaseProperties))
            {
                sl.AddWorksheet(_config.WorksheetLoadCaseProperties);
            }
            string[] h_table = { "Loadcase Id", "Name", "Type", "BrareRio Action" };
            sl.ClearCellContent();

            // initialize excel column widths
            sl.SetColumnWidth(1, _widths.BrarerioId);
            sl.SetColumnWidth(2, _widths.Text1);
            sl.SetColumnWidth(3, _widths.BrarerioId);
            sl.SetColumnWidth(4, _widths.Text1);

            // write columns headers
            for (int i = 0; i < h_table.Length; i++)
            {
                sl.SetCellStyle(1, i + 1, styles.TableHeader);
                sl.SetCellValue(1, i + 1, h_table[i]);
            }

            // write data rows
            int row = 1;
            foreach (var lc in _results.LoadCases)
            {
                // Actions are matched by exact string equality; a load case whose action is not
                // found gets an empty action name.
                LoadAction a = _results.Actions.Find(ac => string.Equals(ac.Id, lc.Action));
                string action_name = a?.Name ?? string.Empty;

                row++;
                sl.SetCellValue(row, 1, lc.Id);
                sl.SetCellValue(row, 2, lc.Name);
                sl.SetCellValue(row, 3, lc.Action);
                sl.SetCellValue(row, 4, action_name);
            }
        }

        /// <summary>
        /// Writes one row per beam that still exists in the Revit document, with level, nearest
        /// grids at both ends, length and section data; beams whose stored id no longer resolves
        /// are skipped and not counted.
        /// </summary>
        private void ExportBeamInformation(SLDocument sl, LocalStyles styles)
        {
            if (!sl.SelectWorksheet(_config.WorksheetBeamProperties))
            {
                sl.AddWorksheet(_config.WorksheetBeamProperties);
            }
            string[] h_table = { "Revit Element Id", "Element Name", "Level", "BrareRio Id", "BrareRio Name",
                                "Grid Location Start", "Grid Location End", "Length [m]",
                                "Primary Material", "Reinforcement", "Type", "Sec Width [m]", "Sec Height [m]"};
            // One width per header entry; both arrays are indexed together below, so they must
            // keep the same length and order.
            double[] h_widths = { _widths.RevitId, _widths.Text2, _widths.Text1, _widths.BrarerioId, _widths.Text1,
                                _widths.Text1, _widths.Text1, _widths.Number1, 
                                _widths.Text1, _widths.Text1, _widths.Text1, _widths.Number1, _widths.Number1 };
            sl.ClearCellContent();

            // initialize excel column widths
            for (int i = 0; i < h_table.Length; i++)
            {
                sl.SetColumnWidth(i + 1, h_widths[i]);
                sl.SetCellStyle(1, i + 1, styles.TableHeader);
                sl.SetCellValue(1, i + 1, h_table[i]);
            }

            // write data rows
            int row = 1;
            foreach (var memb in _results.BeamData)
            {
                string rvt_id = memb.Key;
                StructuralBeam brarerio_beam = memb.Value;

                // The dictionary key is the stored Revit id string; GetElement returns null for an
                // element that was deleted since the analysis.
                Element rvt_element = _document.GetElement(rvt_id);
                if (rvt_element != null)
                {
                    string level = string.Empty;
                    string grid_start = string.Empty;
                    string grid_end = string.Empty;
                    // The beam's reference level; when the parameter is missing or does not point
                    // to a Level, the level cell is written empty.
                    var p = rvt_element.get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM);
                    if (p?.HasValue == true)
                    {
                        var p_level = _document.GetElement(p.AsElementId()) as Level;
                        if (p_level != null)
                            level = p_level.Name;
                    }
                    // Grid locations are only computed for family instances; other beam elements
                    // get empty grid cells.
                    if (rvt_element is FamilyInstance)
                    {
                        var grids = DetermineBeamGridLocations(rvt_element as FamilyInstance);
                        grid_start = grids.grid_start;
                        grid_end = grids.grid_end;
                    }

                    row++;
                    sl.SetCellValue(row, 1, rvt_element.Id.IntegerValue);
                    sl.SetCellValue(row, 2, rvt_element.Name);
                    sl.SetCellValue(row, 3, level);
                    sl.SetCellValue(row, 4, brarerio_beam.Id);
                    sl.SetCellValue(row, 5, brarerio_beam.Title);
                    sl.SetCellValue(row, 6, grid_start);
                    sl.SetCellValue(row, 7, grid_end);
                    // Beam length comes from the analysis data, not from the Revit geometry as it
                    // is for walls.
                    sl.SetCellValue(row, 8, brarerio_beam.Length);
                    sl.SetCellStyle(row, 8, styles.SectionDimensions);

                    // Columns 9 to 13: primary material, reinforcement, section type, width and
                    // height, matching the last five headers.
                    ExportSectionProperties(sl, brarerio_beam.sectionId, row, start_col: 9, styles.SectionDimensions);
                }
            }
            // Row 1 is the header and row is raised once per written beam, so three existing beams
            // leave row at 4 and the count at 3.
            _count.Beams = row - 1;
        }

        /// <summary>
        /// Returns formatted nearest grids for the start and end of a curve-driven instance, or two
        /// empty strings when its location is not a curve.
        /// </summary>
        private (string grid_start, string grid_end) DetermineBeamGridLocations(FamilyInstance fi)
        {
            string g_start = string.Empty;
            string g_end = string.Empty;
            if (fi.Location is LocationCurve)
            {
                var c_center = fi.Location as LocationCurve;
                g_start = _gridLocator.FindNearestGridFormatted(c_center.Curve.GetEndPoint(0));
                g_end = _gridLocator.FindNearestGridFormatted(c_center.Curve.GetEndPoint(1));
            }
            return (grid_start: g_start, grid_end: g_end);
        }

        /// <summary>
        /// Writes one row per beam result: Revit id when the Guid still resolves, BrareRio id, load
        /// case, relative location and the five internal forces.
        /// </summary>
        private void ExportBeamResults(SLDocument sl, LocalStyles styles)
        {
            if (!sl.SelectWorksheet(_config.WorksheetBeamForces))
            {
                sl.AddWorksheet(_config.WorksheetBeamForces);
            }
            sl.ClearCellContent();

            // write columns headers
            string[] r_table = { "Revit Element Id", "BrareRio Id", "Load Case",
                                "Location",
                                "N [kN]", "My [kNm]", "Mz [kNm]", "Vz [kN]", "Vy [kN]" };
            for (int i = 0; i < r_table.Length; i++)
            {
                sl.SetCellStyle(1, i + 1, styles.TableHeader);
                sl.SetCellValue(1, i + 1, r_table[i]);
            }

            // write data rows
            int row = 1;
            foreach (BeamResults ri in _results.BeamResults)
            {
                // The row is advanced for every result, unlike on the property sheets, so results
                // of deleted elements still appear, just with an empty Revit id cell.
                row++;
                if (!string.IsNullOrEmpty(ri.Guid))
                {
                    Element rvt_element = _document.GetElement(ri.Guid);
                    if (rvt_element != null)
                    {
                        sl.SetCellValue(row, 1, rvt_element.Id.IntegerValue);
                    }
                }
                sl.SetCellValue(row, 2, ri.StructuralId);
                sl.SetCellValue(row, 3, ri.LoadCaseId);
                sl.SetCellValue(row, 4, ri.Xi);
                sl.SetCellValue(row, 5, ri.N);
                sl.SetCellValue(row, 6, ri.My);
                sl.SetCellValue(row, 7, ri.Mz);
                sl.SetCellValue(row, 8, ri.Vz);
                sl.SetCellValue(row, 9, ri.Vy);
            }

            // The number format goes on the force block from row 2 to the last row, columns 5 to
            // 9, and only if at least one result was written.
            if (row > 1)
            {
                sl.SetCellStyle(2, 5, row, 9, styles.ResultForces);
            }
        }

        /// <summary>
        /// Writes one row per column that still exists in Revit, with base and top levels, grid
        /// mark, analytical length and section data; missing elements are skipped and not counted.
        /// </summary>
        private void ExportColumnInformation(SLDocument sl, LocalStyles styles)
        {
            if (!sl.SelectWorksheet(_config.WorksheetColumnProperties))
            {
                sl.AddWorksheet(_config.WorksheetColumnProperties);
            }
            string[] h_table = { "Revit Element Id", "Element Name", "Base Level", "Top Level", "BrareRio Id", "BrareRio Name",
                                "Grid Location", "Height [m]",
                                "Primary Material", "Reinforcement", "Type", "Sec Width [m]", "Sec Height [m]"};
            double[] h_widths = { _widths.RevitId, _widths.Text2, _widths.Text1, _widths.Text1, _widths.BrarerioId, _widths.Text1,
                                _widths.Text1, _widths.Number1,
                                _widths.Text1, _widths.Text1, _widths.Text1, _widths.Number1, _widths.Number1 };
            sl.ClearCellContent();

            // initialize excel column widths
            for (int i = 0; i < h_table.Length; i++)
            {
                sl.SetColumnWidth(i + 1, h_widths[i]);
                sl.SetCellStyle(1, i + 1, styles.TableHeader);
                sl.SetCellValue(1, i + 1, h_table[i]);
            }

            // write data rows
            int row = 1;
            foreach (var memb in _results.ColumnData)
            {
                string rvt_id = memb.Key;
                StructuralColumn brarerio_col = memb.Value;

                Element rvt_element = _document.GetElement(rvt_id);
                if (rvt_element != null)
                {
                    string level_base = string.Empty;
                    string level_top = string.Empty;
                    string grid = string.Empty;
                    double length = 0;

                    var p = rvt_element.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
                    if (p?.HasValue == true)
                    {
                        var p_level = _document.GetElement(p.AsElementId()) as Level;
                        if (p_level != null)
                            level_base = p_level.Name;
                    }
                    p = rvt_element.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM);
                    if (p?.HasValue == true)
                    {
                        var p_level = _document.GetElement(p.AsElementId()) as Level;
                        if (p_level != null)
                            level_top = p_level.Name;
                    }
                    // The column's grid mark is taken as stored in Revit, not computed with the
                    // grid locator as for beams and walls.
                    p = rvt_element.get_Parameter(BuiltInParameter.COLUMN_LOCATION_MARK);
                    if (p?.HasValue == true)
                    {
                        grid = p.AsString();
                    }
                    // Height comes from the analytical model's length parameter, which Revit
                    // stores in feet, converted to metres; without an analytical model it stays 0.
                    var am = rvt_element.GetAnalyticalModel();
                    if (am != null)
                    {
                        p = am.get_Parameter(BuiltInParameter.ANALYTICAL_PHYSICAL_LENGTH);
                        if (p?.HasValue == true)
                        {
                            length = BrareRio.Utils.Units.ft2m(p.AsDouble());
                        }
                    }

                    row++;
                    sl.SetCellValue(row, 1, rvt_element.Id.IntegerValue);
                    sl.SetCellValue(row, 2, rvt_element.Name);
                    sl.SetCellValue(row, 3, level_base);
                    sl.SetCellValue(row, 4, level_top);
                    sl.SetCellValue(row, 5, brarerio_col.Id);
                    sl.SetCellValue(row, 6, brarerio_col.Title);
                    sl.SetCellValue(row, 7, grid);
                    sl.SetCellValue(row, 8, length);
                    sl.SetCellStyle(row, 8, styles.GeometricLength);

                    // Shares the beam sheet's layout for section data, starting at column 9.
                    ExportSectionProperties(sl, brarerio_col.sectionId, row, start_col: 9, styles.SectionDimensions);
                }
            }
            _count.Columns = row - 1;
        }

        /// <summary>
        /// Fills five cells from start_col: primary material, reinforcement material, section type,
        /// and two dimensions. Nothing is written when the section id was not read; missing
        /// materials leave their own cell blank.
        /// </summary>
        private void ExportSectionProperties(SLDocument sl, int section_id, int row, int start_col, SLStyle number_style)
        {
            if (_results.Sections.ContainsKey(section_id))
            {
                var sec = _results.Sections[section_id];
                if (_results.Materials.ContainsKey(sec.IdMaterial))
                {
                    var mat = _results.Materials[sec.IdMaterial];
                    sl.SetCellValue(row, start_col, mat.Designation);
                }
                // Reinforcement ids of 0 or below are treated as none and leave the reinforcement
                // cell blank.
                if (sec.IdReinforcementMaterial > 0 && _results.Materials.ContainsKey(sec.IdReinforcementMaterial))
                {
                    var mat = _results.Materials[sec.IdReinforcementMaterial];
                    sl.SetCellValue(row, start_col + 1, mat.Designation);
                }
                if (sec is CrossSectionRectangular)
                {
                    var s = sec as CrossSectionRectangular;
                    sl.SetCellValue(row, start_col + 2, "Rectangular");
                    sl.SetCellValue(row, start_col + 3, s.Width);
                    sl.SetCellValue(row, start_col + 4, s.Height);
                }
                else if (sec is CrossSectionCircular)
                {
                    var s = sec as CrossSectionCircular;
                    sl.SetCellValue(row, start_col + 2, "Circular");
                    // A circular section has no separate width and height, so its outer diameter
                    // fills both dimension cells.
                    sl.SetCellValue(row, start_col + 3, s.OuterDiameter);
                    sl.SetCellValue(row, start_col + 4, s.OuterDiameter);
                }
                else if (sec is CrossSectionRectangularTBeam)
                {
                    var s = sec as CrossSectionRectangularTBeam;
                    sl.SetCellValue(row, start_col + 2, "T-Beam");
                    sl.SetCellValue(row, start_col + 3, s.Width);
                    sl.SetCellValue(row, start_col + 4, s.Height);
                }
                else if (sec is CrossSectionSteelProfile)
                {
                    sl.SetCellValue(row, start_col + 2, "Steel Profile");
                }
                else
                {
                    sl.SetCellValue(row, start_col + 2, "General");
                }
                sl.SetCellStyle(row, start_col + 3, number_style);
                sl.SetCellStyle(row, start_col + 4, number_style);
            }
        }

        /// <summary>
        /// Same layout and rules as the beam force sheet, filled from column results.
        /// </summary>
        private void ExportColumnResults(SLDocument sl, LocalStyles styles)
        {
            if (!sl.SelectWorksheet(_config.WorksheetColumnForces))
            {
                sl.AddWorksheet(_config.WorksheetColumnForces);
            }
            sl.ClearCellContent();

            // write columns headers
            string[] r_table = { "Revit Element Id", "BrareRio Id", "Load Case",
                                "Location",
                                "N [kN]", "My [kNm]", "Mz [kNm]", "Vz [kN]", "Vy [kN]" };
            for (int i = 0; i < r_table.Length; i++)
            {
                sl.SetCellStyle(1, i + 1, styles.TableHeader);
                sl.SetCellValue(1, i + 1, r_table[i]);
            }

            // write data rows
            int row = 1;
            foreach (ColumnResults ri in _results.ColumnResults)
            {
                row++;
                if (!string.IsNullOrEmpty(ri.Guid))
                {
                    Element rvt_element = _document.GetElement(ri.Guid);
                    if (rvt_element != null)
                    {
                        sl.SetCellValue(row, 1, rvt_element.Id.IntegerValue);
                    }
                }
                sl.SetCellValue(row, 2, ri.StructuralId);
                sl.SetCellValue(row, 3, ri.LoadCaseId);
                sl.SetCellValue(row, 4, ri.Xi);
                sl.SetCellValue(row, 5, ri.N);
                sl.SetCellValue(row, 6, ri.My);
                sl.SetCellValue(row, 7, ri.Mz);
                sl.SetCellValue(row, 8, ri.Vz);
                sl.SetCellValue(row, 9, ri.Vy);
            }

            if (row > 1)
            {
                sl.SetCellStyle(2, 5, row, 9, styles.ResultForces);
            }
        }

        /// <summary>
        /// Writes one row per wall that still exists in Revit, with levels, nearest grids at both
        /// ends, curve length, height, thickness and materials; missing elements are skipped and
        /// not counted.
        /// </summary>
        private void ExportWallInformation(SLDocument sl, LocalStyles styles)
        {
            if (!sl.SelectWorksheet(_config.WorksheetWallProperties))
            {
                sl.AddWorksheet(_config.WorksheetWallProperties);
            }
            string[] h_table = { "Revit Element Id", "Element Name", "Base Level", "Top Level", "BrareRio Id", "BrareRio Name",
                                "Grid Location Start", "Grid Location End", "Length [m]", "Height [m]", "Thickness [m]",
                                "Primary Material", "Reinforcement"};
            double[] h_widths = { _widths.RevitId, _widths.Text2, _widths.Text1, _widths.Text1, _widths.BrarerioId, _widths.Text1,
                                _widths.Text1, _widths.Text1, _widths.Number1, _widths.Number1, _widths.Number1,
                                _widths.Text1, _widths.Text1 };
            sl.ClearCellContent();

            // initialize excel column widths
            for (int i = 0; i < h_table.Length; i++)
            {
                sl.SetColumnWidth(i + 1, h_widths[i]);
                sl.SetCellStyle(1, i + 1, styles.TableHeader);
                sl.SetCellValue(1, i + 1, h_table[i]);
            }

            // write data rows
            int row = 1;
            foreach (var memb in _results.WallData)
            {
                string rvt_id = memb.Key;
                StructuralWall brarerio_wall = memb.Value;

                Element rvt_element = _document.GetElement(rvt_id);
                if (rvt_element != null)
                {
                    string level_base = string.Empty;
                    string level_top = string.Empty;
                    string grid_start = string.Empty;
                    string grid_end = string.Empty;
                    double length = 0;
                    // Level, grid and length data are only read for Revit Wall elements; any other
                    // element type gets a row with those cells empty or 0.
                    if (rvt_element is Wall)
                    {
                        var wall = rvt_element as Wall;
                        var p = rvt_element.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT);
                        if (p?.HasValue == true)
                        {
                            var p_level = _document.GetElement(p.AsElementId()) as Level;
                            if (p_level != null)
                                level_base = p_level.Name;
                        }
                        // The wall's top constraint parameter; when it does not point to a Level
                        // the top-level cell stays empty.
                        p = rvt_element.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE);
                        if (p?.HasValue == true)
                        {
                            var p_level = _document.GetElement(p.AsElementId()) as Level;
                            if (p_level != null)
                                level_top = p_level.Name;
                        }
                        var c_center = wall.Location as LocationCurve;
                        if (c_center != null)
                        {
                            // The location curve's length is in feet and converted to metres; a
                            // null curve gives 0.
                            length = BrareRio.Utils.Units.ft2m(c_center.Curve?.Length ?? 0);
                            grid_start = _gridLocator.FindNearestGridFormatted(c_center.Curve.GetEndPoint(0));
                            grid_end = _gridLocator.FindNearestGridFormatted(c_center.Curve.GetEndPoint(1));
                        }
                    }

                    row++;
                    sl.SetCellValue(row, 1, rvt_element.Id.IntegerValue);
                    sl.SetCellValue(row, 2, rvt_element.Name);
                    sl.SetCellValue(row, 3, level_base);
                    sl.SetCellValue(row, 4, level_top);
                    sl.SetCellValue(row, 5, brarerio_wall.Id);
                    sl.SetCellValue(row, 6, brarerio_wall.Title);
                    sl.SetCellValue(row, 7, grid_start);
                    sl.SetCellValue(row, 8, grid_end);
                    sl.SetCellValue(row, 9, length);
                    // Height and thickness come from the analysis data, not from Revit parameters.
                    sl.SetCellValue(row, 10, brarerio_wall.Height);
                    sl.SetCellValue(row, 11, brarerio_wall.Thickness);
                    if (_results.Materials.ContainsKey(brarerio_wall.IdMaterial))
                    {
                        var mat = _results.Materials[brarerio_wall.IdMaterial];
                        sl.SetCellValue(row, 12, mat.Designation);
                    }
                    // Unlike ExportSectionProperties, no greater-than-zero check is made here; any
                    // reinforcement id found in the material dictionary is written.
                    if (_results.Materials.ContainsKey(brarerio_wall.IdReinforcementMaterial))
                    {
                        var mat = _results.Materials[brarerio_wall.IdReinforcementMaterial];
                        sl.SetCellValue(row, 13, mat.Designation);
                    }

                    sl.SetCellStyle(row, 9, styles.GeometricLength);
                    sl.SetCellStyle(row, 10, styles.GeometricLength);
                    sl.SetCellStyle(row, 11, styles.SectionDimensions);
                }
            }
            _count.Walls = row - 1;
        }

        /// <summary>
        /// Same layout as the beam force sheet; walls were read at every location, so one wall can
        /// fill several rows per load case.
        /// </summary>
        private void ExportWallResultants(SLDocument sl, LocalStyles styles)
        {
            if (!sl.SelectWorksheet(_config.WorksheetWallForces))
            {
                sl.AddWorksheet(_config.WorksheetWallForces);
            }
            sl.ClearCellContent();

            // write columns headers
            string[] r_table = { "Revit Element Id", "BrareRio Id", "Load Case",
                                "Location",
                                "N [kN]", "My [kNm]", "Mz [kNm]", "Vz [kN]", "Vy [kN]"};
            for (int i = 0; i < r_table.Length; i++)
            {
                sl.SetCellStyle(1, i + 1, styles.TableHeader);
                sl.SetCellValue(1, i + 1, r_table[i]);
            }

            // write data rows
            int row = 1;
            foreach (WallResultants ri in _results.WallResults)
            {
                row++;
                if (!string.IsNullOrEmpty(ri.Guid))
                {
                    Element rvt_element = _document.GetElement(ri.Guid);
                    if (rvt_element != null)
                    {
                        sl.SetCellValue(row, 1, rvt_element.Id.IntegerValue);
                    }
                }
                sl.SetCellValue(row, 2, ri.StructuralId);
                sl.SetCellValue(row, 3, ri.LoadCaseId);
                sl.SetCellValue(row, 4, ri.Xi);
                sl.SetCellValue(row, 5, ri.N);
                sl.SetCellValue(row, 6, ri.My);
                sl.SetCellValue(row, 7, ri.Mz);
                sl.SetCellValue(row, 8, ri.Vz);
                sl.SetCellValue(row, 9, ri.Vy);
            }

            if (row > 1)
            {
                sl.SetCellStyle(2, 5, row, 9, styles.ResultForces);
            }
        }

        /// <summary>
        /// Writes one row per distinct support element that still exists in Revit, with its
        /// category, name, BrareRio id and the name from the property manager.
        /// </summary>
        private void ExportSupportInformation(SLDocument sl, LocalStyles styles)
        {
            if (!sl.SelectWorksheet(_config.WorksheetSupportProperties))
            {
                sl.AddWorksheet(_config.WorksheetSupportProperties);
            }
            string[] h_table = { "Revit Element Id", "Element Category", "Element Name", "BrareRio Id", "BrareRio Name" };
            double[] h_widths = { _widths.RevitId, _widths.Text1, _widths.Text2, _widths.BrarerioId, _widths.Text1 };
            sl.ClearCellContent();

            // initialize excel column widths
            for (int i = 0; i < h_table.Length; i++)
            {
                sl.SetColumnWidth(i + 1, h_widths[i]);
                sl.SetCellStyle(1, i + 1, styles.TableHeader);
                sl.SetCellValue(1, i + 1, h_table[i]);
            }

            // Support force rows repeat per load case, so only the first row of each Guid is kept
            // to list every support once.
            var export_supports = _results.SupportResults.DistinctBy(sup => sup.Guid);

            // write data rows
            int row = 1;
            foreach (SupportForce ri in export_supports)
            {
                Element rvt_element = _document.GetElement(ri.Guid);
                if (rvt_element != null)
                {
                    string category = rvt_element.Category?.Name ?? string.Empty;
                    string brarerio_name = string.Empty;

                    // When the property manager has no properties for the element, the BrareRio
                    // name cell stays empty.
                    ESProperties p = _structuralPropertyManager.getProperties(rvt_element);
                    if (p != null)
                    {
                        brarerio_name = p.Name;
                    }

                    row++;
                    sl.SetCellValue(row, 1, rvt_element.Id.IntegerValue);
                    sl.SetCellValue(row, 2, category);
                    sl.SetCellValue(row, 3, rvt_element.Name);
                    sl.SetCellValue(row, 4, ri.StructuralId);
                    sl.SetCellValue(row, 5, brarerio_name);
                }
            }
            _count.Supports = row - 1;
        }

        /// <summary>
        /// Writes one row per support force: Revit id when the Guid resolves, the support kind,
        /// BrareRio id, load case, three forces and three moments.
        /// </summary>
        private void ExportSupportForces(SLDocument sl, LocalStyles styles)
        {
            if (!sl.SelectWorksheet(_config.WorksheetSupportForces))
            {
                sl.AddWorksheet(_config.WorksheetSupportForces);
            }
            sl.ClearCellContent();

            // write columns headers
            string[] r_table = { "Revit Element Id", "BrareRio Type", "BrareRio Id", "Load Case",
                                "PX [kN]", "PY [kN]", "PZ [kN]", "MX [kNm]", "MY [kNm]", "MZ [kNm]" };
            for (int i = 0; i < r_table.Length; i++)
            {
                sl.SetCellStyle(1, i + 1, styles.TableHeader);
                sl.SetCellValue(1, i + 1, r_table[i]);
            }

            // write data rows
            int row = 1;
            foreach (SupportForce ri in _results.SupportResults)
            {
                row++;
                if (!string.IsNullOrEmpty(ri.Guid))
                {
                    Element rvt_element = _document.GetElement(ri.Guid);
                    if (rvt_element != null)
                    {
                        sl.SetCellValue(row, 1, rvt_element.Id.IntegerValue);
                    }
                }
                // Line supports are labelled SLN and every other support force type SPT.
                sl.SetCellValue(row, 2, ri is SupportLineForces ? "SLN" : "SPT");
                sl.SetCellValue(row, 3, ri.StructuralId);
                sl.SetCellValue(row, 4, ri.LoadCaseId);
                sl.SetCellValue(row, 5, ri.PX);
                sl.SetCellValue(row, 6, ri.PY);
                sl.SetCellValue(row, 7, ri.PZ);
                sl.SetCellValue(row, 8, ri.MX);
                sl.SetCellValue(row, 9, ri.MY);
                sl.SetCellValue(row, 10, ri.MZ);
            }

            if (row > 1)
            {
                // The number format covers the six force and moment columns, 5 to 10.
                sl.SetCellStyle(2, 5, row, 10, styles.ResultForces);
            }
        }

        /// <summary>
        /// Writes one row per design element with a positive id, with its length and either its own
        /// Revit element or the ids of its associated Revit members.
        /// </summary>
        private void ExportDesignElementInformation(SLDocument sl, LocalStyles styles)
        {
            if (!sl.SelectWorksheet(_config.WorksheetDesignElementProperties))
            {
                sl.AddWorksheet(_config.WorksheetDesignElementProperties);
            }
            string[] h_table = { "BrareRio Id", "BrareRio Name", "Length [m]", "Revit Element Category", "Revit Element Id" };
            double[] h_widths = { _widths.BrarerioId, _widths.Text1, _widths.Number1, _widths.Text1, _widths.RevitId };
            sl.ClearCellContent();

            // initialize excel column widths
            for (int i = 0; i < h_table.Length; i++)
            {
                sl.SetColumnWidth(i + 1, h_widths[i]);
                sl.SetCellStyle(1, i + 1, styles.TableHeader);
                sl.SetCellValue(1, i + 1, h_table[i]);
            }

            // write data rows
            int row = 1;
            foreach (var memb in _results.DesignElementInfos)
            {
                DesignElement member = memb.Value;
                // Elements with an id of 0 or below are skipped and not counted.
                if (member.Id > 0)
                {
                    row++;
                    sl.SetCellValue(row, 1, member.Id);
                    sl.SetCellValue(row, 2, member.Title);
                    sl.SetCellValue(row, 3, member.Length);
                    sl.SetCellStyle(row, 3, styles.GeometricLength);
                    Element rvt_element = _document.GetElement(member.Guid);
                    if (rvt_element != null)
                    {
                        sl.SetCellValue(row, 4, rvt_element.Category?.Name ?? string.Empty);
                        sl.SetCellValue(row, 5, rvt_element.Id.IntegerValue);
                    }
                    else
                    {
                        // When the element's own Guid does not resolve, its associated members are
                        // tried: members that resolve contribute their ids, joined by commas, e.g.
                        // "101,205", and the category comes from the first one found.
                        string rvt_ids = string.Empty;
                        string category = string.Empty;
                        foreach (var guid in member.AssociatedMembers)
                        {
                            rvt_element = _document.GetElement(guid);
                            if (rvt_element != null)
                            {
                                // The id string is still empty only for the first resolved member,
                                // so this branch takes its category and the comma goes in front of
                                // every later id.
                                if (string.IsNullOrEmpty(rvt_ids))
                                {
                                    category = rvt_element.Category?.Name ?? string.Empty;
                                }
                                else
                                {
                                    rvt_ids += ",";
                                }
                                rvt_ids += rvt_element.Id;
                            }
                        }
                        sl.SetCellValue(row, 4, category);
                        sl.SetCellValue(row, 5, rvt_ids);
                    }
                }
            }
            _count.DesignElements = row - 1;
        }

        /// <summary>
        /// Writes one row per design-element result, adding the global X, Y, Z of the matching
        /// design section when the element and a section are found.
        /// </summary>
        private void ExportDesignElementResults(SLDocument sl, LocalStyles styles)
        {
            if (!sl.SelectWorksheet(_config.WorksheetDesignElementForces))
            {
                sl.AddWorksheet(_config.WorksheetDesignElementForces);
            }
            sl.ClearCellContent();
            
            string[] r_table = { "DSLN Id", "Load Case", "Location", "X [m]", "Y [m]", "Z [m]",
                                "N [kN]", "My [kNm]", "Mz [kNm]", "Vz [kN]", "Vy [kN]"};
            for (int i = 0; i < r_table.Length; i++)
            {
                sl.SetCellStyle(1, i + 1, styles.TableHeader);
                sl.SetCellValue(1, i + 1, r_table[i]);
            }

            // write data rows
            int row = 1;
            foreach (MemberResults ri in _results.DesignElementResults)
            {
                row++;
                sl.SetCellValue(row, 1, ri.StructuralId);
                sl.SetCellValue(row, 2, ri.LoadCaseId);
                sl.SetCellValue(row, 3, ri.Xi);

                DesignElement design_el = null;
                if (_results.DesignElementInfos.TryGetValue(ri.StructuralId, out design_el))
                {
                    // Takes the first section whose relative position is at least the result's
                    // position minus 0.0001; for sections at 0, 0.25 and 0.5 and a result at 0.5
                    // the threshold is 0.4999, which picks the 0.5 section.
                    DesignSections design_sec = design_el.Sections.FirstOrDefault(si => si.Xi >= ri.Xi - 0.0001);
                    if (design_sec != null)
                    {
                        sl.SetCellValue(row, 4, design_sec.Position.X);
                        sl.SetCellValue(row, 5, design_sec.Position.Y);
                        sl.SetCellValue(row, 6, design_sec.Position.Z);
                    }
                }

                sl.SetCellValue(row, 7, ri.N);
                sl.SetCellValue(row, 8, ri.My);
                sl.SetCellValue(row, 9, ri.Mz);
                sl.SetCellValue(row, 10, ri.Vz);
                sl.SetCellValue(row, 11, ri.Vy);
            }

            if (row > 1)
            {
                // The format starts at column 4 so the coordinates get two decimals as well as the
                // forces.
                sl.SetCellStyle(2, 4, row, 11, styles.ResultForces);
            }
        }

        /// <summary>
        /// Row counts of the property sheets, set by each Export...Information method and shown on
        /// the general sheet; kinds not exported keep 0.
        /// </summary>
        class MemberCount
        {
            public int Beams;
            public int Columns;
            public int Walls;
            public int DesignElements;
            public int Supports;
        }

        /// <summary>
        /// Column widths in Excel's width units, used for the property and load-case sheets.
        /// </summary>
        class ColumnWidths
        {
            public double RevitId = 12;
            public double BrarerioId = 12;
            public double Text1 = 20;
            public double Text2 = 25;
            public double Text3 = 30;
            public double Number1 = 12;
        }

        /// <summary>
        /// Styles created on one workbook for the header row and for the number cells of all
        /// sheets.
        /// </summary>
        class LocalStyles
        {
            public SLStyle TableHeader;
            public SLStyle ResultForces;
            public SLStyle SectionDimensions;
            public SLStyle GeometricLength;

            public LocalStyles(SLDocument sl)
            {
                // Light fill colour used as both foreground and background of the solid header
                // fill.
                System.Drawing.Color tableHeader = System.Drawing.Color.FromArgb(238, 236, 225);

                TableHeader = sl.CreateStyle();
                TableHeader.Fill.SetPattern(DocumentFormat.OpenXml.Spreadsheet.PatternValues.Solid, tableHeader, tableHeader);

                ResultForces = sl.CreateStyle();
                // Two decimals with thousands separators, so 12345.678 shows as 12,345.68; the
                // section and length styles use the same format.
                ResultForces.FormatCode = "#,##0.00";

                SectionDimensions = sl.CreateStyle();
                SectionDimensions.FormatCode = "#,##0.00";

                GeometricLength = sl.CreateStyle();
                GeometricLength.FormatCode = "#,##0.00";
            }
        }
    }
}
