using System.Collections.Generic;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Analysis.Exportables;

namespace BrareRio.Analysis
{
    static class StructuralPointExportManager
    {
        public static IList<IExportable> createExportables(ReferencePoint refPoint)
        {
            List<IExportable> result_list = new List<IExportable>();

            // Rvt vs BrareRio: Support types are represented via points in BrareRio. -> Export only existing point numbers that are assigned to sim.model 

            // We want only the structural points that are assigned to an analytical model.
            Parameter paramConnectionId = refPoint.get_Parameter(BuiltInParameter.ANALYTICALMODEL_CONNECTION_ID);
            // Only points that already have a stored connection id are exported. No new number is
            // assigned here.
            int structPointId = paramConnectionId?.HasValue == true ? paramConnectionId.AsInteger() : 0;

            // Any nonzero stored value is passed on as it is.
            if(0 != structPointId)
            {
                StructuralPoint structPoint = StructuralPoint.Create(refPoint, structPointId);
                result_list.Add(structPoint);
            }

            return result_list;
        }
    }
}
