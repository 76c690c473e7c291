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
        public Guid GUID => Guid;
        public string ModelInfo { get; internal set; }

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

        internal const string BarNodeLocation = "BarNode.Location_X";
        internal const string SurfaceNodeLocation = "SurfaceNode.Location_";

        private IEnumerable<(int Element, int LoadCase, string Kind)> keys() =>
            Values.Keys.Concat(SurfaceResults.Keys).Select(k => k.Split(new[] { '/' }, 3)).Select(p => (int.Parse(p[0]), int.Parse(p[1]), p[2]));

        private static ElementId id(int value) => value == -1 ? null : new ElementId(value);

        /// <summary>The load cases results were set for (not the results without a load case).</summary>
        public IList<ElementId> LoadCaseIds => keys().Where(k => k.LoadCase != -1).Select(k => k.LoadCase).Distinct().Select(i => new ElementId(i)).ToList();

        /// <summary>Per element of the filter (in its order), the load cases it has results for, restricted to the load case filter unless it is empty.</summary>
        private IEnumerable<(ElementId Element, ElementId LoadCase)> selection(IList<ElementId> elementIds, IList<ElementId> loadCaseIds)
        {
            var all = keys().ToList();
            foreach (var elementId in elementIds)
                foreach (var lc in all.Where(k => k.Element == elementId.IntegerValue).Select(k => k.LoadCase).Distinct().OrderBy(i => i))
                    if (loadCaseIds == null || loadCaseIds.Count == 0 || loadCaseIds.Any(l => l.IntegerValue == lc))
                        yield return (elementId, id(lc));
        }

        /// <summary>The values of a kind for element and load case; the coordinates fall back to those set without a load case.</summary>
        private IList<double> values(ElementId elementId, ElementId loadCaseId, string kind, bool fallBack = false) =>
            GetValues(elementId, loadCaseId, kind) ?? (fallBack && loadCaseId != null ? GetValues(elementId, null, kind) : null);

        private static double surfaceValue(SurfacePointResults p, SurfaceResultType type)
        {
            switch (type)
            {
                case SurfaceResultType.SurfaceForceNxx: return p.Fxx;
                case SurfaceResultType.SurfaceForceNyy: return p.Fyy;
                case SurfaceResultType.SurfaceForceNxy: return p.Fxy;
                case SurfaceResultType.SurfaceForceMx: return p.Qxx;
                case SurfaceResultType.SurfaceForceMy: return p.Qyy;
                case SurfaceResultType.SurfaceForceMxx: return p.Mxx;
                case SurfaceResultType.SurfaceForceMyy: return p.Myy;
                case SurfaceResultType.SurfaceForceMxy: return p.Mxy;
                default: return double.NaN;
            }
        }

        private SurfaceGraph surfaceGraph(ElementId elementId, ElementId loadCaseId, string kind, SurfaceResultType type)
        {
            var vals = values(elementId, loadCaseId, kind);
            var x = values(elementId, loadCaseId, DomainResultType.Location_X.ToString(), true);
            var y = values(elementId, loadCaseId, DomainResultType.Location_Y.ToString(), true);
            var z = values(elementId, loadCaseId, DomainResultType.Location_Z.ToString(), true);
            var surface = GetSurfaceResults(elementId, loadCaseId);
            if (vals == null && surface != null && type != 0 && !double.IsNaN(surfaceValue(surface.Points.FirstOrDefault() ?? new SurfacePointResults(0, 0, 0), type)))
                vals = surface.Points.Select(p => surfaceValue(p, type)).ToList();
            if (vals == null)
                return null;
            IList<XYZ> points = x != null && y != null && z != null && x.Count == vals.Count
                ? x.Select((v, i) => new XYZ(v, y[i], z[i])).ToList()
                : surface != null && surface.Points.Count == vals.Count ? surface.Points.Select(p => new XYZ(p.X, p.Y, p.Z)).ToList() : new List<XYZ>();
            return new SurfaceGraph { ElementId = elementId, LoadCaseId = loadCaseId, Name = kind, ResultType = type, Points = points, Values = vals.ToList() };
        }

        private LineGraph lineGraph(ElementId elementId, ElementId loadCaseId, string kind, LinearResultType type)
        {
            var vals = values(elementId, loadCaseId, kind);
            if (vals == null)
                return null;
            var u = values(elementId, loadCaseId, DomainResultType.Location_X.ToString(), true);
            return new LineGraph { ElementId = elementId, LoadCaseId = loadCaseId, Name = kind, ResultType = type, Points = vals.Select((v, i) => new UV(u != null && i < u.Count ? u[i] : 0.0, v)).ToList() };
        }

        public IList<LineGraph> GetLineGraphs(IList<ElementId> elementIds, IList<ElementId> loadCaseIds, IList<LinearResultType> resultTypes) =>
            selection(elementIds, loadCaseIds).SelectMany(s => resultTypes.Select(t => lineGraph(s.Element, s.LoadCase, t.ToString(), t))).Where(g => g != null).ToList();

        public IList<LineGraph> GetLineGraphs(IList<ElementId> elementIds, IList<ElementId> loadCaseIds, IList<string> measurementNames, LineGraphParameters parameters) =>
            selection(elementIds, loadCaseIds).SelectMany(s => measurementNames.Select(n => lineGraph(s.Element, s.LoadCase, n, 0))).Where(g => g != null).ToList();

        public IList<SurfaceGraph> GetSurfaceGraphs(IList<ElementId> elementIds, IList<ElementId> loadCaseIds, IList<SurfaceResultType> resultTypes) =>
            GetSurfaceGraphs(elementIds, loadCaseIds, resultTypes, new SurfaceGraphParameters(UnitsSystem.SI));

        public IList<SurfaceGraph> GetSurfaceGraphs(IList<ElementId> elementIds, IList<ElementId> loadCaseIds, IList<SurfaceResultType> resultTypes, SurfaceGraphParameters parameters) =>
            selection(elementIds, loadCaseIds).SelectMany(s => resultTypes.Select(t => surfaceGraph(s.Element, s.LoadCase, t.ToString(), t))).Where(g => g != null).ToList();

        public IList<SurfaceGraph> GetSurfaceGraphs(IList<ElementId> elementIds, IList<ElementId> loadCaseIds, IList<string> measurementNames, SurfaceGraphParameters parameters) =>
            selection(elementIds, loadCaseIds).SelectMany(s => measurementNames.Select(n => surfaceGraph(s.Element, s.LoadCase, n, 0))).Where(g => g != null).ToList();

        /// <summary>One result per node and result type of the bars' support reactions.</summary>
        public IList<BarNodeResult> GetBarNodeResults(IList<ElementId> elementIds, IList<ElementId> loadCaseIds, IList<LinearResultType> resultTypes)
        {
            var ret = new List<BarNodeResult>();
            foreach (var s in selection(elementIds, loadCaseIds))
            {
                var x = values(s.Element, s.LoadCase, BarNodeLocation);
                if (x == null)
                    continue;
                foreach (var t in resultTypes)
                {
                    var vals = values(s.Element, s.LoadCase, t.ToString());
                    if (vals != null)
                        ret.AddRange(vals.Select((v, i) => new BarNodeResult { ElementId = s.Element, LoadCaseId = s.LoadCase, Name = t.ToString(), ResultType = t, X = x[i], Value = v }));
                }
            }
            return ret;
        }

        /// <summary>One result per node and result type of the surfaces' support reactions.</summary>
        public IList<SurfaceNodeResult> GetSurfaceNodeResults(IList<ElementId> elementIds, IList<ElementId> loadCaseIds, IList<SurfaceResultType> resultTypes)
        {
            var ret = new List<SurfaceNodeResult>();
            foreach (var s in selection(elementIds, loadCaseIds))
            {
                var x = values(s.Element, s.LoadCase, SurfaceNodeLocation + "X");
                var y = values(s.Element, s.LoadCase, SurfaceNodeLocation + "Y");
                var z = values(s.Element, s.LoadCase, SurfaceNodeLocation + "Z");
                if (x == null || y == null || z == null)
                    continue;
                foreach (var t in resultTypes)
                {
                    var vals = values(s.Element, s.LoadCase, t.ToString());
                    if (vals != null)
                        ret.AddRange(vals.Select((v, i) => new SurfaceNodeResult { ElementId = s.Element, LoadCaseId = s.LoadCase, Name = t.ToString(), ResultType = t, X = x[i], Y = y[i], Z = z[i], Value = v }));
                }
            }
            return ret;
        }
    }
}
