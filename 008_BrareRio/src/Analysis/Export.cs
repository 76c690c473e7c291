/*
 * Exposes three Dynamo nodes that read analysis results from a *.cdb database through FileCdb and
 * AnalysisModel and relate them to elements of the active Revit document by UniqueId.
 * GetMemberForcesForEachLevel walks the non-template 3D views and groups column sets, framing
 * systems, walls and level elevations per view-level name. It then builds a string table holding
 * the axial force N at xi 0, 0.5 and 1 for each requested load case. GetSupportForcesForEachLevel
 * builds a similar table with one PZ column per load case for each structural member Guid.
 * ResultsToExcel reads the selected result kinds into an ExportAnalysisData and passes it to
 * ExportToExcelCmd, with the Revit document context pushed before the write and popped after it.
 * In both tables each inner list is one row, an empty list is a blank row, and the Guid is always
 * the last cell so rows can be traced back to Revit.
 */
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using RevitServices.Persistence;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.Data.Info;
using BrareRio.DB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Dynamo interface for the BrareRio Analysis & Design application.
    /// </summary>
    [IsVisibleInDynamoLibrary(true)]
    public static class Export
    {
        /// <summary>
        /// Get Member forces organized by level and view
        /// </summary>
        /// <param name="mainSystemPath">Full path to Main System (*.cdb)</param>
        /// <param name="loadcaseIds">List of load cases of interest</param>
        public static List<List<string>> GetMemberForcesForEachLevel(string mainSystemPath, List<int> loadcaseIds)
        {
            // License initialisation runs before the database is opened or any Revit data is
            // touched.
            LicenseHandler.InitLicense();

            // Stays empty when the database cannot be opened or when neither column nor wall
            // results exist; in those cases callers get no header either.
            List<List<string>> results = new List<List<string>>();

            try
            {
                // The AnalysisModel is built from cdb_file.Index, so all result reading has to
                // stay inside this using block, before the file is disposed.
                using (FileCdb cdb_file = new FileCdb())
                {
                    // Any open status other than CdbError.None skips everything and returns the
                    // empty table without raising an error.
                    if (cdb_file.open(mainSystemPath) == CdbError.None)
                    {
                        using (AnalysisModel data_model = new AnalysisModel(cdb_file.Index))
                        {
                            // Results for all requested load cases are fetched once, up front, and
                            // are later filtered per Revit element by Guid. StartMiddleEnd is what
                            // lets the loops below find rows at Xi 0.0, 0.5 and 1.0.
                            List<ColumnResults> column_results = data_model.Result.GetColumnResults(loadcaseIds, Locations.StartMiddleEnd);
                            List<WallResultants> wall_results = data_model.Result.GetWallResultants(loadcaseIds, Locations.StartMiddleEnd);

                            // If neither list has results, no header rows or level sections are
                            // written.
                            if (column_results.Count > 0 || wall_results.Count > 0)
                            {
                                Dictionary<string, Element> id_element_dict = new Dictionary<string, Element>();

                                // The current Revit document open in the Dynamo session; it is
                                // used for view collection, element lookups and the main system
                                // path.
                                Document document = DocumentManager.Instance.CurrentDBDocument;

                                // Only non-template 3D views are candidates; each one is inspected
                                // for a view-level name below.
                                List<View3D> views_3d = new FilteredElementCollector(document)
                                    .OfClass(typeof(View3D))
                                    .Cast<View3D>()
                                    .Where(v3 => !v3.IsTemplate)
                                    .ToList();

                                // Key is the view-level name read from the view, value is the
                                // database name or its fallback. Entries are added in step with
                                // dict_level_elevation and corr_revit_elements, and the output
                                // loop pairs them through a running index.
                                Dictionary<string, string> dict_view_level_search = new Dictionary<string, string>();
                                // One joined elevation string per accepted view, in the same order
                                // as the other per-view lists.
                                List<string> dict_level_elevation = new List<string>();
                                List<View3D> sorted_views = new List<View3D>();
                                // Per accepted view, the elements whose UniqueId is matched
                                // against result Guids: column sets, framing systems and the walls
                                // themselves.
                                List<List<Element>> corr_revit_elements = new List<List<Element>>();

                                // The fallback database name is the preview file name without
                                // extension plus "_subsystems". For example, a path ending in
                                // "Model.cdb" gives "Model_subsystems".
                                string path = @"" + BrareRio.Application.Instance.MainSystemPathNamePreview(document);
                                string substructure_path = Path.GetFileNameWithoutExtension(path) + "_subsystems";

                                foreach (View3D v3 in views_3d)
                                {
                                    List<Element> corr_elements = new List<Element>();

                                    List<string> level_elevation = new List<string>();

                                    // The return value is ignored; a missing or blank view-level
                                    // name simply causes the view to be skipped at the check
                                    // below.
                                    DBUtils.Parameters.readParameter(v3, SharedParameter.Parameter.ID_RVT_RTF_Name, out string _view_level);
                                    bool had_db = DBUtils.Parameters.readParameter(v3, SharedParameter.Parameter.ID_ANA_DATABASE_NAME, out string database);

                                    // The fallback applies both when the parameter is absent and
                                    // when it holds only whitespace.
                                    if (!had_db || string.IsNullOrWhiteSpace(database))
                                    {
                                        database = substructure_path;
                                    }

                                    if (!string.IsNullOrWhiteSpace(_view_level))
                                    {
                                        // Only the first view found for a given level name is
                                        // used. Later views with the same name contribute neither
                                        // elements nor elevations.
                                        if (!dict_view_level_search.ContainsKey(_view_level))
                                        {
                                            sorted_views.Add(v3);

                                            dict_view_level_search.Add(_view_level, database);

                                            // get all Columns and Beams in current view
                                            ElementCategoryFilter columns = new ElementCategoryFilter(BuiltInCategory.OST_Columns);

                                            // A view-scoped collector returns only elements
                                            // visible in v3. A fresh collector is built for each
                                            // category because WherePasses narrows the collector
                                            // in place, so reusing one would intersect the
                                            // category filters.
                                            var collector = new FilteredElementCollector(document, v3.Id).WhereElementIsNotElementType();

                                            IList<Element> bol = collector.WherePasses(columns).ToElements();

                                            foreach (Element element in bol)
                                            {
                                                // Each column contributes the first of its dependent
                                                // elements in the structural column-set category,
                                                // not the column itself. Columns without such a
                                                // dependent element are left out of the table.
                                                IList<ElementId> elementIds = element.GetDependentElements(new ElementCategoryFilter(BuiltInCategory.OST_StructuralColumnSets));

                                                if (elementIds.Count > 0)
                                                {
                                                    corr_elements.Add(document.GetElement(elementIds.First()));
                                                }
                                            }

                                            ElementCategoryFilter beams = new ElementCategoryFilter(BuiltInCategory.OST_StructuralFraming);

                                            // Recreated for the same reason as the column
                                            // collector: the earlier category filter must not
                                            // carry over.
                                            collector = new FilteredElementCollector(document, v3.Id).WhereElementIsNotElementType();

                                            IList<Element> bool2 = collector.WherePasses(beams).ToElements();

                                            foreach (Element element in bool2)
                                            {
                                                // Framing members are handled like columns: the
                                                // first dependent element in the framing-system
                                                // category is kept, and members without one are
                                                // dropped.
                                                IList<ElementId> framings = element.GetDependentElements(new ElementCategoryFilter(BuiltInCategory.OST_StructuralFramingSystem));

                                                if (framings.Count > 0)
                                                {
                                                    corr_elements.Add(document.GetElement(framings.First()));
                                                }
                                            }

                                            ElementCategoryFilter walls = new ElementCategoryFilter(BuiltInCategory.OST_Walls);

                                            collector = new FilteredElementCollector(document, v3.Id).WhereElementIsNotElementType();

                                            // Walls are listed themselves: their resultants carry
                                            // the wall's own UniqueId as Guid.
                                            corr_elements.AddRange(collector.WherePasses(walls).ToElements());

                                            // Level elements visible in the view supply the
                                            // elevation text shown in the level heading.
                                            ElementCategoryFilter levels = new ElementCategoryFilter(BuiltInCategory.OST_Levels);

                                            collector = new FilteredElementCollector(document, v3.Id).WhereElementIsNotElementType();

                                            IList<Element> level_collector = collector.WherePasses(levels).ToElements();

                                            foreach (Element level in level_collector)
                                            {
                                                // The parameter is looked up by its display name,
                                                // and only the first match is used. AsValueString
                                                // formats the value using the document's unit
                                                // settings, and levels without the parameter add
                                                // nothing.
                                                IList<Parameter> parameters = level.GetParameters("Elevation at Top");

                                                if (parameters.Count > 0)
                                                {
                                                    level_elevation.Add(parameters.First().AsValueString());
                                                }
                                            }

                                            // Several levels are joined with ", ", so elevations
                                            // 3000 and 6000 become "3000, 6000". A view without
                                            // levels adds an empty string, which keeps the list
                                            // aligned with the views.
                                            dict_level_elevation.Add(string.Join(", ", level_elevation));
                                            corr_revit_elements.Add(corr_elements);
                                        }
                                    }
                                }

                                // Explanatory header rows; the text sits in the first and fifth
                                // cells so it lines up with the data table below.
                                results.Add(new List<string> { "Export member forces from main system", "", "", "", "The results are given with relative position from xi[0,1]" });
                                results.Add(new List<string> { "", "", "", "", "xi = 0.0 starts at the bottom and goes to the top xi = 1.0 for each member" });
                                results.Add(new List<string> { });

                                // Indexes dict_level_elevation and corr_revit_elements in step
                                // with the dictionary entries, since all three received exactly
                                // one item per accepted view.
                                int level_index = 0;
                                foreach (KeyValuePair<string, string> kvp in dict_view_level_search)
                                {
                                    // Stays blank if no elevation entry exists at this index.
                                    string elevation = "";
                                    // Level elevations are collected per view, one entry each; a
                                    // view with several level elements lists all their elevations,
                                    // and a view without any leaves the elevation cell blank.
                                    if (level_index < dict_level_elevation.Count)
                                    {
                                        elevation = dict_level_elevation[level_index];
                                    }

                                    // kvp.Key is the view-level name taken from the view
                                    // parameter.
                                    results.Add(new List<string> { "Level Elevation: ", elevation, "", "Structural Members in View " + kvp.Key });
                                    results.Add(new List<string> { });

                                    // Load cases are read again for every level section and keyed
                                    // by Id; a repeated Id in the database would make ToDictionary
                                    // throw.
                                    Dictionary<int, LoadCase> lc_data = data_model.Result.GetLoadCases().ToDictionary(lc => lc.Id);

                                    // Maps a load case Id to its block position among the load
                                    // cases found, which is the first index into sort_result.
                                    Dictionary<int, int> loadcase_index = new Dictionary<int, int> { };

                                    // The title row starts with three empty cells so that load
                                    // case titles sit above the force columns, after Type, Name
                                    // and Id.
                                    results.Add(new List<string> { "", "", "" });

                                    int l_idx = 0;
                                    // create table header in sequence given by loadcases
                                    foreach (int lc_id in loadcaseIds)
                                    {
                                        // Ids missing from the database get no title and no index,
                                        // so their results are never placed. A repeated Id in
                                        // loadcaseIds makes Add throw, which surfaces as the
                                        // wrapped ArgumentException. For example, ids [3, 7] that
                                        // both exist map to 3→0 and 7→1.
                                        if (lc_data.TryGetValue(lc_id, out LoadCase lcase))
                                        {
                                            loadcase_index.Add(lc_id, l_idx);

                                            // The title reads Action(Id):Name, and the two empty
                                            // cells after it make each title span its three xi
                                            // columns.
                                            results.Last().Add(lcase.Action + "(" + lcase.Id + "):" + lcase.Name);
                                            results.Last().AddRange(new List<string> { "", "" });
                                            l_idx++;
                                        }
                                    }

                                    results.Add(new List<string> { "Type", "Name", "Id" });

                                    // Three headers are written per requested Id, including Ids
                                    // not found in the database. The xi value is built by
                                    // concatenating a double, so 0.5 is written using the current
                                    // culture's decimal separator.
                                    foreach (int lc_id in loadcaseIds)
                                    {
                                        for (int i = 0; i < 3; i++)
                                        {
                                            results.Last().Add(@"PZ(xi=" + (i * 0.5) + ") [kN]");
                                        }
                                    }
                                    // The trailing Guid column receives each element's UniqueId.
                                    results.Last().Add("Guid");

                                    // First pass: only elements with column results produce rows.
                                    // Wall rows are written in the second pass below.
                                    foreach (Element revit_member in corr_revit_elements[level_index])
                                    {
                                        // Rows are indexed by load case position li and columns by
                                        // xi position 0, 1, 2. Cells that never receive a value
                                        // stay null and are still appended, which keeps later
                                        // columns aligned.
                                        string[,] sort_result = new string[loadcaseIds.Count, 3];
                                        List<string> line = new List<string> { };

                                        // A deferred query, evaluated again by both Count() and
                                        // the foreach below.
                                        var has_results = column_results.Where(c => c.Guid.Equals(revit_member.UniqueId));

                                        if (has_results.Count() > 0)
                                        {
                                            bool has_corr_type = false;
                                            // When the type cannot be resolved, the placeholder
                                            // cells below are written instead.
                                            Element element_type = document.GetElement(revit_member.GetTypeId());
                                            // Type information
                                            if (element_type != null)
                                            {
                                                // The category cell comes from the element owning
                                                // the "Category" parameter, which is the type
                                                // element itself.
                                                Parameter type_info = element_type.LookupParameter("Category");
                                                line.Add(type_info.Element.Category.Name);
                                                line.Add(revit_member.Name);
                                                line.Add(revit_member.Id + "");
                                                has_corr_type = true;
                                            }

                                            // Placeholders keep the Type, Name and Id columns
                                            // filled, so force columns do not shift.
                                            if (!has_corr_type)
                                            {
                                                line.Add("Type");
                                                line.Add("Name");
                                                line.Add("Id");
                                            }

                                            foreach (ColumnResults colRes in has_results)
                                            {
                                                // Positions are compared by exact equality, so
                                                // results at any xi other than 0.0, 0.5 or 1.0 are
                                                // ignored. Values use invariant "0.00" formatting;
                                                // for example, -1234.567 becomes "-1234.57".
                                                if (colRes.Xi.Equals(0.0))
                                                {
                                                    if (loadcase_index.TryGetValue(colRes.LoadCaseId, out int li))
                                                    {
                                                        sort_result[li, 0] = colRes.N.ToString("0.00", CultureInfo.InvariantCulture);
                                                    }
                                                }
                                                if (colRes.Xi.Equals(0.5))
                                                {
                                                    if (loadcase_index.TryGetValue(colRes.LoadCaseId, out int li))
                                                    {
                                                        sort_result[li, 1] = colRes.N.ToString("0.00", CultureInfo.InvariantCulture);
                                                    }
                                                }
                                                if (colRes.Xi.Equals(1.0))
                                                {
                                                    if (loadcase_index.TryGetValue(colRes.LoadCaseId, out int li))
                                                    {
                                                        sort_result[li, 2] = colRes.N.ToString("0.00", CultureInfo.InvariantCulture);
                                                    }
                                                }
                                            }

                                            // Cells are flattened load case by load case: lc0 xi0,
                                            // xi0.5, xi1, then lc1 and so on, matching the header
                                            // order.
                                            for (int i = 0; i < loadcaseIds.Count; i++)
                                            {
                                                for (int j = 0; j < 3; j++)
                                                {
                                                    line.Add(sort_result[i, j]);
                                                }
                                            }

                                            // pump Guid into output for back referencing
                                            line.Add(revit_member.UniqueId);

                                            // Write the data into the csv table
                                            results.Add(line);
                                        }
                                    }

                                    // Second pass over the same elements, this time for wall
                                    // resultants, so within a level all wall rows follow all
                                    // column rows.
                                    foreach (Element revit_member in corr_revit_elements[level_index])
                                    {
                                        string[,] wall_sort_result = new string[loadcaseIds.Count, 3];
                                        List<string> wall_line = new List<string> { };

                                        // Walls were added to corr_revit_elements directly, so
                                        // their UniqueId is compared with the resultant Guid.
                                        var has_wall_results = wall_results.Where(w => w.Guid.Equals(revit_member.UniqueId));

                                        if (has_wall_results.Count() > 0)
                                        {
                                            bool has_corr_type = false;
                                            Element element_type = document.GetElement(revit_member.GetTypeId());
                                            // Type information
                                            if (element_type != null)
                                            {
                                                Parameter type_info = element_type.LookupParameter("Category");
                                                wall_line.Add(type_info.Element.Category.Name);
                                                wall_line.Add(revit_member.Name);
                                                wall_line.Add(revit_member.Id + "");
                                                has_corr_type = true;
                                            }

                                            if (!has_corr_type)
                                            {
                                                wall_line.Add("Type");
                                                wall_line.Add("Name");
                                                wall_line.Add("Id");
                                            }

                                            foreach (WallResultants wallRes in has_wall_results)
                                            {
                                                // The load case position is resolved before the xi
                                                // dispatch; resultants for Ids not found in the
                                                // database are dropped.
                                                if (loadcase_index.TryGetValue(wallRes.LoadCaseId, out int li))
                                                {
                                                    string value = wallRes.N.ToString("0.00", CultureInfo.InvariantCulture);

                                                    if (wallRes.Xi.Equals(0.0))
                                                    {
                                                        wall_sort_result[li, 0] = value;
                                                    }
                                                    else if (wallRes.Xi.Equals(0.5))
                                                    {
                                                        wall_sort_result[li, 1] = value;
                                                    }
                                                    else if (wallRes.Xi.Equals(1.0))
                                                    {
                                                        wall_sort_result[li, 2] = value;
                                                    }
                                                }
                                            }

                                            // Same flattening order as the column rows, so wall
                                            // cells fall under the same headers.
                                            for (int i = 0; i < loadcaseIds.Count; i++)
                                            {
                                                for (int j = 0; j < 3; j++)
                                                {
                                                    wall_line.Add(wall_sort_result[i, j]);
                                                }
                                            }

                                            // pump Guid into output for back referencing
                                            wall_line.Add(revit_member.UniqueId);

                                            results.Add(wall_line);
                                        }
                                    }
                                    // The index advances only after both passes, keeping the
                                    // per-view lists in step with the next dictionary entry; the
                                    // blank row separates level sections.
                                    level_index++;
                                    results.Add(new List<string> { });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including Revit API and database errors, is rethrown as
                // ArgumentException whose message carries the full text and stack trace of the
                // original exception.
                throw new ArgumentException(string.Format("Failure: {0}", ex.ToString()));
            }
            return results;
        }

        /// <summary>
        /// Get Support forces organized by level
        /// </summary>
        /// <param name="subSystemPath">Full path to sub system (*.cdb)</param>
        /// <param name="loadcaseIds">List of load cases of interest</param>
        public static List<List<string>> GetSupportForcesForEachLevel(string subSystemPath, List<int> loadcaseIds)
        {
            // License initialisation precedes any database access, as in the member-force export.
            LicenseHandler.InitLicense();

            // Stays empty when the sub system cannot be opened or has no support forces for the
            // requested load cases.
            List<List<string>> results = new List<List<string>>();

            try
            {
                using (FileCdb cdb_file = new FileCdb())
                {
                    if (cdb_file.open(subSystemPath) == CdbError.None)
                    {
                        using (AnalysisModel data_model = new AnalysisModel(cdb_file.Index))
                        {
                            // Only normal-force support results (ForceType.N) are read, for the
                            // requested load cases.
                            var support_forces = data_model.Result.GetSupportForces(loadcaseIds, ForceType.N);

                            // Grouping by Guid gives one dictionary entry per supported element.
                            // Only the keys are used afterwards, to resolve Revit elements.
                            Dictionary<string, IGrouping<string, SupportForce>> element_results = support_forces
                                                                                                .GroupBy(r => r.Guid)
                                                                                                .ToDictionary(d => d.Key);

                            // Without support forces, no header or rows are written at all.
                            if (support_forces.Count > 0)
                            {
                                Dictionary<string, Element> id_element_dict = new Dictionary<string, Element>();

                                Document document = DocumentManager.Instance.CurrentDBDocument;

                                foreach (KeyValuePair<string, IGrouping<string, SupportForce>> r in element_results)
                                {
                                    // The Guid is passed to GetElement as a UniqueId. If no such
                                    // element exists, the stored value is null.
                                    Element revit_support = document.GetElement(r.Key);
                                    if (!id_element_dict.ContainsKey(r.Key))
                                    {
                                        id_element_dict.Add(r.Key, revit_support);
                                    }
                                }

                                // A single header row names the database path instead of level
                                // sections.
                                results.Add(new List<string> { "Level", "", "", "Database Path: " + subSystemPath });
                                results.Add(new List<string> { });

                                // Load cases keyed by Id; used only to title and position the
                                // requested Ids.
                                Dictionary<int, LoadCase> lc_data = data_model.Result.GetLoadCases().ToDictionary(lc => lc.Id);

                                Dictionary<int, int> loadcase_index = new Dictionary<int, int> { };

                                // Three empty cells align the load case titles above the PZ
                                // columns that follow Type, Name and Id.
                                results.Add(new List<string> { "", "", "" });

                                int l_idx = 0;
                                // create table header in sequence given by loadcases
                                foreach (int lc_id in loadcaseIds)
                                {
                                    // Unlike the member table, each title occupies one cell,
                                    // because there is one PZ column per load case. Ids not in the
                                    // database are skipped, and repeated Ids throw on Add.
                                    if (lc_data.TryGetValue(lc_id, out LoadCase lcase))
                                    {
                                        loadcase_index.Add(lc_id, l_idx);

                                        results.Last().Add(lcase.Action + "(" + lcase.Id + "):" + lcase.Name);
                                        l_idx++;
                                    }
                                }

                                results.Add(new List<string> { "Type", "Name", "Id" });

                                // One PZ header is written per requested Id, including Ids that
                                // were not found, so the header can be wider than the number of
                                // titles.
                                foreach (int lc_id in loadcaseIds)
                                {
                                    results.Last().Add("PZ [kN]");
                                }

                                results.Last().Add("Guid");

                                Dictionary<string, List<StructuralMember>> revit_members = new Dictionary<string, List<StructuralMember>>();

                                // Rows are driven by structural members with a non-empty Guid, one
                                // row per distinct Guid. A member without support forces still
                                // gets a row with empty force cells, while a support Guid without
                                // a member gets no row.
                                var structural_members = data_model.Data.GetStructuralMemberInfos().Where(stm => stm.Guid.Length > 0).GroupBy(stm => stm.Guid);

                                foreach (IGrouping<string, StructuralMember> member in structural_members)
                                {
                                    // Support forces are queried again for every member and
                                    // filtered to this member's Guid.
                                    var support_result = data_model.Result.GetSupportForces(loadcaseIds, ForceType.N).Where(s => s.Guid == member.Key);

                                    // Sized by the requested Id count and indexed by load case
                                    // position li. Unfilled entries stay null but are still
                                    // written, keeping columns aligned.
                                    string[] sort_result = new string[loadcaseIds.Count];

                                    List<string> line = new List<string>();

                                    bool has_corr_type = false;

                                    // Only Guids that had support forces are in id_element_dict;
                                    // other members fall through to the placeholder cells.
                                    if (id_element_dict.TryGetValue(member.Key, out Element revit_row))
                                    {
                                        Element element_type = document.GetElement(revit_row.GetTypeId());
                                        // Type information
                                        if (element_type != null)
                                        {
                                            Parameter type_info = element_type.LookupParameter("Category");
                                            line.Add(type_info.Element.Category.Name);
                                            line.Add(revit_row.Name);
                                            line.Add(revit_row.Id + "");
                                            has_corr_type = true;
                                        }
                                    }

                                    // Placeholders keep the Type, Name and Id columns filled when
                                    // no Revit type information is available.
                                    if (!has_corr_type)
                                    {
                                        line.Add("Type");
                                        line.Add("Name");
                                        line.Add("Id");
                                    }

                                    // If several results share a load case for this Guid, the last
                                    // one enumerated overwrites the earlier values.
                                    foreach (SupportForce colRes in support_result)
                                    {
                                        if (loadcase_index.TryGetValue(colRes.LoadCaseId, out int li))
                                        {
                                            // PZ is written with invariant "0.00" formatting, so
                                            // the decimal separator is always a dot.
                                            sort_result[li] = colRes.PZ.ToString("0.00", CultureInfo.InvariantCulture);
                                        }
                                    }

                                    foreach (string sor in sort_result)
                                    {
                                        line.Add(sor);
                                    }

                                    // pump Guid into output for back referencing
                                    line.Add(member.Key);

                                    // Write the data into the csv table
                                    results.Add(line);
                                }

                                // A trailing blank row ends the table.
                                results.Add(new List<string> { });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(string.Format("Failure: {0}", ex.ToString()));
            }

            return results;
        }

        /// <summary>
        /// Exports the internal forces of the bar members and column 
        /// and support forces of a sSstem (*.cdb) to an excel file.
        /// </summary>
        /// <param name="dataBasePath">full path to sSystem</param>
        /// <param name="pathToExcelFile">Full path to excel output file</param>
        /// <param name="columns">true: include columns in export</param>
        /// <param name="beams">true: include beams in export</param>
        /// <param name="walls">true: include walls in export</param>
        /// <param name="supports">true: include supports in export</param>
        /// <param name="allBrareRioLoadcases">true: export linear load cases only</param>
        [IsVisibleInDynamoLibrary(true)]
        public static void ResultsToExcel(
            string dataBasePath, 
            string pathToExcelFile, 
            bool columns = true,
            bool beams = true,
            bool walls = true,
            bool supports = true,
            bool allBrareRioLoadcases = true)
        {
            // The license is initialised before the document context is pushed and the database is
            // read.
            LicenseHandler.InitLicense();

            Document document = DocumentManager.Instance.CurrentDBDocument;

            // The document context stays pushed through the read and the Excel write, and is
            // popped only after WriteExcelExport returns.
            BrareRio.Application.Instance.pushRevitDocumentContext(document);

            ExportToExcelCmd excelExport = new ExportToExcelCmd();

            ExportToExcelDlgData data = new ExportToExcelDlgData();
            // The analysis name is the database file name without its extension; for example,
            // "Sub1.cdb" gives "Sub1".
            data.AnalysisName = Path.GetFileNameWithoutExtension(dataBasePath);
            data.ExportColumnEndForces = columns;
            data.ExportBeamEndForces = beams;
            data.ExportWallForces = walls;
            data.ExportSupportForces = supports;
            // The two filter flags are set as complements: true exports linear load cases only,
            // false exports all load cases.
            data.FilterAllLoadCases = !allBrareRioLoadcases;
            data.FilterLinearLoadCases = allBrareRioLoadcases;

            // The check is case-sensitive, so "out.XLSX" becomes "out.XLSX.xlsx", while "out"
            // becomes "out.xlsx".
            if (!pathToExcelFile.EndsWith(".xlsx"))
            {
                pathToExcelFile += ".xlsx";
            }

            data.PathExcelFile = pathToExcelFile;

            // Carries the document, the database path, the selected result lists and the read time
            // to the Excel writer.
            ExportAnalysisData analysis_data = new ExportAnalysisData();

            analysis_data.document = document;
            analysis_data.cdb_path = dataBasePath;

            // read results from CDB
            var stopWatch = Stopwatch.StartNew();

            using (FileCdb cdb_file = new FileCdb())
            {
                // If the open fails, none of the result fields of analysis_data are assigned here,
                // and the export still proceeds with what it holds.
                if (cdb_file.open(dataBasePath) == CdbError.None)
                {
                    using (AnalysisModel data_model = new AnalysisModel(cdb_file.Index))
                    {
                        AnalysisResultReader resultReader = data_model.Result;
                        AnalysisDataReader dataReader = data_model.Data;

                        // collect results of linear loadcases
                        var lcs = resultReader.GetLoadCases();

                        // When FilterLinearLoadCases is set, only load cases of type Linear are
                        // kept.
                        if (data.FilterLinearLoadCases)
                        {
                            lcs = lcs.Where(lc => lc.Type == LoadCase.TypeEnum.Linear).ToList();
                        }

                        // A deferred projection over lcs, enumerated separately by each result
                        // query below.
                        var loadcaseIds = lcs.Select(lc => lc.Id);

                        if (data.ExportBeamEndForces)
                        {
                            // Beam results are limited to Guids listed in the beam infos, read at
                            // start and end only, and sorted by Guid for the writer.
                            analysis_data.beam_results = resultReader
                                .GetBeamResults(loadcaseIds, dataReader.GetBeamInfos().Select(b => b.Guid).ToList(), Locations.StartEnd)
                                .OrderBy(ri => ri.Guid)
                                .ToList();
                        }

                        if (data.ExportColumnEndForces)
                        {
                            // Column results follow the same pattern, using the column-info Guids
                            // and start/end positions.
                            analysis_data.column_results = resultReader
                                .GetColumnResults(loadcaseIds, dataReader.GetColumnInfos().Select(c => c.Guid).ToList(), Locations.StartEnd)
                                .OrderBy(ri => ri.Guid)
                                .ToList();
                        }

                        if (data.ExportWallForces)
                        {
                            // Wall results use the wall-info Guids and Locations.Resultants rather
                            // than start/end positions.
                            analysis_data.wall_results = resultReader
                                .GetWallResultants(loadcaseIds, dataReader.GetWallInfos().Select(w => w.Guid).ToList(), Locations.Resultants)
                                .OrderBy(ri => ri.Guid)
                                .ToList();
                        }

                        if (data.ExportSupportForces)
                        {
                            // Support forces are not restricted by a Guid list; they cover every
                            // support with N results for the chosen load cases.
                            analysis_data.supp_forces = resultReader
                                .GetSupportForces(loadcaseIds, ForceType.N)
                                .OrderBy(ri => ri.Guid)
                                .ToList();
                        }
                    }
                }
            }

            stopWatch.Stop();

            // Stored as a string of whole milliseconds.
            analysis_data.time_needed_cdb_read = stopWatch.ElapsedMilliseconds.ToString();

            // fill excel_export
            string error = "";

            // The writer reports failure through the out error string rather than an exception.
            excelExport.WriteExcelExport(data, analysis_data, out error);

            // The context is popped before the error check, so a reported writer error is raised
            // only after the push has been undone.
            BrareRio.Application.Instance.popRevitDocumentContext();

            if (error.Length > 0)
            {
                // Any non-empty error text from the writer is raised as ArgumentException.
                throw new ArgumentException(error);
            }
        }
    }
}
