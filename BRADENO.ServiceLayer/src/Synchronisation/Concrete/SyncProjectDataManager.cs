/*
 * Serves the local side of a project sync for one company. It reports the company's replica id,
 * display name and project knowledge, hands out the items a partner has not seen yet, and merges
 * items the partner sent. Both data paths load the company, initialise the shared collection for
 * that company id and wrap it in a SyncProjectDataDto before working on it. Exceptions inside the
 * try blocks are logged and turned into an UnknownError return code rather than thrown.
 */
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.Synchronisation.Abstract;
using DALTEDOR.Sync;
using DALTEDOR.Sync.BusinessObjects;
using System;
using BRADENO.ServiceLayer.DataService.Abstract;
using NLog;
using BRADENO.ServiceLayer.DataService.Concrete;

namespace BRADENO.ServiceLayer.Synchronisation.Concrete
{
    public class SyncProjectDataManager : ISyncProjectDataManager
    {
        private readonly ICompanyDataService _companyDataService;

        /// <summary>
        /// The same instance serves every call, so each data method calls Init with the company id
        /// before using it.
        /// </summary>
        private readonly SyncProjectCollection _syncProjectCollection;
        private readonly Logger _logger = LogManager.GetLogger("SyncProjectDataManager");

		public SyncProjectDataManager(ICompanyDataService companyDataService, SyncProjectCollection syncProjectCollection)
        {
            _companyDataService = companyDataService;
            _syncProjectCollection = syncProjectCollection;
        }

		public void Dispose()
        {
        }

        /// <summary>
        /// Reads only company metadata and loads no project items; destSrcSync is copied into the
        /// package unchanged.
        /// </summary>
        public SyncDataPackageDto GetOurSyncKnowledge(Guid companyGlobalId, bool destSrcSync)
        {
            Company company = _companyDataService.Get(companyGlobalId);
            var packageDto = new SyncDataPackageDto
            {
                ReplicaId = company.SyncReplica,
                ReplicaName = company.Name + "@" + DeviceInfo.DeviceNameWithOperationSystem,
                Knowledge = company.SyncKnowledgeProjects,
                DestSrcSync = destSrcSync
            };

            return packageDto;
        }

        public SyncDataPackageDto<SyncProjectDataDto> GetOurNewData(Guid companyGlobalId, Guid partnerReplica, SyncKnowledge partnerKnowledge)
        {
            // This lookup sits outside the try, so a failure here reaches the caller instead of
            // becoming UnknownError, and the catch block can rely on company.
            Company company = _companyDataService.Get(companyGlobalId);

            try
            {
	            _syncProjectCollection.Init(companyGlobalId);

                var ourData = new SyncProjectDataDto(_syncProjectCollection);

	            var newData = new SyncDataPackageDto<SyncProjectDataDto>
	            {
		            ReplicaId = company.SyncReplica,
		            ReplicaName = company.Name + "@" + DeviceInfo.DeviceNameWithOperationSystem,
		            Knowledge = company.SyncKnowledgeProjects,
		            Data = null
	            };

	            // Filled only after the metadata is set, so a throw here falls into the catch and
	            // no partial package is returned.
	            newData.Data = ourData.ExtractNewerItems(partnerKnowledge);
                
                newData.ReturnCode = SyncReturnCodes.Success;
                // The package's knowledge is written back to the company and saved before the
                // package is returned.
                company.SyncKnowledgeProjects = newData.Knowledge;
                _companyDataService.Save(company);

                return newData;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetProjectDataSyncData failed");
                // On failure Knowledge and Data are both null, so callers must check ReturnCode
                // before reading them.
                return new SyncDataPackageDto<SyncProjectDataDto>
                       {
						   ReplicaId = company.SyncReplica,
						   ReplicaName = company.Name + "@" + DeviceInfo.DeviceNameWithOperationSystem,
                           Knowledge = null,
                           Data = null,
                           ReturnCode = SyncReturnCodes.UnknownError
                       };
            }
        }

        public SyncReturnCodes MergeOurDataWithPartnerData(Guid companyGlobalId, Guid partnerReplica, SyncProjectDataDto partnerData)
        {
            try
            {
				// Unlike GetOurNewData, the lookup is inside the try, so a missing or failing
				// company yields UnknownError.
				Company company = _companyDataService.Get(companyGlobalId);

				_syncProjectCollection.Init(companyGlobalId);

				var ourData = new SyncProjectDataDto(_syncProjectCollection);

				// The company's own replica id and project knowledge drive both the merge and the
				// save of the collection.
				ourData.Merge(partnerReplica, partnerData, company.SyncReplica, company.SyncKnowledgeProjects);

                // The company is saved only after the merge and collection save have finished
                // without throwing.
                _companyDataService.Save(company, false);

                return SyncReturnCodes.Success;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "SetProjectDataSyncData failed");
                return SyncReturnCodes.UnknownError;
            }
        }
    }
}
