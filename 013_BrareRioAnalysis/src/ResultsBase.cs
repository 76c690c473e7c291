/*
 * Maps an element guid string to its ElementResults, creating the entry on first use and keeping
 * the SourceResults it was built from; Count is the number of distinct guids.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    public abstract class ResultsBase
    {
        public SourceResults SrcResults { get; }
        public int Count { get { return _results.Count; } }
        private Dictionary<string, ElementResults> _results;
        public ResultsBase(SourceResults srcResults)
        {
            _results = new Dictionary<string, ElementResults>();
            SrcResults = srcResults;
        }

        public ElementResults GetElementResults(string guid)
        {
            ElementResults results = null;
            _results.TryGetValue(guid, out results);
            return results;
        }

        /// <summary>
        /// Delegates to ElementResults.AddElementResult, so a repeated category, result type and
        /// display type for the same guid keeps the first result.
        /// </summary>
        public void AddElementResult(string guid, CategoryType cat, ResultType rt, DisplayType dt, ElementResult result)
        {
            ElementResults results = GetElementResults(guid);
            if (results == null)
            {
                results = new ElementResults();
                _results.Add(guid, results);
            }
            results.AddElementResult(cat, rt, dt, result);
        }
    }
}
