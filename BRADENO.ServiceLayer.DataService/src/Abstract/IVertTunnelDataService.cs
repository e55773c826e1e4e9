/*
 * Declares the contract for VertTunnel objects, addressed by a single global Guid rather than the
 * company and project chain that the other data services use.
 */
using BRADENO.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.DataService.Abstract
{
    public interface IVertTunnelDataService
    {
        VertTunnel Get(Guid globalId);

        IEnumerable<VertTunnel> Get(Guid projectGlobalId, bool fullyLoadItems);

        /// <summary>
        /// Neither save variant returns a Result, and neither has a skipSyncUpdate flag.
        /// </summary>
        Task SaveAsync(VertTunnel vertTunnel, bool skipNotificationOnSave = false, string dataPath = null);

        void Save(VertTunnel vertTunnel, bool skipNotificationOnSave = false, string dataPath = null);

        void RemoveAsync(Guid globalId);
    }
}
