using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio.DBUtils;
using BrareRio.Revit.Supplements;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Class for handling of LoadCombination data
    /// </summary>
    class LoadCombinationExporter
    {
        /// <summary>
        /// Stores the system document
        /// </summary>
        private Document _document;

        /// <summary>
        /// List of LoadCombinations
        /// </summary>
        private List<LoadCombination> _loadCombinations;

        /// <summary>
        /// Contains all used Id's from existing Load Combinations
        /// </summary>
        private HashSet<int> _uniqueCombinationIds;

        /// <summary>
        /// Holds the id of the current combination, until a default LoadCombination was found
        /// </summary>
        private int _internalId = 3001; //Smaller ids are uded for internal LCs

        /// <summary>
        /// Maps the ElementIds of a combination to the actual load combination
        /// </summary>
        private Dictionary<ElementId, LoadCombination> _mapElementId2LoadCombinations;

        /// <summary>
        /// Holds all LoadCases of the document
        /// </summary>
        private List<LoadCase> _loadCases;

        /// <summary>
        /// Set, if BrareRio relaveant Load Combinations exist
        /// </summary>
        public bool Exists = false;

        /// <summary>
        /// Construct object
        /// </summary>
        /// <param name="doc">the active document</param>
        public LoadCombinationExporter(Document doc)
        {
            // Writes user load combinations of type Combination as LC blocks, with nested
            // combinations flattened into load cases. Ids stay unique within one instance and are
            // stored on the element, so later exports reuse them.
            _document = doc;
            _loadCombinations = new List<LoadCombination>();
            _loadCases = new List<LoadCase>();
            _uniqueCombinationIds = new HashSet<int>();
            _mapElementId2LoadCombinations = new Dictionary<ElementId, LoadCombination>();
        }

        /// <summary>
        /// Collect all load combinations from the document
        /// </summary>
        public void Collect()
        {
            // Use the Element Id of the System Load to Query for its dependencies
            IEnumerable<Element> deps = new FilteredElementCollector(_document).OfClass(typeof(LoadCombination))
                                                                               .Where(comb => (comb as LoadCombination).Type == LoadCombinationType.Combination);

      
            if (deps != null)
            {
                foreach (LoadCombination elm in deps)
                {
                    // This map must be filled before Export, because ExtractNestedCombinations
                    // uses it to tell nested combinations from load cases.
                    _mapElementId2LoadCombinations.Add(elm.Id, elm);
                }

                if (deps.Count() > 0)
                {
                    // Only set when at least one Combination-type element exists.
                    Exists = true;
                }
            }

            // Use the Element Id of the System Load to Query for its dependencies
            IEnumerable<Element> coll = new FilteredElementCollector(_document).OfClass(typeof(LoadCombination))
                                                                               .Where(comb => (comb as LoadCombination).Type == LoadCombinationType.Combination);
            // Export writes the combinations in this order.
            foreach (LoadCombination elm in coll)
            {
                _loadCombinations.Add(elm);
            }

            //Collect all load cases of the document
            FilteredElementCollector loadCaseCollector = new FilteredElementCollector(_document).OfClass(typeof(LoadCase));
            foreach (LoadCase loadCase in loadCaseCollector)
            {
                // Used both to look up load cases by element id and to keep new combination ids
                // clear of load case numbers.
                _loadCases.Add(loadCase);
            }
        }

        /// <summary>
        /// Gets a list of all unique Id's of existing load combinations
        /// </summary>
        /// <returns></returns>
        public List<int> GetCombinationIds()
        {
            // Holds only the ids read or handed out by this instance so far, in no defined order.
            return _uniqueCombinationIds.ToList();
        }

        /// <summary>
        /// Returns the first document usage that is listed in usageIds and whose name is in types;
        /// otherwise returns types[0]. If several usages match, the collector order decides, not
        /// the order of types.
        /// </summary>
        private string EvaluateLoadUsage(List<ElementId> usageIds, string[] types)
        {
            //Mini collector, not nice
            IEnumerable<Element> filered = new FilteredElementCollector(_document).OfClass(typeof(LoadUsage)).Where(use => usageIds.Contains(use.Id));

            foreach (Element usage in filered)
            {
                if (types.Contains(usage.Name))
                {
                    return usage.Name;
                }
            }
            return types.First();
        }

        /// <summary>
        /// Export the combinations to the stream
        /// </summary>
        /// <param name="loadcase_ids"></param>
        /// <param name="writer"></param>
        /// <returns></returns>
        public bool Export(List<int> loadcase_ids, StreamWriter writer)
        {
            // Export the combinaion descriptions
            foreach (LoadCombination combination in _loadCombinations)
            {
                //Revit: LC ID 1 appears to be a valid id
                int id = EvaluateCombinationId(combination);

                string title = GetTitleOfComponents(combination);

                List<LoadCase> currentCaseList = new List<LoadCase>();
                List<double> currentFactors = new List<double>();
                ExtractComponents(combination, ref currentCaseList, ref currentFactors);


                // "(D)" is kept for any state other than Ultimate and Serviceability.
                string nat = "(D)";
                if (combination.State == LoadCombinationState.Ultimate)
                {
                    nat = EvaluateLoadUsage(combination.GetUsageIds().ToList(), new string[] { "(D)", "(A)", "(E)" });
                }
                if (combination.State == LoadCombinationState.Serviceability)
                {
                    nat = EvaluateLoadUsage(combination.GetUsageIds().ToList(), new string[] { "(P)", "(F)", "(N)", "(R)" });
                }


                // EvaluateCombinationId has already run, so an inactive combination still uses up
                // an id.
                if (ContainsActiveLoadCases(currentCaseList, loadcase_ids))
                {
                    // The leading \n puts a blank line before each LC block.
                    writer.WriteLine("\nLC {0} TYPE {1} TITL '{2}' $ {3}", id, nat, combination.Name, title);
                    WriteComponents(currentCaseList, currentFactors, loadcase_ids, writer);
                }
                else
                {
                    // The whole block is written as "$" comment lines.
                    writer.WriteLine("\n$This Load Combination has no active LoadCases in this view!");
                    writer.WriteLine("$LC {0} TYPE {1} TITL '{2}' $ {3}", id, nat, combination.Name, title);
                    WriteComponents(currentCaseList, currentFactors, loadcase_ids, writer, false);
                }
            }

            // True whenever a combination was collected, even if every one was written as a
            // comment.
            return _loadCombinations.Count > 0;
        }

        /// <summary>
        /// Formats a factor with two decimals
        /// </summary>
        /// <returns>the formatted factor</returns>
        private string FormatFactor(double factor)
        {
            // InvariantCulture always writes a dot as the decimal separator. Example: 1.5 gives
            // "1.50" and -0.7 gives "-0.70".
            return factor.ToString("0.00", CultureInfo.InvariantCulture); //Print with two decimal
        }

        /// <summary>
        /// Checks if the name is just a number
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool IsNumber(string name)
        {
            int notUsed;
            // Accepts surrounding white space and a leading sign, so " 12 " and "-5" count as
            // numbers and "12a" does not.
            return int.TryParse(name, out notUsed);
        }

        /// <summary>
        /// Get the next free Loadcase / Loadcombination id, starting from 'id'
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private int GetNextAvailableId(int id)
        {
            // The requested id is used only if it has not been handed out and is not a load case
            // number. Otherwise the internal counter is used. Example: asking for 5 while load
            // case 5 exists returns 3001 or the next free counter value.
            if (!(_uniqueCombinationIds.Contains(id)||
                    _loadCases.Select(lc => lc.Number).Contains(id)))
            {
                _uniqueCombinationIds.Add(id);
                return id;
            }
            // This loop skips only ids already in _uniqueCombinationIds.
            while (_uniqueCombinationIds.Contains(_internalId))
            {
                _internalId++;
                continue;
            }

            // _internalId is not advanced here. The next fallback call finds it in the set and
            // moves on, so 3001 is followed by 3002.
            _uniqueCombinationIds.Add(_internalId);
            return _internalId;
        }

        /// <summary>
        /// Evaluates a new or existing ID for the load combination.
        /// Creates a new dictionary entry if a (serializable) type is found and combination numbers are
        /// generated automatically.
        /// </summary>
        /// <param name="combination"></param>
        /// <returns></returns>
        private int EvaluateCombinationId(LoadCombination combination)
        {
            //Eevry load combination should have a unique id
            //If the combination has a name that is a number use that
            //If the combination has no valid name assign a number id (autogenerated combinations, such as in core)
            int id = 0;

            // check, if we have exported this before
            LoadCombinationSupplement supplement;
            // An id stored by an earlier export takes precedence over the name, which keeps
            // numbers stable between exports.
            if (new ElementDictionaryAccess(combination).deserializeFromDictionary(LoadCombinationSupplement.Key, out supplement))
            {
                id = supplement.BrareRio_Id;
            }

            // we have a valid ID
            if (id > 0)
            {
                if (!_uniqueCombinationIds.Contains(id))
                    _uniqueCombinationIds.Add(id);
                return id;
            }

            // The id is stored on the element only when the document can be changed. Otherwise it
            // holds for this run only and may differ next time.
            bool modifyable = combination.Document.IsModifiable && !combination.Document.IsReadOnly;

            // check, if the Id is a valid number we can use
            if (IsNumber(combination.Name))
            {
                int idFromName;
                int.TryParse(combination.Name, out idFromName);
                int availableId = idFromName;
                ElementDictionaryAccess dictAccess = new ElementDictionaryAccess(combination);
                LoadCombinationSupplement supple2;

                if (!dictAccess.deserializeFromDictionary(LoadCombinationSupplement.Key, out supple2) && modifyable)
                {
                    availableId = GetNextAvailableId(availableId);
                    var actType = CombinationRule.ActionTypeFromString(combination.GetType().ToString());
                    ElementDictionaryAccess dictAccessWrt = new ElementDictionaryAccess(combination);
                    dictAccessWrt.serializeToDictionary(LoadCombinationSupplement.Key, new LoadCombinationSupplement { BrareRio_Id = availableId, ActionType = actType });
                    return availableId;
                }
                else
                    return GetNextAvailableId(availableId);
            }
            else
            {
                // Combinations whose name is not a whole number take their id from the internal
                // counter, which starts at 3001.
                int availableId = GetNextAvailableId(_internalId);
                ElementDictionaryAccess dictAccess = new ElementDictionaryAccess(combination);
                LoadCombinationSupplement supple;

                if (!dictAccess.deserializeFromDictionary(LoadCombinationSupplement.Key, out supple) && modifyable)
                {
                    var actType = CombinationRule.ActionTypeFromString(combination.GetType().ToString());
                    ElementDictionaryAccess dictAccessWrt = new ElementDictionaryAccess(combination);
                    dictAccessWrt.serializeToDictionary(LoadCombinationSupplement.Key, new LoadCombinationSupplement { BrareRio_Id = availableId, ActionType = actType });
                }
                return availableId;
            }

        }

        /// <summary>
        /// Go recursively through the combination tree, and collect all load cases and factors
        /// </summary>
        /// <param name="combination">the combination to collect from</param>
        /// <param name="loadCases">the list of load cases</param>
        /// <param name="factors">the list of factors</param>
        private void ExtractComponents(LoadCombination combination, ref List<LoadCase> loadCases, ref List<double> factors)
        {
            // convert all components of this load combination to their load
            foreach (LoadComponent component in combination.GetComponents())
            {
                // Expand the component if it is a Load Combination
                List<Tuple<LoadCase, double>> components = ExtractNestedCombinations(component, component.Factor);

                // Merge existing and nested combinations
                foreach (Tuple<LoadCase, double> nestedComponent in components)
                {
                    // evaluate the position of the new component
                    IEnumerable<LoadCase> alreadyIsIn = loadCases.Where(lc => lc.Number == nestedComponent.Item1.Number);
                    // Load cases are matched by Number. A case reached twice, directly or through
                    // nested combinations, is listed once with the factors summed. Example: 1.35·G
                    // plus a nested 1.0·(1.5·G) gives G with 2.85.
                    if ( alreadyIsIn.Count() == 0)
                    {
                        // add the load case to the list
                        loadCases.Add(nestedComponent.Item1);
                        // loadCases and factors stay index-aligned, so factors[i] belongs to
                        // loadCases[i].
                        factors.Add(nestedComponent.Item2);
                    }
                    else
                    {
                        //Load case has been added before, sum the factors
                        int index = loadCases.IndexOf(alreadyIsIn.First());
                        factors[index] += nestedComponent.Item2;
                    }
                }
            }
        }

        /// <summary>
        /// Return true, if any of the list of load cases is in the active Load Case list
        /// </summary>
        /// <param name="loadcases"></param>
        /// <param name="filter_loadcases"></param>
        /// <returns></returns>
        private bool ContainsActiveLoadCases(List<LoadCase> loadcases, List<int> filter_loadcases)
        {
            // An empty list, or one with no case in the filter, gives false.
            foreach (LoadCase loadCase in loadcases)
            {
                if (filter_loadcases.Contains(loadCase.Number))
                    return true;
            }
            return false;
        }       

        /// <summary>
        /// Write all components of the list passed, using the factors
        /// </summary>
        /// <param name="loadCases"></param>
        /// <param name="factors"></param>
        /// <param name="writer">the stream writer</param>
        private void WriteComponents(List<LoadCase> loadCases, List<double> factors, List<int> filter_loadcases, StreamWriter writer, bool additionalComment = true)
        {
            // Relies on both lists having the same length and order, as ExtractComponents builds
            // them.
            for (int i = 0; i < loadCases.Count; i++)
            {
                LoadCase loadCase = loadCases[i];
                double factor = factors[i];
                
                //COPY definition for a combination component (Load Case)
                if (filter_loadcases.Contains(loadCase.Number))
                {
                    // The comment repeats the component as factor, name and number. Example: "COPY
                    // 2 1.50 $ 1.50Wind(2)".
                    writer.WriteLine("COPY {0} {1} $ {1}{2}({0})", loadCase.Number, FormatFactor(factor), loadCase.Name);
                }
                else
                {
                    // Left out when the whole combination is commented out, since its header line
                    // already says so.
                    if (additionalComment)
                        writer.WriteLine("$The LoadCase is not applied in this view");
                    writer.WriteLine("$COPY {0} {1} $ Formula: {1}{2}({0})", loadCase.Number, FormatFactor(factor), loadCase.Name);
                }
            }
        }

        /// <summary>
        /// Decomposes a LoadCombination to its nested load cases incluing the compound factors
        /// </summary>
        /// <param name="component"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        private List<Tuple<LoadCase, double>> ExtractNestedCombinations(LoadComponent component, double factor) 
        { 
            // Check if component is combination itself
            LoadCombination combo;
            // Factors multiply down the tree. Example: an outer 1.5 on a combination holding 0.8·Q
            // gives Q with 1.20. Only collected Combination-type elements are expanded.
            if (_mapElementId2LoadCombinations.TryGetValue(component.LoadCaseOrCombinationId, out combo))
            {
                List<Tuple<LoadCase, double>> combinations = new List<Tuple<LoadCase, double>>();
                foreach (LoadComponent subComponent in combo.GetComponents())
                {
                    combinations.AddRange(ExtractNestedCombinations(subComponent, subComponent.Factor * factor));
                }
                return combinations;
            }
            else
            {
                // It's a single load case
                IEnumerable<LoadCase> lc = _loadCases.Where(l => l.Id == component.LoadCaseOrCombinationId);
                // An id that is neither a collected combination nor a collected load case adds
                // nothing to the result.
                if (lc.Count() > 0)
                {
                    return new List<Tuple<LoadCase, double>>() { Tuple.Create(lc.First(), factor) };
                }
                else
                {
                    return new List<Tuple<LoadCase, double>>();
                }
            }
        }

        /// <summary>
        /// Compiles the name of a loadcombination out of its subcomponents
        /// </summary>
        /// <param name="combination"></param>
        /// <returns></returns>
        private string GetTitleOfComponents(LoadCombination combination)
        {
            // Unlike ExtractComponents, this does not merge: a case reached twice appears twice.
            // Example: "1.35G(1)+1.50Q(2)".
            string title = "";
            foreach (LoadComponent component in combination.GetComponents())
            {
                //Get all nested combinations
                List<Tuple<LoadCase, double>> subCombos = ExtractNestedCombinations(component, component.Factor);
                foreach (Tuple<LoadCase, double> nestedCombo in subCombos)
                { 
                    if (title.Length > 0)
                    {
                        title += "+";
                    }
                    title += FormatFactor(nestedCombo.Item2) + nestedCombo.Item1.Name + "(" + nestedCombo.Item1.Number.ToString() + ")";
                }
                
            }
            return title;
        }
    }
}
