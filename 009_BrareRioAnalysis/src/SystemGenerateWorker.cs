using System.Collections.Generic;
using Autodesk.Revit.DB;
using BrareRio.DB;
using BrareRio.DBUtils;
using Supplements = BrareRio.Revit.Supplements;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The members of the system generation that the recent-errors command (DisplayErrorMessages)
    /// calls; written from that caller. The generation itself stands in the other
    /// SystemGenerateWorker files.
    /// </summary>
    public static partial class SystemGenerateWorker
    {
        /// <summary>
        /// Queues the solver's error records of the system database as failure messages of the
        /// document, in the failure queue the command then shows. Records the failure mapping does
        /// not know are left out. A null list is a no-op.
        /// </summary>
        public static void AddCdbMessages(Document doc, IList<CdbErrorData> errors)
        {
            if (errors == null)
                return;

            foreach (CdbErrorData error in errors)
            {
                Supplements.FailureHandler.FailureCode code = Supplements.FailureHandler.MapCdbMessage(error.ProgramName, error.Level, error.ErrorNumber);
                if (code == Supplements.FailureHandler.FailureCode.Unknown)
                    continue;

                // The elements the record names (by GUID), as their analytical models where they have one.
                var elements = new List<ElementId>();
                foreach (CdbErrorData.ElemData e in error.Elements)
                {
                    Element element = string.IsNullOrEmpty(e.Guid) ? null : doc.getElement(e.Guid);
                    if (element != null)
                        elements.Add(element.GetAnalyticalModel()?.Id ?? element.Id);
                }
                Supplements.FailureHandler.AddMessage(code, elements, error.ProgramName);
            }
        }
    }
}
