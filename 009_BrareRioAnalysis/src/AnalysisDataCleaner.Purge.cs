using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    public partial class AnalysisDataCleaner
    {
        /// <summary>
        /// Removes the data of the chosen candidates (ids of GetCandidates): 1 the CDBase entries and
        /// mappings, 2 the designs, 4 the structural properties of the elements, 8 the project
        /// parameters. False when a removal fails.
        /// </summary>
        public bool PerformCleaning(List<int> ids)
        {
            try
            {
                if (ids.Contains(1))
                {
                    DeleteMaterials();
                    DeleteCrossSections();
                    DeleteActions();
                }
                if (ids.Contains(2))
                {
                    AnalysisDesignManager.Instance.Clear();
                }
                if (ids.Contains(4))
                {
                    var pm = new Properties.PropertyManager(_doc);
                    using (Transaction t = new Transaction(_doc, "Purge Structural Properties"))
                    {
                        t.Start();
                        int nof_removed = 0;
                        foreach (Element element in new FilteredElementCollector(_doc).WhereElementIsNotElementType())
                        {
                            if (pm.RemoveProperties(element))
                                nof_removed++;
                        }
                        t.Commit();
                        Application.Instance.logMessage(string.Format("Removed {0} Structural Properties from Revit Document.", nof_removed));
                    }
                }
                if (ids.Contains(8))
                {
                    // a choice with every flag off removes all project parameters
                    new ProjectParameterChoice().WriteToDocument(_doc);
                }
                return true;
            }
            catch (Exception ex)
            {
                Application.Instance.logError("AnalysisDataCleaner.PerformCleaning: " + ex.Message);
                return false;
            }
        }
    }
}
