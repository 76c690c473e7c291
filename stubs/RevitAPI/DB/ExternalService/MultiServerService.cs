// Stand-in for the Revit API (Autodesk.Revit.DB.ExternalService.MultiServerService): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExternalService
{
    public class MultiServerService : ExternalService
    {
        private List<Guid> _active = new List<Guid>();

        internal MultiServerService(ExternalServiceId serviceId) : base(serviceId)
        {
        }

        /// <summary>A copy: changing it changes nothing until SetActiveServers.</summary>
        public IList<Guid> GetActiveServerIds() => new List<Guid>(_active);

        /// <summary>Only registered servers can be active.</summary>
        public void SetActiveServers(IList<Guid> serverIds)
        {
            if (serverIds.Any(id => !_servers.ContainsKey(id)))
                throw new ArgumentException("A server to activate is not registered.");
            _active = serverIds.Distinct().ToList();
        }

        public override void RemoveServer(Guid serverId)
        {
            _active.Remove(serverId);
            base.RemoveServer(serverId);
        }
    }
}
