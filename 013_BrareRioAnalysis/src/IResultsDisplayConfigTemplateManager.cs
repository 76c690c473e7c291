namespace BrareRio.Analysis
{
    using System.Collections.Generic;

    /// <summary>
    /// Provider that manages the templates for results display configuration.
    /// </summary>
    public interface IResultsDisplayConfigTemplateManager
    {
        /// <summary>
        /// Gets all stored templates.
        /// </summary>
        /// <returns>All templates.</returns>
        IEnumerable<ResultsDisplayConfigTemplate> GetTemplates();
        /// <summary>
        /// Gets a specific display configuration template.
        /// </summary>
        /// <param name="name">The name of the template.</param>
        /// <returns>The template.</returns>
        ResultsDisplayConfigTemplate GetTemplate(string name);

        /// <summary>
        /// Saves a display configuration template.
        /// </summary>
        /// <param name="name">Name of the template.</param>
        /// <param name="settings">The display configuration to save.</param>
        /// <returns>True if successful.</returns>
        bool SaveTemplate(string name, ResultsDisplayConfigContentDlgData settings);

        /// <summary>
        /// Deletes a template.
        /// </summary>
        /// <param name="name">Name of the template.</param>
        /// <returns>True if successful.</returns>
        bool DeleteTemplate(string name);
    }
}
