// Reading the building manager's data from a system's database (missing from the repo): written from its caller BeamDesignCmd.
using System.Collections.Generic;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.Data.Info;

namespace BrareRio.DB
{
    public static class BuildingManagerCdb
    {
        /// <summary>
        /// The load cases stored in the database (with their action and id); an empty list when
        /// the database is not open.
        /// </summary>
        public static List<LoadCase> getLoadCaseInformation(ICdb cdb)
        {
            if (cdb == null)
                return new List<LoadCase>();
            using (var model = new AnalysisModel(cdb.getIndex()))
                return model.Result.GetLoadCases();
        }
    }
}
