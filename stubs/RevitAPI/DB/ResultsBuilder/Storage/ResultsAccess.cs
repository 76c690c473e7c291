// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.Storage.ResultsAccess): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB.ResultsBuilder.Storage
{
    /// <summary>The results packages of a document.</summary>
    public class ResultsAccess
    {
        private static readonly ConditionalWeakTable<Document, List<ResultsPackage>> s_packages = new ConditionalWeakTable<Document, List<ResultsPackage>>();

        private readonly List<ResultsPackage> _packages;

        private ResultsAccess(List<ResultsPackage> packages)
        {
            _packages = packages;
        }

        public static ResultsAccess CreateResultsAccess(Document document)
        {
            return new ResultsAccess(s_packages.GetOrCreateValue(document));
        }

        public IEnumerable<ResultsPackage> ResultsPackages => _packages;

        /// <summary>A package built here is stored when its builder finishes; one with the same guid is replaced.</summary>
        public ResultsPackageBuilder CreateResultsPackage(Guid guid, string name, UnitsSystem units, ResultsPackageTypes type)
        {
            var package = new ResultsPackage(guid, name, units, type);
            return new ResultsPackageBuilder(package, p =>
            {
                _packages.RemoveAll(o => o.Guid == p.Guid);
                _packages.Add(p);
            });
        }

        public ResultsPackage GetResultsPackage(string name)
        {
            return _packages.FirstOrDefault(p => p.Name == name);
        }

        public ResultsPackage GetResultsPackage(Guid guid)
        {
            return _packages.FirstOrDefault(p => p.Guid == guid);
        }
    }
}
