// Stand-in for the Revit API (Autodesk.Revit.DB.ExternalService.ExternalService): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExternalService
{
    /// <summary>Keeps its registered servers by id; disposing a handle leaves them registered.</summary>
    public class ExternalService : IDisposable
    {
        protected readonly Dictionary<Guid, IExternalServer> _servers = new Dictionary<Guid, IExternalServer>();

        internal ExternalService(ExternalServiceId serviceId)
        {
            ServiceId = serviceId;
        }

        public ExternalServiceId ServiceId { get; }

        public void AddServer(IExternalServer server) => _servers[server.GetServerId()] = server;

        public virtual void RemoveServer(Guid serverId) => _servers.Remove(serverId);

        public IExternalServer GetServer(Guid serverId) => _servers.TryGetValue(serverId, out IExternalServer server) ? server : null;

        public void Dispose()
        {
        }
    }
}
