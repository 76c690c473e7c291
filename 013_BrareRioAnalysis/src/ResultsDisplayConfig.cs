namespace BrareRio.Analysis
{
    using BrareRio.Analysis.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Configuration of results to display.
    /// </summary>
    public class ResultsDisplayConfig
    {
        /// <summary>
        /// Holds one list of results to display per CategoryType. The constructor fills every key,
        /// so the indexer never throws for a defined enum value.
        /// </summary>
        Dictionary<CategoryType, List<(ResultType, DisplayType, DisplayValue, ResultTypeStyle)>> _toDisplay;

        /// <summary>
        /// Class for configuring which results to display.
        /// </summary>
        public ResultsDisplayConfig()
        {
            _toDisplay = new Dictionary<CategoryType, List<(ResultType, DisplayType, DisplayValue, ResultTypeStyle)>>();
            foreach (CategoryType item in Enum.GetValues(typeof(CategoryType)).Cast<CategoryType>())
            {
                _toDisplay.Add(item, new List<(ResultType, DisplayType, DisplayValue, ResultTypeStyle)>());
            }
        }

        /// <summary>
        /// Adds a result to display.
        /// </summary>
        /// <param name="ct">The category type.</param>
        /// <param name="rt">The result type.</param>
        /// <param name="dt">The display type.</param>
        /// <param name="dv">The display value.</param>
        /// <param name="styles">Dictionary in which the styles for the result are saved .</param>
        public void Add(CategoryType ct, ResultType rt, DisplayType dt, DisplayValue dv, Dictionary<(CategoryType, ResultType, DisplayType, DisplayValue), ResultTypeStyle> styles)
        {
            // When no style is stored for the key, a new default ResultTypeStyle is used. That new
            // style is not added back into the styles dictionary.
            styles.TryGetValue((ct, rt, dt, dv), out ResultTypeStyle style);
            if (style == null)
            {
                style = new ResultTypeStyle();
            }
            // Duplicates are not checked; adding the same result twice lists it twice.
            _toDisplay[ct].Add((rt, dt, dv, style));
        }

        /// <summary>
        /// Gets the configuration to display results.
        /// </summary>
        /// <param name="cat">The category.</param>
        /// <returns>List of results to display.</returns>
        public List<(ResultType ResultType, DisplayType DisplayType, DisplayValue DisplayValue, ResultTypeStyle Style)> GetDisplayConfig(CategoryType cat)
        {
            // The live list is returned, so changes made by the caller change this configuration.
            return _toDisplay[cat];
        }
    }
}
