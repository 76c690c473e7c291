using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Provides structural numbers for Exportables.
    /// </summary>
    public class StructuralNumberProvider
    {
        #region Private Fields

        /// <summary>
        /// Each map goes from element id to structural number, holding numbers read from the
        /// documents and numbers handed out during export.
        /// </summary>
        private Dictionary<int, int> _pointNumbers = new Dictionary<int, int>();
        private Dictionary<int, int> _lineNumbers = new Dictionary<int, int>();
        private Dictionary<int, int> _areaNumbers = new Dictionary<int, int>();
        private Dictionary<int, int> _pointHubRefs = new Dictionary<int, int>(); // Maps Hub id -> reference point element id
        private Dictionary<int, string> _gridIdentifiers = new Dictionary<int, string>();

        /// <summary>
        /// Numbers stored in the documents. GetId skips them but never adds its own numbers here.
        /// Those stay distinct only because the next-free counter moves forward.
        /// </summary>
        private SortedSet<int> _pointNumbersReserved = new SortedSet<int>();
        private SortedSet<int> _lineNumbersReserved = new SortedSet<int>();
        private SortedSet<int> _areaNumbersReserved = new SortedSet<int>();
        private SortedSet<string> _gridIdentifiersReserved = new SortedSet<string>();

        /// <summary>
        /// Fresh numbers start at 1001. Lower numbers appear only when they are already stored in a
        /// document.
        /// </summary>
        private int _nextFreePointNumber = 1001;
        private int _nextFreeLineNumber = 1001;
        private int _nextFreeAreaNumber = 1001;
        private int _nextFreeGridId = 1;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="StructuralNumberProvider"/> class.
        /// At instantiation the provider will query the doc for existing numbers that must not be provided by the methods.
        /// </summary>
        public StructuralNumberProvider(Document rvtdoc)
        {
            // Runs for the host and each linked document, so numbers stored in links are reserved
            // as well.
            DocumentHelper.applyForThisAndLinkedDocuments(rvtdoc, addUsedIdsFromDoc);
        }

        /// <summary>
        /// Adds existing numbers to provider.
        /// </summary>
        private void addUsedIdsFromDoc(Document doc, RevitLinkInstance link)
        {
            LogicalOrFilter analytical_or_point_filter = new LogicalOrFilter(new ElementClassFilter(typeof(AnalyticalModel)),
                                                                             new ElementClassFilter(typeof(ReferencePoint)));

            FilteredElementCollector collector = new FilteredElementCollector(doc).WherePasses(analytical_or_point_filter);

            foreach (Element an_model_or_point in collector)
            {
                Parameter key = null;
                int id = 0;
                switch (an_model_or_point)
                {
                    case AnalyticalModelStick stick_model:
                        // Single-point sticks use the point pool and single-curve sticks the line
                        // pool. A stick that is neither reserves nothing.
                        if (stick_model.IsSinglePoint())
                        {
                            key = stick_model.get_Parameter(BuiltInParameter.ANALYTICALMODEL_CONNECTION_ID);
                            // A missing or empty parameter reads as 0. Non-positive ids are not
                            // reserved, so such elements get a fresh number later.
                            id = key?.HasValue == true ? key.AsInteger() : 0;

                            if (id > 0)
                            {
                                _pointNumbersReserved.Add(id);
                                if (!doc.IsLinked) { _pointNumbers.Add(an_model_or_point.Id.IntegerValue, id); }
                            }
                        }
                        else if (stick_model.IsSingleCurve())
                        {
                            key = stick_model.get_Parameter(BuiltInParameter.ANALYTICALMODEL_CONNECTION_ID);
                            id = key?.HasValue == true ? key.AsInteger() : 0;

                            if (id > 0)
                            {
                                _lineNumbersReserved.Add(id);
                                if (!doc.IsLinked) { _lineNumbers.Add(an_model_or_point.Id.IntegerValue, id); }
                            }
                        }
                        break;
                    case AnalyticalModelSurface surface_model:
                        key = an_model_or_point.get_Parameter(BuiltInParameter.ANALYTICALMODEL_CONNECTION_ID);
                        id = key?.HasValue == true ? key.AsInteger() : 0;

                        if (id > 0)
                        {
                            _areaNumbersReserved.Add(id);
                            if (!doc.IsLinked) { _areaNumbers.Add(an_model_or_point.Id.IntegerValue, id); }
                        }
                        break;
                    case ReferencePoint ref_point:
                        key = an_model_or_point.get_Parameter(BuiltInParameter.ANALYTICALMODEL_CONNECTION_ID);
                        id = key?.HasValue == true ? key.AsInteger() : 0;

                        if (id > 0)
                        {
                            _pointNumbersReserved.Add(id);
                            if (!doc.IsLinked) { _pointNumbers.Add(an_model_or_point.Id.IntegerValue, id); }
                        }

                        // Only the first reference point found on a hub is kept for that hub.
                        ElementId hub_id = ref_point.GetHubId();
                        if (!doc.IsLinked && hub_id != ElementId.InvalidElementId && doc.GetElement(hub_id) is Hub)
                        {
                            if (!_pointHubRefs.ContainsKey(hub_id.IntegerValue))
                            {
                                _pointHubRefs.Add(hub_id.IntegerValue, an_model_or_point.Id.IntegerValue);
                            }
                        }
                        break; 
                }
            }
        }

        #region Structural Point

        /// <summary>
        /// Gets the number of an existing point or creates a new point and returns its number.
        /// </summary>
        /// <param name="elementId">Instance of the revit element for which a structural point number is requested.</param>
        public int GetStructuralPointId(ElementId elementId)
        {
            return GetId(elementId.IntegerValue, _pointNumbers, _pointNumbersReserved, ref _nextFreePointNumber);
        }

        /// <summary>
        /// Gets the number of an existing line or creates a new line and returns its number.
        /// </summary>
        /// <param name="elementId">Object for which a structural ID is requested.</param>
        public int GetStructuralLineId(ElementId elementId)
        {
            return GetId(elementId.IntegerValue, _lineNumbers, _lineNumbersReserved, ref _nextFreeLineNumber);
        }

        /// <summary>
        /// Gets the number of an existing area or creates a new area and returns its number.
        /// </summary>
        /// <param name="elementId">Object for which a structural ID is requested.</param>
        public int GetStructuralAreaId(ElementId elementId)
        {
            return GetId(elementId.IntegerValue, _areaNumbers, _areaNumbersReserved, ref _nextFreeAreaNumber);
        }

        /// <summary>
        /// Gets the next point id without providing a reference to an element.
        /// </summary>
        public int GetArbitraryStructuralPointId()
        {
            // One past the highest reserved number, but never below the next free number. For
            // example, reserved {1001, 1005} with next free 1003 gives 1006. The result is
            // reserved, so GetId will skip it later.
            int point_id = _pointNumbersReserved.Count > 0 ? Math.Max(_pointNumbersReserved.Max + 1, _nextFreePointNumber) : _nextFreePointNumber;
            _pointNumbersReserved.Add(point_id);
            return point_id;
        }

        /// <summary>
        /// Sets the next point id. The method will fail if the id is already reserved.
        /// </summary>
        /// <returns>true on success, false on failure</returns>
        public bool SetNextPointId(int nextId)
        {
            // Refuses to move the counter backwards or onto a reserved number. Reserved numbers
            // above nextId are still skipped later by GetId.
            if (nextId < _nextFreePointNumber) { return false; }
            if (_pointNumbersReserved.Contains(nextId)) { return false; }
            _nextFreePointNumber = nextId;
            return true;
        }

        /// <summary>
        /// Obtains a structural point number for the referenced Hub.
        /// </summary>
        /// <returns>
        /// Positive structural point number for the Hub.
        /// 0 if the Hub is not used by any reference point.
        /// </returns>
        public int GetStructuralPointIdAtHub(int hubId)
        {
            // Returns 0 when the hub is unknown or when its reference point has no number yet. A
            // number given through GetStructuralPointId counts as well, because both share
            // _pointNumbers.
            if (_pointHubRefs.ContainsKey(hubId))
            {
                if (_pointNumbers.ContainsKey(_pointHubRefs[hubId]))
                {
                    return _pointNumbers[_pointHubRefs[hubId]];
                }
            }
            return 0;
        }

        #endregion


        /// <summary>
        /// Returns the grid identifier for the specified grid.
        /// Why is a grid's name not good enough? Because names may be longer than 4 chars. No pity, no mercy...
        /// </summary>
        /// <param name="grid">Revit grid</param>
        /// <returns>Unique grid identifier</returns>
        public string GetGridIdentifier(Grid grid)
        {
            if (!_gridIdentifiers.ContainsKey(grid.Id.IntegerValue))
            {
                // Takes up to the first four characters of the name. For example, "A-12B" becomes
                // "A-12".
                string gid = grid.Name.Substring(0, Math.Min(4, grid.Name.Length));

                // On a clash, tries "_001", "_002" and so on, with one counter shared by all
                // grids. For example, a later grid "A-123" also cuts to "A-12" and gets "_001".
                while (_gridIdentifiersReserved.Contains(gid))
                {
                    gid = string.Format("_{0:000}", _nextFreeGridId++);
                }
                _gridIdentifiersReserved.Add(gid);
                _gridIdentifiers.Add(grid.Id.IntegerValue, gid);

                return gid;
            }
            else
            {
                return _gridIdentifiers[grid.Id.IntegerValue];
            }
        }

        #region StructuralNumberGeneratorPrivate

        /// <summary>
        /// Gets the structural id for the given elt, which corresponds to its corresponding structural number.
        /// If the element id is not yet known, it is reserved as already used element.
        /// </summary>
        /// <param name="elementkey">Key for element_ids</param>
        /// <param name="ids">Dictionary from element_id to structural number</param>
        /// <param name="reserved_ids">Set of known, already used numbers</param>
        /// <param name="next_id">Currently preferred id.</param>
        private static int GetId(int elementkey, Dictionary<int, int> ids, SortedSet<int> reserved_ids, ref int next_id)
        {
            // Repeated calls for the same element return its first number.
            if (!ids.ContainsKey(elementkey))
            {
                int next_free_number = next_id;

                // Skips numbers stored in the documents. For example, next 1001 with reserved
                // {1001, 1002} returns 1003 and leaves next at 1004.
                while (reserved_ids.Contains(next_free_number))
                {
                    ++next_free_number;
                }

                next_id = next_free_number + 1;
                ids.Add(elementkey, next_free_number);

                return next_free_number;
            }
            else
            {
                return ids[elementkey];
            }
        }
        #endregion
    }
}
