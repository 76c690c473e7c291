using BrareRio.DBUtils;
using System;
using System.Collections.Generic;
using System.Linq;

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
            yield return new ResultsDisplayConfigTemplate { Name = "PROPS_FORCES_TEMPLATES", IsBuiltInTemplate = true, Data = new ResultsDisplayConfigContentDlgData(CaseType.Loadcase) };
            yield return new ResultsDisplayConfigTemplate { Name = "PROPS_REINFORCEMENT_TEMPLATES", IsBuiltInTemplate = true, Data = new ResultsDisplayConfigContentDlgData(CaseType.Designcase) };
        }

        /// <summary>
        /// The results of the built-in template of a case mode: for load cases the forces of members
        /// (beams, columns) and areas (slabs, walls), for design cases their reinforcement; each as
        /// scalar nodal results, with the display values named after its kind.
        /// </summary>
        public static IEnumerable<(CategoryType, ResultType, DisplayType, DisplayValue)> GetBuiltInResults(CaseType caseMode)
        {
            var kinds = caseMode == CaseType.Loadcase
                ? new[] { (CategoryType.beam, "member_"), (CategoryType.column, "member_"), (CategoryType.slab, "area_"), (CategoryType.wall, "area_") }
                : new[] { (CategoryType.reinforcement_beam, "reinforcement_beam_"), (CategoryType.reinforcement_column, "reinforcement_column_"), (CategoryType.reinforcement_slab, "reinforcement_area_"), (CategoryType.reinforcement_wall, "reinforcement_area_") };
            return from kind in kinds
                   from DisplayValue dv in Enum.GetValues(typeof(DisplayValue))
                   where dv.ToString().StartsWith(kind.Item2) && dv != DisplayValue.area_MESH
                   select (kind.Item1, ResultType.Nodal, DisplayType.scalar, dv);
        }
    }
}
