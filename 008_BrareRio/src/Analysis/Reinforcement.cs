/*
 * Exposes Dynamo queries that open the model's database file at model.path, wrap its index in an
 * analysis model and flatten design cases or per-element reinforcement results into rows of plain
 * objects. Every method follows the same path: open FileCdb, check the open result, build
 * AnalysisModel from db.Index, call the matching Result query, then copy each record's fields into
 * a List<object>. The nested using blocks dispose AnalysisModel before FileCdb. When the file does
 * not open, an empty list comes back instead of an error. Beam, column and design element queries
 * log exceptions through App.Instance and rethrow them, while the design case and area queries let
 * exceptions pass unlogged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Runtime;

using App = BrareRio.Application;

namespace BrareRio.Analysis
{
    public static class Reinforcement
    {
        /// <summary>
        /// List of all design cases and load cases of the model
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public static List<List<object>> GetDesignCases(Model model)
        {
            // Stays empty if the open fails, so callers cannot tell a file that would not open
            // from a model with no design cases.
            List<List<object>> res = new List<List<object>>();

            using (BrareRio.DB.FileCdb db = new BrareRio.DB.FileCdb())
            {
                // Only NO_ERROR goes on to read results; any other CdbError skips straight to
                // returning the empty list.
                if (db.open(model.path) == DB.CdbError.NO_ERROR)
                {
                    // Nesting this using inside the FileCdb one means the analysis model is
                    // disposed while db is still open.
                    using (var cdb = new BrareRio.Analysis.Data.AnalysisModel(db.Index))
                    {
                        List<Analysis.Data.Info.DesignCase> dc = cdb.Result.GetDesignCases();
                        foreach (BrareRio.Analysis.Data.Info.DesignCase d in dc)
                        {

                            // Each row is [Id, Name, Type], and Type goes in as its string form
                            // rather than the enum value.
                            List<object> entry = new List<object>();
                            entry.Add(d.Id);
                            entry.Add(d.Name);
                            entry.Add(d.Type.ToString());
                            res.Add(entry);
                        }
                    }
                }
            }
            // Holds one row per design case in the order the query returned them.
            return res;
        }

        /// <summary>
        /// Reinforcement of areas.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public static List<List<object>> GetAreaReinforcement(Model model, List<int> designCases)
        {

            List<List<object>> res = new List<List<object>>();
            using (BrareRio.DB.FileCdb db = new BrareRio.DB.FileCdb())
            {
                if (db.open(model.path) == DB.CdbError.NO_ERROR)
                {
                    using (var cdb = new BrareRio.Analysis.Data.AnalysisModel(db.Index))
                    {
                        // The designCases list is handed over unchanged, so any filtering or
                        // handling of an empty list happens inside the query, not here.
                        List<Analysis.Data.AreaReinforcement> reinf = cdb.Result.GetAreaReinforcement(designCases);


                        foreach (BrareRio.Analysis.Data.AreaReinforcement r in reinf)
                        {

                            // Each row has ten positional entries: Guid, design case, Id, node Id,
                            // then the four upper and lower longitudinal and transverse values,
                            // the stirrup value and the determinant. Consumers index by position,
                            // so reordering these Add calls changes what every downstream index
                            // means.
                            List<object> entry = new List<object>();
                            entry.Add(r.Guid);
                            entry.Add(r.DesignCase);
                            entry.Add(r.Id);
                            entry.Add(r.NodeId);
                            entry.Add(r.LongitudinalUpperASO);
                            entry.Add(r.TransverseUpperASQ);
                            entry.Add(r.LongitudinalLowerASU);
                            entry.Add(r.TransverseLowerASQ);
                            entry.Add(r.TransverseStirrupASS);
                            entry.Add(r.AreaDeterminant);

                            res.Add(entry);
                        }
                    }
                }
            }
            // Empty both when the file fails to open and when the query finds no records.
            return res;

        }

        /// <summary>
        /// Reinforcement of beams.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public static List<List<object>> GetBeamReinforcement(Model model, List<int> designCases)
        {

            List<List<object>> res = new List<List<object>>();
            try
            {
                using (BrareRio.DB.FileCdb db = new BrareRio.DB.FileCdb())
                {
                    if (db.open(model.path) == DB.CdbError.NO_ERROR)
                    {
                        using (var cdb = new BrareRio.Analysis.Data.AnalysisModel(db.Index))
                        {
                            // Same pattern as the area query, but wrapped in try so failures are
                            // logged before they propagate.
                            List<Analysis.Data.BeamReinforcement> reinf = cdb.Result.GetBeamReinforcement(designCases);
                            foreach (BrareRio.Analysis.Data.BeamReinforcement r in reinf)
                            {
                                // Each row has nine positional entries: Guid, design case, Id, Xi,
                                // lower, upper and lateral longitudinal values, stirrup value and
                                // Influence.
                                List<object> entry = new List<object>();
                                entry.Add(r.Guid);
                                entry.Add(r.DesignCase);
                                entry.Add(r.Id);
                                entry.Add(r.Xi);
                                entry.Add(r.LongitudinalLowerAs);
                                entry.Add(r.LongitudinalUpperAs);
                                entry.Add(r.LongitudinalLateralAs);
                                entry.Add(r.TransverseStirrupAsw);
                                entry.Add(r.Influence);
                                res.Add(entry);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Only the message text is logged, and the rethrown Exception carries e.ToString()
                // as its message. Callers therefore get a plain Exception, with the original type
                // and stack trace turned into text.
                App.Instance.logMessage(String.Format("Dynamo: GetBeamReinforceemnt(): {0}", e.Message));
                throw new Exception(e.ToString());
            }


            // Reached only when no exception was thrown, including when the open failed and
            // nothing was read.
            return res;

        }

        /// <summary>
        /// Reinforcement of columns.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public static List<List<object>> GetColumnReinforcement(Model model, List<int> designCases)
        {

            List<List<object>> res = new List<List<object>>();
            try
            {
                using (BrareRio.DB.FileCdb db = new BrareRio.DB.FileCdb())
                {
                    if (db.open(model.path) == DB.CdbError.NO_ERROR)
                    {
                        using (var cdb = new BrareRio.Analysis.Data.AnalysisModel(db.Index))
                        {
                            List<Analysis.Data.ColumnReinforcement> reinf = cdb.Result.GetColumnReinforcement(designCases);
                            foreach (BrareRio.Analysis.Data.ColumnReinforcement r in reinf)
                            {
                                // Each row has eight positional entries: Guid, design case, Id,
                                // Xi, longitudinal, constructive and shear values, then Influence.
                                List<object> entry = new List<object>();
                                entry.Add(r.Guid);
                                entry.Add(r.DesignCase);
                                entry.Add(r.Id);
                                entry.Add(r.Xi);
                                entry.Add(r.LongitudinalAs);
                                entry.Add(r.ConstructiveAs);
                                entry.Add(r.ShearReinforcement);
                                entry.Add(r.Influence);
                                res.Add(entry);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Logs the message, then wraps the full exception text in a new Exception, as the
                // beam query does.
                App.Instance.logMessage(String.Format("Dynamo: GetColumnReinforcement(): {0}", e.Message));
                throw new Exception(e.ToString());
            }

            return res;

        }

        /// <summary>
        /// Reinforcement of (design)elements (walls).
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public static List<List<object>> GetDesignElementReinforcement(Model model, List<int> designCases)
        {

            List<List<object>> res = new List<List<object>>();
            try
            {
                using (BrareRio.DB.FileCdb db = new BrareRio.DB.FileCdb())
                {
                    if (db.open(model.path) == DB.CdbError.NO_ERROR)
                    {
                        using (var cdb = new BrareRio.Analysis.Data.AnalysisModel(db.Index))
                        {
                            List<Analysis.Data.DesignElementReinforcement> reinf = cdb.Result.GetDesignElementReinforcement(designCases);
                            foreach (BrareRio.Analysis.Data.DesignElementReinforcement r in reinf)
                            {
                                // Each row has eight positional entries: Guid, design case, Id,
                                // Xi, the two longitudinal values, the stirrup value and
                                // Influence.
                                List<object> entry = new List<object>();
                                entry.Add(r.Guid);
                                entry.Add(r.DesignCase);
                                entry.Add(r.Id);
                                entry.Add(r.Xi); 
                                entry.Add(r.LongitudinalAs1); 
                                entry.Add(r.LongitudinalAs2); 
                                entry.Add(r.TransverseStirrupAsw); 
                                entry.Add(r.Influence); 
                                res.Add(entry);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Logging comes before the rethrow, so the message is recorded even if the caller
                // swallows the exception.
                App.Instance.logMessage(String.Format("Dynamo: GetDesignElementReinforcement(): {0}", e.Message));
                throw new Exception(e.ToString());
            }

            // Reached only without an exception, so any rows gathered before a failure are
            // discarded rather than returned.
            return res;

        }
    }
}
