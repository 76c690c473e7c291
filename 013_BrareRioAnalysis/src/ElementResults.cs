/*
 * Stores one ElementResult per element, keyed first by category and then by the pair of result
 * type and display type; lookups return null when either level is missing.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    public class ElementResults
    {
        Dictionary<CategoryType, Dictionary<(ResultType, DisplayType), ElementResult>> _results;
        public ElementResults()
        {
            _results = new Dictionary<CategoryType, Dictionary<(ResultType, DisplayType), ElementResult>>();
        }

        public List<CategoryType> GetCategories()
        {
            return _results.Keys.ToList();
        }

        public ElementResult GetElementResult(CategoryType ct, ResultType rt, DisplayType dt)
        {
            ElementResult result = null;
            Dictionary<(ResultType, DisplayType), ElementResult> dict;
            if (_results.TryGetValue(ct, out dict))
            {
                // can be null if not found
                dict.TryGetValue((rt, dt), out result);
            }
            return result;
        }

        /// <summary>
        /// Creates the inner dictionary on the first result for a category. A later result for the
        /// same (ResultType, DisplayType) pair is ignored, so the first one added stays.
        /// </summary>
        public void AddElementResult(CategoryType ct, ResultType rt, DisplayType dt, ElementResult res)
        {
            Dictionary<(ResultType, DisplayType), ElementResult> dict = null;
            _results.TryGetValue(ct, out dict);
            if (dict == null)
            {
                dict = new Dictionary<(ResultType, DisplayType), ElementResult>();
                _results.Add(ct, dict);
            }
            ElementResult er = null;
            dict.TryGetValue((rt, dt), out er);
            if (er == null)
            {
                dict.Add((rt, dt), res);
            }
        }
    }
}
