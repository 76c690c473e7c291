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
        public void SetModelInfo(string info) { _package.ModelInfo = info; }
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

        /// <summary>Bar forces at stations: kept as the stations (Location_X) and the force kinds along the bar.</summary>
        public void SetBarResults(ElementId elementId, ElementId loadCaseId, BarResultsByPoints results)
        {
            _package.Set(elementId, loadCaseId, DomainResultType.Location_X.ToString(), results.Points.Select(p => p.Position));
            _package.Set(elementId, loadCaseId, LinearResultType.BarForceNStart.ToString(), results.Points.Select(p => p.Fx));
            _package.Set(elementId, loadCaseId, LinearResultType.BarForceVyStart.ToString(), results.Points.Select(p => p.Fy));
            _package.Set(elementId, loadCaseId, LinearResultType.BarForceVzStart.ToString(), results.Points.Select(p => p.Fz));
            _package.Set(elementId, loadCaseId, LinearResultType.BarForceMyStart.ToString(), results.Points.Select(p => p.My));
            _package.Set(elementId, loadCaseId, LinearResultType.BarForceMzStart.ToString(), results.Points.Select(p => p.Mz));
        }

        /// <summary>Bar support reactions at nodes: kept as the node stations and the reaction kinds.</summary>
        public void SetBarResults(ElementId elementId, ElementId loadCaseId, BarResultsInNodes results)
        {
            _package.Set(elementId, loadCaseId, ResultsPackage.BarNodeLocation, results.Nodes.Select(n => n.Position));
            _package.Set(elementId, loadCaseId, LinearResultType.BarForceReactionN.ToString(), results.Nodes.Select(n => n.ReactionFx));
            _package.Set(elementId, loadCaseId, LinearResultType.BarForceReactionVy.ToString(), results.Nodes.Select(n => n.ReactionFy));
            _package.Set(elementId, loadCaseId, LinearResultType.BarForceReactionVz.ToString(), results.Nodes.Select(n => n.ReactionFz));
            _package.Set(elementId, loadCaseId, LinearResultType.BarForceReactionMx.ToString(), results.Nodes.Select(n => n.ReactionMx));
            _package.Set(elementId, loadCaseId, LinearResultType.BarForceReactionMy.ToString(), results.Nodes.Select(n => n.ReactionMy));
            _package.Set(elementId, loadCaseId, LinearResultType.BarForceReactionMz.ToString(), results.Nodes.Select(n => n.ReactionMz));
        }

        /// <summary>Surface support reactions at nodes: kept as the node coordinates and the reaction kinds (SurfaceFree*).</summary>
        public void SetSurfaceResults(ElementId elementId, ElementId loadCaseId, IList<SurfaceNodeResults> results)
        {
            _package.Set(elementId, loadCaseId, ResultsPackage.SurfaceNodeLocation + "X", results.Select(n => n.X));
            _package.Set(elementId, loadCaseId, ResultsPackage.SurfaceNodeLocation + "Y", results.Select(n => n.Y));
            _package.Set(elementId, loadCaseId, ResultsPackage.SurfaceNodeLocation + "Z", results.Select(n => n.Z));
            _package.Set(elementId, loadCaseId, SurfaceResultType.SurfaceFreeNx.ToString(), results.Select(n => n.ReactionFx));
            _package.Set(elementId, loadCaseId, SurfaceResultType.SurfaceFreeNy.ToString(), results.Select(n => n.ReactionFy));
            _package.Set(elementId, loadCaseId, SurfaceResultType.SurfaceFreeNxy.ToString(), results.Select(n => n.ReactionFz));
            _package.Set(elementId, loadCaseId, SurfaceResultType.SurfaceFreeMx.ToString(), results.Select(n => n.ReactionMx));
            _package.Set(elementId, loadCaseId, SurfaceResultType.SurfaceFreeMy.ToString(), results.Select(n => n.ReactionMy));
            _package.Set(elementId, loadCaseId, SurfaceResultType.SurfaceFreeMxy.ToString(), results.Select(n => n.ReactionMz));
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
