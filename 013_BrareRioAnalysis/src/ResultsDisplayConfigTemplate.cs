using BrareRio.DBUtils;
using System;
using System.Collections.Generic;

namespace BrareRio.Analysis
{
    /// <summary>
    /// A named set of display settings. Built-in templates ship with the add-in; the user's own are
    /// stored in the document (StorableDataHelper).
    /// </summary>
    [Serializable]
    public class ResultsDisplayConfigTemplate : IStorableData
    {
        private static readonly Guid s_schemaGuid = new Guid("4b1f6c2e-8d3a-4e57-9a61-0c2d7e5f3b18");

        public string Name { get; set; } = string.Empty;

        public bool IsBuiltInTemplate { get; set; }

        public ResultsDisplayConfigContentDlgData Data { get; set; } = new ResultsDisplayConfigContentDlgData();

        Guid IStorableData.SchemaGUID => s_schemaGuid;
        int IStorableData.ElementId { get; set; }
        string IStorableData.ElementName => Name;
        System.Runtime.Serialization.SerializationBinder IStorableData.Binder => null;

        public static ResultsDisplayConfigTemplate Create(string name)
        {
            return new ResultsDisplayConfigTemplate { Name = name };
        }

        /// <summary>
        /// One built-in template per case type: forces for load cases, reinforcement for design
        /// cases. Their names are text keys (STR_&lt;Name&gt;).
        /// </summary>
        public static IEnumerable<ResultsDisplayConfigTemplate> GetBuiltInTemplates()
        {
            yield return new ResultsDisplayConfigTemplate { Name = "PROPS_FORCES_TEMPLATES", IsBuiltInTemplate = true, Data = new ResultsDisplayConfigContentDlgData { CaseMode = CaseType.Loadcase } };
            yield return new ResultsDisplayConfigTemplate { Name = "PROPS_REINFORCEMENT_TEMPLATES", IsBuiltInTemplate = true, Data = new ResultsDisplayConfigContentDlgData { CaseMode = CaseType.Designcase } };
        }
    }
}
