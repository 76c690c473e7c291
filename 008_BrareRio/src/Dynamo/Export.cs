/*
 * Reads analysis results from a result database and turns them into outputs for Dynamo, matched to
 * elements of the current Revit document by GUID. The two level-based exports each open the
 * database, read results for the requested load cases, and build a nested list of strings. That
 * list has title rows, a load-case header row, a column-label row and one row per matched member.
 * The member export groups Revit elements by 3D view and reports three positions along each
 * member. The support export reports one value per load case for each structural member. The Excel
 * export only fills a settings object and hands reading and writing to the library exporter,
 * inside a pushed and popped Revit document context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
// show up at a list -> for python


using Autodesk.DesignScript.Runtime;
using IList = System.Collections.IList;


// Revit
using RevitServices.Persistence;
using RevitServices.Transactions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;

// BrareRio
using BrareRio.DB;
using BrareRio.Analysis;
using BrareRio.Analysis.Data;
using BrareRio.DBUtils;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.Dynamo
{
    /// <summary>
    /// Static entry points shown as Dynamo nodes; the methods share no state, and each call opens
    /// its own database and reads the active Revit document.
    /// </summary>
    [IsVisibleInDynamoLibrary(true)]
    public static class Export
    {
        #region Member forces for each level (old)
        /**
         * Export member forces to a nested List, which can be visualized in dynamo,
         * e.g. with the Dynamo package "Data Shapes" for a flat version of the list.
         * @param mainSystemPath
         *      Path of the analysis model
         * @param loadcaseIds
         *      List of loadcase ids that should be extracted
         * @return Nested list of results
         * */
        public static List<List<string>> GetMemberForcesForEachLevel(
            string mainSystemPath, List<int> loadcaseIds)
        {
            // Called before any database access, so that the library's license is set up before
            // the file is opened or read.
            LicenseHandler.InitLicense();

            // variables
            List<List<string>> outputData = new List<List<string>>();

            // Every failure inside, including Revit API errors, is caught below and rethrown as
            // ArgumentException, so a caller never gets a partial list.
            try
            {


                // The file handle is disposed at the end of the block. If open does not return
                // Success, no rows are added and the method returns an empty list.
                using (FileCdb fileCdb = new FileCdb())
                {

                    // open the file and read
                    if (fileCdb.open(mainSystemPath) ==
                        CdbError.Success)
                    {
                        // The model is built from the open file's index, so it must be used and
                        // disposed inside the FileCdb block.
                        using (AnalysisModel model = new AnalysisModel(fileCdb.Index))
                        {

                            // column results and wall resultants
                            List<ColumnResults> cr_results = model.Result.GetColumnResults((IEnumerable<int>)loadcaseIds, Locations.Both);
                            // Both result sets use the same load case list and Locations.Both, so
                            // they can be matched against the same members and load case columns
                            // later.
                            List<WallResultants> wr_results = model.Result.GetWallResultants((IEnumerable<int>)loadcaseIds, Locations.Both);

                            // If neither columns nor walls have results, no header rows are
                            // written and the returned list stays empty.
                            if (cr_results.Count > 0 || wr_results.Count > 0)
                            {
                                Dictionary<string, Element> guidToRevitElementDictionary = new Dictionary<string, Element>();
                                // The Revit side of the match comes from the document that Dynamo
                                // currently has active.
                                Document doc = DocumentManager.Instance.CurrentDBDocument;

                                // for each 3D-view, we have a BrareRio-level
                                List<View3D> structural_views = new FilteredElementCollector(doc)
                                    .OfClass(typeof(View3D))
                                    .Cast<View3D>()
                                    .Where(v3 => !v3.IsTemplate)
                                    .ToList();
                                // Maps the view's subsystem name to its subsystem path. The key is
                                // used to skip later views with the same name, and it is printed
                                // as the level heading in the output loop.
                                Dictionary<string, string> levelViewMapping = new Dictionary<string, string>();

                                // lists for output
                                List<string> levelElevations_str = new List<string>();
                                // These three lists are appended in the same branch as the
                                // mapping, so index i in each refers to the i-th mapped view.
                                List<View3D> allRevitStructuralViews = new List<View3D>();
                                List<List<Element>> allStructuralRevitMembersPerLevelView = new List<List<Element>>();
                                // Only the file name of this path is used, to build the fallback
                                // subsystem name for views that have no path parameter.
                                string pathToResFile = Application.Instance.MainSystemPathNamePreview(doc);
                                string filename_without_ext = Path.GetFileNameWithoutExtension(pathToResFile);
                                // For example, a preview path ending in "model.cdb" gives
                                // "model_subsystems".
                                string mainSubSystemName = filename_without_ext + "_subsystems";
                                // Views with a blank subsystem name, or with a name already seen,
                                // add nothing to any of the lists.
                                foreach (View3D v3 in structural_views)
                                {
                                    // lists for output
                                    List<Element> structural_members = new List<Element>();
                                    List<string> levelElevations = new List<string>();

                                    // get data from level
                                    string viewLevelAttributeReadSuccess;
                                    // Despite the variable's name, this holds the text of the
                                    // view's subsystem name parameter, not a success flag.
                                    Parameters.readParameter(v3, SharedParameter.Parameter.BrareRio_SubsystemName, out viewLevelAttributeReadSuccess);

                                    string revitToSofistLevel;
                                    bool success;
                                    // The path parameter is read as text; the returned bool says
                                    // whether the read worked.
                                    success = Parameters.readParameter(v3, SharedParameter.Parameter.BrareRio_SubsystemPath, out revitToSofistLevel);
                                    // A failed read and a blank value are treated alike and fall
                                    // back to the main subsystem name built above.
                                    if (!success || String.IsNullOrWhiteSpace(revitToSofistLevel))
                                    {
                                        revitToSofistLevel = mainSubSystemName;
                                    }
                                    // The first view with a given subsystem name wins, so later
                                    // views with the same name are ignored completely.
                                    if (!String.IsNullOrWhiteSpace(viewLevelAttributeReadSuccess) && !levelViewMapping.ContainsKey(viewLevelAttributeReadSuccess))
                                    {
                                        // only include view3D as key if wasn't yet added
                                        allRevitStructuralViews.Add(v3);
                                        levelViewMapping.Add(viewLevelAttributeReadSuccess, revitToSofistLevel);
                                        // The collector is limited to elements visible in this
                                        // view (v3.Id), and element types are left out.
                                        ElementCategoryFilter floorGenericCatFilter = new ElementCategoryFilter((BuiltInCategory)(-2009636));
                                        FilteredElementCollector floors = new FilteredElementCollector(doc, v3.Id)
                                            .WhereElementIsNotElementType();
                                        IList<Element> viewFloors = floors.WherePasses(floorGenericCatFilter)
                                            .ToElements();
                                        foreach (Element floor in viewFloors)
                                        {
                                            // Of each element's dependents, only structural
                                            // columns are kept, and only the first one is added as
                                            // a member of this view.
                                            IList<ElementId> dependentFloors = floor.GetDependentElements(new ElementCategoryFilter(BuiltInCategory.OST_StructuralColumns));
                                            if (dependentFloors.Count > 0)
                                            {
                                                structural_members.Add(doc.GetElement(dependentFloors.First()));
                                            }
                                        }
                                        // The same pattern runs again with a second category
                                        // filter; the collector variable is reused for the new
                                        // query.
                                        ElementCategoryFilter wallGenericCatFilter = new ElementCategoryFilter((BuiltInCategory)(-2009640));
                                        floors = new FilteredElementCollector(doc, v3.Id)
                                            .WhereElementIsNotElementType();
                                        IList<Element> viewWalls = floors.WherePasses(wallGenericCatFilter)
                                            .ToElements();
                                        foreach (Element wall in viewWalls)
                                        {
                                            // Here only dependents in the Walls category count,
                                            // and again only the first dependent per element is
                                            // taken.
                                            IList<ElementId> dependentWalls = wall.GetDependentElements(new ElementCategoryFilter(BuiltInCategory.OST_Walls));
                                            if (dependentWalls.Count > 0)
                                            {
                                                structural_members.Add(doc.GetElement(dependentWalls.First()));
                                            }
                                        }
                                        // Floors visible in this view supply the elevation text
                                        // written in the level heading.
                                        ElementCategoryFilter levelFilter = new ElementCategoryFilter(BuiltInCategory.OST_Floors);
                                        floors = new FilteredElementCollector(doc, v3.Id)
                                            .WhereElementIsNotElementType();
                                        IList<Element> viewLevel = floors.WherePasses(levelFilter)
                                            .ToElements();
                                        // If no floor in the view has the parameter, the heading
                                        // shows an empty elevation.
                                        string levelElevation = "";
                                        foreach (Element level in viewLevel)
                                        {
                                            // Exactly one elevation is added for this view, taken
                                            // from the first element that has one. The output loop
                                            // indexes it by view position.
                                            IList<Parameter> elevationParams = level.GetParameters("Elevation at Top");
                                            if (elevationParams != null && elevationParams.Count > 0)
                                            {
                                                levelElevation = elevationParams.First().AsValueString();
                                                break;
                                            }
                                        }
                                        // Appended even when empty, so the elevation list stays
                                        // the same length as the member list.
                                        levelElevations_str.Add(levelElevation);
                                        allStructuralRevitMembersPerLevelView.Add(structural_members);
                                    }
                                }
                                // output info
                                outputData.Add(new List<string>() { "Export member forces from main system", "", "", "", "The results are given with relative position from xi[0,1]" });
                                // The third title row is left empty and acts as a blank separator
                                // row.
                                outputData.Add(new List<string>() { "", "", "", "", "xi = 0.0 starts at the bottom and goes to the top xi = 1.0 for each member" });
                                outputData.Add(new List<string>());

                                // for each level
                                int index_member = 0;

                                // One block of rows per mapped view. index_member advances once
                                // per entry, picking that view's elevation and member list.
                                foreach (KeyValuePair<string, string> kvp in levelViewMapping)
                                {
                                    // get the current Elevation at Top on the view
                                    string elev_top = "";

                                    // Guards the elevation lookup; the list is filled in the same
                                    // branch as the mapping, so this normally holds.
                                    if (index_member < levelElevations_str.Count)
                                    {
                                        elev_top = levelElevations_str[index_member];
                                    }

                                    // output
                                    outputData.Add(new List<string>() { "Level Elevation: ", elev_top, "", "Structural Members in View " + kvp.Key });
                                    // Empty row between the level heading and the load case
                                    // headers.
                                    outputData.Add(new List<string>());

                                    // loadcases
                                    Dictionary<int, BrareRio.Analysis.Data.Info.LoadCase> loadcase_by_id = model.Result.GetLoadCases()
                                        .ToDictionary(lc => lc.Id);

                                    // prepare loadcase dict to fill later
                                    Dictionary<int, int> indices_loadcase = new Dictionary<int, int>();

                                    // write results 
                                    outputData.Add(new List<string>() { "", "", "" }); //Skip Element type, Name, Id
                                    // Counts the load cases found in the model; this counter
                                    // becomes the row index into each member's data array.
                                    int current_info_header = 0;
                                    foreach (int loadcaseid in loadcaseIds)
                                    {
                                        BrareRio.Analysis.Data.Info.LoadCase lc;
                                        // Requested ids that are not in the model get no header
                                        // and no index, so their results are never written into
                                        // the data array.
                                        if (loadcase_by_id.TryGetValue(loadcaseid, out lc))
                                        {
                                            // For example, with requested ids [101, 5, 102] and
                                            // all present, 101→0, 5→1, 102→2. This is the order of
                                            // the groups of three value columns.
                                            indices_loadcase.Add(loadcaseid, current_info_header);
                                            (outputData.Last()).Add(lc.Action + "(" + lc.Id.ToString() + "):" + lc.Name);
                                            // Two blanks after each label make it span the three
                                            // xi columns below it.
                                            outputData.Last().AddRange(new string[2] { "", "" });
                                            current_info_header += 1;
                                        }
                                    }
                                    // The label row starts with the three descriptive columns that
                                    // every member row also starts with.
                                    outputData.Add(new List<string>() { "Type", "Name", "Id" });
                                    foreach (int loadcaseid in loadcaseIds)
                                    {
                                        // Three labels per requested id: i = 0, 1, 2 gives xi = 0,
                                        // 0.5 and 1, which match the three Xi values picked out of
                                        // the results below.
                                        for (int i = 0; i < 3; i++)
                                        {
                                            outputData.Last().Add("PZ(xi=" + (((double)i) * 0.5).ToString() + ") [kN]");
                                        }
                                    }
                                    // Guid is the final column in the label row and in each member
                                    // row.
                                    outputData.Last().Add("Guid");

                                    // output column results for all revit members
                                    foreach (Element revit_member in allStructuralRevitMembersPerLevelView[index_member])
                                    {
                                        // One row per requested load case, one cell per xi
                                        // position. Cells that are never filled stay null and are
                                        // written out as nulls.
                                        string[,] beam_data = new string[loadcaseIds.Count, 3]; // element_info
                                        List<string> current_list = new List<string>();
                                        // Lazy query over all column results; it runs once for
                                        // Count() and again in the foreach.
                                        IEnumerable<ColumnResults> query_cr = from c in cr_results
                                                                              where c.Guid.Equals(revit_member.UniqueId)
                                                                              select c;
                                        // Members with no column results get no row at all in this
                                        // pass.
                                        if (query_cr.Count() > 0)
                                        {
                                            // Records whether the three descriptive columns were
                                            // filled from the element type.
                                            bool props_written = false;

                                            // get element type
                                            Element elem_type = doc.GetElement(revit_member.GetTypeId());
                                            if (elem_type != null)
                                            {
                                                // The Name of the category of the element that owns
                                                // this type parameter is used as the Type column.
                                                Parameter construction_type = elem_type.LookupParameter("Category");
                                                current_list.Add(construction_type.Element.Category.Name);

                                                // Name and element id follow, matching the "Type",
                                                // "Name", "Id" label row.
                                                current_list.Add(revit_member.Name);
                                                current_list.Add(revit_member.Id.ToString());
                                                props_written = true;
                                            }

                                            // skip props if no element type
                                            if (!props_written)
                                            {
                                                // Placeholder texts keep the value columns aligned
                                                // when the member has no type element.
                                                current_list.Add("Type");
                                                current_list.Add("Name");
                                                current_list.Add("Id");
                                            }

                                            // Each result goes into the cell for its load case
                                            // index and xi position; a later result for the same
                                            // cell overwrites an earlier one.
                                            foreach (var query in query_cr)
                                            {
                                                int index_loadcase;
                                                // Xi is compared exactly, so results at other
                                                // stations, such as 0.25, are ignored.
                                                if (query.Xi.Equals(0.0) &&
                                                    indices_loadcase.TryGetValue(query.LoadCaseId, out index_loadcase))
                                                {
                                                    // Two decimals with invariant culture, e.g. 1234.5 →
                                                    // "1234.50" and -3.1 → "-3.10", whatever the Revit
                                                    // locale.
                                                    beam_data[index_loadcase, 0] = query.N.ToString(
                                                        "0.00",
                                                        CultureInfo.InvariantCulture
                                                    );
                                                }
                                                if (query.Xi.Equals(0.5) &&
                                                    indices_loadcase.TryGetValue(query.LoadCaseId, out index_loadcase))
                                                {
                                                    beam_data[index_loadcase, 1] = query.N.ToString(
                                                        "0.00",
                                                        CultureInfo.InvariantCulture
                                                    );
                                                }
                                                if (query.Xi.Equals(1.0) &&
                                                    indices_loadcase.TryGetValue(query.LoadCaseId, out index_loadcase))
                                                {
                                                    beam_data[index_loadcase, 2] = query.N.ToString(
                                                        "0.00",
                                                        CultureInfo.InvariantCulture
                                                    );
                                                }
                                            }
                                            // write to output list
                                            for (int j = 0; j < loadcaseIds.Count; j++)
                                            {
                                                // Flattened in row order: all three xi values of
                                                // load case index 0, then index 1, and so on,
                                                // matching the header groups.
                                                for (int k = 0; k < 3; k++)
                                                {
                                                    current_list.Add(beam_data[j, k]);
                                                }
                                            }
                                            // last one should be the guid
                                            current_list.Add(revit_member.UniqueId);
                                            // One output row per member that has column results.
                                            outputData.Add(current_list);
                                        }
                                    }
                                    // A second pass over the same members checks wall resultants,
                                    // so a member with both kinds of result would get two rows.
                                    foreach (Element revit_member in allStructuralRevitMembersPerLevelView[index_member])
                                    {
                                        // Same layout as the column pass: one row per requested id
                                        // and three xi cells, with null where nothing matches.
                                        string[,] wall_data = new string[loadcaseIds.Count, 3]; // element_info
                                        List<string> current_list = new List<string>();
                                        // Lazy filter over wall resultants by the member's
                                        // UniqueId, run once for Count() and once in the foreach.
                                        IEnumerable<WallResultants> query_cr = from w in wr_results
                                                                               where w.Guid.Equals(revit_member.UniqueId)
                                                                               select w;
                                        // Members without wall resultants are skipped in this
                                        // pass.
                                        if (query_cr.Count() > 0)
                                        {
                                            bool props_written = false;

                                            // get element type
                                            Element elem_type = doc.GetElement(revit_member.GetTypeId());
                                            // The element type supplies the Type column the same
                                            // way as in the column pass.
                                            if (elem_type != null)
                                            {
                                                Parameter construction_type = elem_type.LookupParameter("Category");
                                                current_list.Add(construction_type.Element.Category.Name);

                                                current_list.Add(revit_member.Name);
                                                current_list.Add(revit_member.Id.ToString());
                                                props_written = true;
                                            }
                                            // skip props if no element type
                                            if (!props_written)
                                            {
                                                // Placeholders keep the wall row aligned with the
                                                // label row.
                                                current_list.Add("Type");
                                                current_list.Add("Name");
                                                current_list.Add("Id");
                                            }

                                            // Each wall resultant is placed by load case index and
                                            // exact Xi value, just as in the column pass.
                                            foreach (var query in query_cr)
                                            {
                                                int index_loadcase;
                                                if (query.Xi.Equals(0.0) &&
                                                    indices_loadcase.TryGetValue(query.LoadCaseId, out index_loadcase))
                                                {
                                                    // The N value is formatted with two decimals in
                                                    // invariant culture.
                                                    wall_data[index_loadcase, 0] = query.N.ToString(
                                                        "0.00",
                                                        CultureInfo.InvariantCulture
                                                    );
                                                }
                                                if (query.Xi.Equals(0.5) &&
                                                    indices_loadcase.TryGetValue(query.LoadCaseId, out index_loadcase))
                                                {
                                                    wall_data[index_loadcase, 1] = query.N.ToString(
                                                        "0.00",
                                                        CultureInfo.InvariantCulture
                                                    );
                                                }
                                                if (query.Xi.Equals(1.0) &&
                                                    indices_loadcase.TryGetValue(query.LoadCaseId, out index_loadcase))
                                                {
                                                    wall_data[index_loadcase, 2] = query.N.ToString(
                                                        "0.00",
                                                        CultureInfo.InvariantCulture
                                                    );
                                                }
                                            }
                                            // write to output list
                                            for (int j = 0; j < loadcaseIds.Count; j++)
                                            {
                                                // The flattened order matches the header: three xi
                                                // cells for each load case index in turn.
                                                for (int k = 0; k < 3; k++)
                                                {
                                                    current_list.Add(wall_data[j, k]);
                                                }
                                            }
                                            // last one should be the guid
                                            current_list.Add(revit_member.UniqueId);
                                            // Wall rows follow the column rows of the same view.
                                            outputData.Add(current_list);
                                        }
                                    }
                                    // Moves to the next view's elevation and member list, in step
                                    // with the mapping entries.
                                    index_member += 1;
                                    // Empty row separating one level block from the next.
                                    outputData.Add(new List<string>());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // The full exception text, with its stack trace, goes into the message, and the
                // original exception is not attached as the inner exception.
                throw new System.ArgumentException(String.Format("Failure: {0}", err.ToString()));
            }

            // An empty list here means the file could not be opened or no column or wall results
            // were found.
            return outputData;
        }
        #endregion
        #region Support forces for each level (old)
        /**
         * Export support forces to a nested List, which can be visualized in dynamo,
         * e.g. with the Dynamo package "Data Shapes" for a flat version of the list.
         * @param subSystemPath
         *      Path of the analysis model
         * @param loadcaseIds
         *      List of loadcase ids that should be extracted
         * @return Nested list of results
         * */
        public static List<List<string>> GetSupportForcesForEachLevel(string subSystemPath, List<int> loadcaseIds)
        {
            // The license must be set up before the database is opened.
            LicenseHandler.InitLicense();

            // variables
            List<List<string>> outputData = new List<List<string>>();

            try
            {
                // If open fails, the method returns an empty list without an error.
                using (FileCdb fileCdb = new FileCdb())
                {

                    // open the file and read
                    if (fileCdb.open(subSystemPath) ==
                        CdbError.Success)
                    {
                        // The model is used only while the file is open.
                        using (AnalysisModel model = new AnalysisModel(fileCdb.Index))
                        {

                            // support forces grouped by structural member guid
                            Dictionary<string, IGrouping<string, SupportForce>> support_forces = model.Result
                                .GetSupportForces((IEnumerable<int>)loadcaseIds, ForceType.DisplacementOnly)
                                .GroupBy(r => r.Guid)
                                .ToDictionary(d => d.Key);

                            // With no support forces for the requested load cases, nothing is
                            // written and an empty list is returned.
                            if (support_forces.Count > 0)
                            {
                                // Caches the Revit element for each GUID in the results; the entry
                                // is stored even when the lookup finds nothing (null).
                                Dictionary<string, Element> guidToRevitElementDictionary = new Dictionary<string, Element>();
                                Document doc = DocumentManager.Instance.CurrentDBDocument;
                                // One entry per distinct GUID, since the dictionary was built from
                                // a GroupBy.
                                foreach (var force in support_forces)
                                {
                                    // The string overload of GetElement looks the element up by
                                    // its UniqueId.
                                    Element found_member = doc.GetElement(force.Key);
                                    {
                                        // Keys from the grouping are already distinct, so each
                                        // GUID is added once.
                                        if (!guidToRevitElementDictionary.ContainsKey(force.Key))
                                        {
                                            guidToRevitElementDictionary.Add(force.Key, found_member);
                                        }
                                    }
                                }

                                // output info
                                outputData.Add(new List<string>() { "Level", "", "", "Database Path: " + subSystemPath });
                                // Empty row after the title row.
                                outputData.Add(new List<string>());

                                // loadcases
                                Dictionary<int, BrareRio.Analysis.Data.Info.LoadCase> loadcase_by_id = model.Result.GetLoadCases()
                                    .ToDictionary(lc => lc.Id);

                                // prepare loadcase dict to fill later
                                Dictionary<int, int> indices_loadcase = new Dictionary<int, int>();
                                
                                // write results 
                                outputData.Add(new List<string>() { "", "", "" }); //Skip Element type, Name, Id
                                // Counts the found load cases; this count is the index into
                                // support_data.
                                int current_info_header = 0;
                                foreach (int loadcaseid in loadcaseIds)
                                {
                                    BrareRio.Analysis.Data.Info.LoadCase lc;
                                    // Requested ids missing from the model get no header label and
                                    // no column index.
                                    if (loadcase_by_id.TryGetValue(loadcaseid, out lc))
                                    {
                                        // For example, requested [3, 7] with both present gives
                                        // 3→0 and 7→1.
                                        indices_loadcase.Add(loadcaseid, current_info_header);
                                        // One label per found load case, with no padding, because
                                        // each load case has a single value column here.
                                        outputData.Last().Add(
                                            lc.Action + "(" + lc.Id.ToString() + "):" +
                                            lc.Name
                                        );
                                        current_info_header += 1;
                                    }
                                }
                                // Same leading columns as the member export, followed by one value
                                // column per requested id.
                                outputData.Add(new List<string>() { "Type", "Name", "Id" });
                                foreach (int loadcaseid in loadcaseIds)
                                {
                                        // The label count follows the requested ids, not the found
                                        // ones.
                                        outputData.Last().Add("PZ [kN]");
                                }
                                
                                // Guid closes the label row, matching the last cell of each data
                                // row.
                                outputData.Last().Add("Guid");
                                Dictionary<string, List<BrareRio.Analysis.Data.Info.StructuralMember>> revit_subsystem_control = new Dictionary<string, List<BrareRio.Analysis.Data.Info.StructuralMember>>();

                                // Output SupportForces for revit_elements
                                // output for all structural members
                                foreach (var member in model.Data.GetStructuralMemberInfos().Where(stm => stm.Guid.Length > 0).GroupBy(stm => stm.Guid))
                                {
                                    // For each member GUID, support forces are filtered to that
                                    // GUID; this lazy query reads the results from the model
                                    // again.
                                    IEnumerable<SupportForce> highlight_member = from s in model.Result
                                                                                      .GetSupportForces((IEnumerable<int>)loadcaseIds, ForceType.DisplacementOnly)
                                                                                 where s.Guid == member.Key
                                                                                 select s;

                                    // loadcase, value
                                    string[] support_data = new string[loadcaseIds.Count];
                                    // support_data has one slot per requested id; slots with no
                                    // matching result stay null.
                                    List<string> current_list = new List<string>();

                                    // fill data
                                    bool props_written = false;

                                    // A GUID from the member data that had no support force, or
                                    // had no Revit element, fails this check and gets placeholder
                                    // columns.
                                    if (guidToRevitElementDictionary.TryGetValue(member.Key, out Element found_member) && found_member != null)
                                    {
                                        // get element type
                                        Element elem_type = doc.GetElement(found_member.GetTypeId());
                                        // The element type supplies the category name for the Type
                                        // column.
                                        if (elem_type != null)
                                        {
                                            // As in the member export, the Type column is the
                                            // category name of the type parameter's owner element.
                                            Parameter construction_type = elem_type.LookupParameter("Category");
                                            current_list.Add(construction_type.Element.Category.Name);

                                            current_list.Add(found_member.Name);
                                            current_list.Add(found_member.Id.ToString());
                                            props_written = true;
                                        }
                                    }

                                    // skip props if not in given subsystem
                                    if (!props_written)
                                    {
                                        // Placeholders keep the row aligned when no Revit element
                                        // or type is available.
                                        current_list.Add("Type");
                                        current_list.Add("Name");
                                        current_list.Add("Id");
                                    }

                                    // Results for the same load case overwrite each other, so the
                                    // last PZ value read for that index is kept.
                                    foreach (var results in highlight_member)
                                    {
                                        int index_loadcase;
                                        // Results for load cases that had no header index are
                                        // dropped.
                                        if (indices_loadcase.TryGetValue(results.LoadCaseId, out index_loadcase))
                                        {
                                            // PZ with two decimals in invariant culture, e.g. 12.0
                                            // → "12.00".
                                            support_data[index_loadcase] = results.PZ.ToString(
                                                "0.00",
                                                CultureInfo.InvariantCulture
                                            );
                                        }

                                    }
                                    // write to output list
                                    foreach (string s in support_data)
                                    {
                                        // Values follow load case index order, with nulls where no
                                        // result exists.
                                        current_list.Add(s);
                                    }
                                    // last one should be the guid
                                    current_list.Add(member.Key);
                                    // Every structural member group with a non-empty GUID gets a
                                    // row, even when it has no support force values.
                                    outputData.Add(current_list);

                                }
                                // Closing empty row after the member rows.
                                outputData.Add(new List<string>());
                            }



                        }

                    }


                }


            }
            catch (Exception err)
            {
                throw new System.ArgumentException(String.Format("Failure: {0}", err.ToString()));
            }


            return outputData;
        }
        #endregion

        #region Excel Results export
        /// <summary>
        /// Writes results from the database to an Excel file through the library exporter. Success
        /// returns normally; any read or write failure is thrown as ArgumentException with the
        /// exporter's message.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public static void ResultsToExcel(
            string dataBasePath,
            string pathToExcelFile,
            Boolean columns = true,
            Boolean beams = true,
            Boolean walls = true,
            Boolean supports = true,
            Boolean allBrareRioLoadcases = true)
        {
            // The license is set up before the exporter touches the database.
            LicenseHandler.InitLicense();
            Document doc = DocumentManager.Instance.CurrentDBDocument;
            // Pushes the active document as the library's Revit context; the finally block pops it
            // even when reading or writing throws.
            Application.Instance.pushRevitDocumentContext(doc);
            try
            {
                // The settings object takes the place of dialog input, so this export runs without
                // user interaction.
                ExportToExcelDlgData exportData = new ExportToExcelDlgData();
                // The analysis name is the database file name without its folder or extension,
                // e.g. "project.cdb" → "project".
                exportData.AnalysisName = Path.GetFileNameWithoutExtension(dataBasePath);

                // Export settings
                exportData.ExportColumnEndForces = columns;
                // Each element kind can be switched on its own through the node inputs.
                exportData.ExportBeamEndForces = beams;
                exportData.ExportWallForces = walls;
                exportData.ExportSupportForces = supports;
                // The two filters are set as opposites: true selects the linear load case filter,
                // and false selects the all-load-cases filter.
                exportData.FilterAllLoadCases = !allBrareRioLoadcases;
                exportData.FilterLinearLoadCases = allBrareRioLoadcases;

                // The suffix check is case-sensitive, e.g. "results" becomes "results.xlsx", while
                // "results.xlsx" is left as it is.
                if (!pathToExcelFile.EndsWith(".xlsx"))
                {
                    pathToExcelFile += ".xlsx";
                }
                // The final path, with its extension, is passed to the exporter.
                exportData.PathExcelFile = pathToExcelFile;

                // The exporter gets both the document and the settings, so the results it writes
                // can refer to the active model.
                BrareRio.Analysis.Export.ExcelResultsExporter export = new BrareRio.Analysis.Export.ExcelResultsExporter(
                    doc,
                    exportData);

                // Read results
                (Boolean exportSuccess, string exportMessage) = export.ReadResults(dataBasePath);
                // Writing runs only after reading has succeeded; the tuple then holds the outcome
                // of the write step.
                if (exportSuccess)
                {
                    (exportSuccess, exportMessage) = export.WriteResults();
                }

                // Throw exception if error happened
                if (!exportSuccess)
                {
                    // The message comes from whichever step failed: the read step or the write
                    // step.
                    throw new System.ArgumentException(exportMessage);
                }
            }
            finally
            {
                // Pops the context pushed before the try, so each call leaves the context stack as
                // it found it.
                Application.Instance.popRevitDocumentContext();
            }
        }
        #endregion
    }
}
