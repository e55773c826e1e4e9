/*
 * Declares the contract for reading, loading, saving and removing Project objects within a
 * company.
 */
using BRADENO.BusinessObjects;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.DataService.Abstract
{
    public interface IProjectDataService
    {
        /// <summary>
        /// dataPath defaults to an empty string here but to null in Load and Save.
        /// </summary>
        Project Get(Guid companyGlobalId, Guid projectGlobalId, string dataPath = "");

        /// <summary>
        /// fullyLoadItems defaults to true, unlike the MSeries listing overload.
        /// </summary>
        IEnumerable<Project> Get(Guid companyGlobalId, bool fullyLoadItems = true);

        Task<IEnumerable<Project>> GetAsync(Guid companyGlobalId, bool fullyLoadItems);

        Project Load(Guid companyGlobalId, Guid projectGlobalId, string dataPath = null);

        /// <summary>
        /// Returns a plain Task, so callers get no Result back, unlike Save.
        /// </summary>
        Task SaveAsync(Project project, bool skipSyncUpdate = false, bool skipNotificationOnSave = false, string dataPath = null);

        Result Save(Project project, bool skipSyncUpdate = false, bool skipNotificationOnSave = false, string dataPath = null);

        void RemoveAsync(Guid companyGlobalId, Guid projectGlobalId);

        void RemoveFinallyAsync(Guid companyGlobalId, Guid projectGlobalId);
    }
}
