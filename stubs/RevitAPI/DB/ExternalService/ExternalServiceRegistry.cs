// Stand-in for the Revit API (Autodesk.Revit.DB.ExternalService.ExternalServiceRegistry): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExternalService
{
    public static class ExternalServiceRegistry
    {
        private static readonly Dictionary<ExternalServiceId, ExternalService> s_services = new Dictionary<ExternalServiceId, ExternalService>();

        /// <summary>The built-in services take several servers at once.</summary>
        public static ExternalService GetService(ExternalServiceId serviceId)
        {
            if (!s_services.TryGetValue(serviceId, out ExternalService service))
            {
                service = new MultiServerService(serviceId);
                s_services.Add(serviceId, service);
            }
            return service;
        }
    }
}
