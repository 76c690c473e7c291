// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.ResultsPackageBuilder): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>Fills a results package; Finish stores it with the document's results.</summary>
    public class ResultsPackageBuilder
    {
        private readonly ResultsPackage _package;
        private readonly Action<ResultsPackage> _store;

        internal ResultsPackageBuilder(ResultsPackage package, Action<ResultsPackage> store)
        {
            _package = package;
            _store = store;
        }

        public void SetAnalysisName(string name) { _package.AnalysisName = name; }
        public void SetAnalysisInfo(string info) { _package.AnalysisInfo = info; }
        public void SetProviderName(string name) { _package.ProviderName = name; }
        public void SetVendorId(string id) { _package.VendorId = id; }
        public void SetVendorDescription(string description) { _package.VendorDescription = description; }
        public void SetCreationTime(DateTimeOffset time) { _package.CreationTime = time; }
        public void SetDescription(string description) { _package.Description = description; }
        public void SetResultsStatus(ResultsStatus status) { _package.Status = status; }
        public void SetModelName(string name) { _package.ModelName = name; }
        public void SetDesignOptionId(ElementId id) { _package.DesignOptionId = id; }

        public void AddMeasurement(string name, MeasurementResultType resultType, UnitType unitType, DisplayUnitType displayUnitType, MeasurementDependencyType dependency)
        {
            _package.Measurements[name] = resultType;
        }

        public void SetBarResult(ElementId elementId, ElementId loadCaseId, DomainResultType domain, IEnumerable<double> values)
        {
            _package.Set(elementId, loadCaseId, domain.ToString(), values);
        }

        public void SetBarResult(ElementId elementId, ElementId loadCaseId, LinearResultType resultType, IEnumerable<double> values)
        {
            _package.Set(elementId, loadCaseId, resultType.ToString(), values);
        }

        public void SetSurfaceResult(ElementId elementId, ElementId loadCaseId, DomainResultType domain, IEnumerable<double> values)
        {
            _package.Set(elementId, loadCaseId, domain.ToString(), values);
        }

        public void SetSurfaceResult(ElementId elementId, ElementId loadCaseId, SurfaceResultType resultType, IEnumerable<double> values)
        {
            _package.Set(elementId, loadCaseId, resultType.ToString(), values);
        }

        public void SetSurfaceResults(ElementId elementId, ElementId loadCaseId, SurfaceResults results)
        {
            _package.SurfaceResults[ResultsPackage.Key(elementId, loadCaseId, "Surface")] = results;
        }

        /// <summary>A result of a kind the package declares by name (AddMeasurement).</summary>
        public void SetArbitraryResult(ElementId elementId, ElementId loadCaseId, string name, IEnumerable<double> values)
        {
            _package.Set(elementId, loadCaseId, name, values);
        }

        public ResultsPackage Finish()
        {
            _store(_package);
            return _package;
        }
    }
}
