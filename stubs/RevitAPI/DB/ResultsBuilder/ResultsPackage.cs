// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.ResultsPackage): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>A finished results package: its values per element, load case (none for -1) and result kind.</summary>
    public class ResultsPackage
    {
        internal ResultsPackage(Guid guid, string name, UnitsSystem units, ResultsPackageTypes type)
        {
            Guid = guid;
            Name = name;
            UnitsSystem = units;
            Type = type;
        }

        public Guid Guid { get; }
        public string Name { get; }
        public UnitsSystem UnitsSystem { get; }
        public ResultsPackageTypes Type { get; }

        public ResultsPackageTypes ResultsPackageType => Type;

        public string AnalysisName { get; internal set; }
        public string AnalysisInfo { get; internal set; }
        public string ProviderName { get; internal set; }
        public string VendorId { get; internal set; }
        public string VendorDescription { get; internal set; }
        public DateTimeOffset CreationTime { get; internal set; }
        public string Description { get; internal set; }
        public ResultsStatus Status { get; internal set; }
        public string ModelName { get; internal set; }
        public ElementId DesignOptionId { get; internal set; }

        internal Dictionary<string, MeasurementResultType> Measurements { get; } = new Dictionary<string, MeasurementResultType>();
        internal Dictionary<string, IList<double>> Values { get; } = new Dictionary<string, IList<double>>();
        internal Dictionary<string, SurfaceResults> SurfaceResults { get; } = new Dictionary<string, SurfaceResults>();

        internal static string Key(ElementId elementId, ElementId loadCaseId, string kind)
        {
            return (elementId?.IntegerValue ?? -1) + "/" + (loadCaseId?.IntegerValue ?? -1) + "/" + kind;
        }

        internal void Set(ElementId elementId, ElementId loadCaseId, string kind, IEnumerable<double> values)
        {
            Values[Key(elementId, loadCaseId, kind)] = values.ToList();
        }

        /// <summary>The values of one result kind (a LinearResultType, SurfaceResultType, DomainResultType or measurement name); null if none were set.</summary>
        public IList<double> GetValues(ElementId elementId, ElementId loadCaseId, string kind)
        {
            return Values.TryGetValue(Key(elementId, loadCaseId, kind), out IList<double> values) ? values : null;
        }

        public SurfaceResults GetSurfaceResults(ElementId elementId, ElementId loadCaseId)
        {
            return SurfaceResults.TryGetValue(Key(elementId, loadCaseId, "Surface"), out SurfaceResults results) ? results : null;
        }
    }
}
