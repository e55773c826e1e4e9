/*
 * Declares one side of a knowledge-based exchange, scoped to a company and project. It reports our
 * sync knowledge, returns our new data for a partner replica given that partner's knowledge, and
 * merges the partner's data into ours, returning a SyncReturnCodes. Instances are disposable.
 */
using BRADENO.ServiceLayer.Synchronisation.Concrete;
using DALTEDOR.Sync;
using System;

namespace BRADENO.ServiceLayer.Synchronisation.Abstract;

public interface ISyncInclinometerDataManager : IDisposable
{
    SyncDataPackageDto GetOurSyncKnowledge(Guid companyGlobalId, Guid projectGlobalId, bool destSrcSync);

    SyncDataPackageDto<SyncInclinometerDataDto> GetOurNewData(Guid companyGlobalId, Guid projectGlobalId,
        Guid partnerReplica, SyncKnowledge partnerKnowledge);

    SyncReturnCodes MergeOurDataWithPartnerData(Guid companyGlobalId, Guid projectGlobalId, Guid partnerReplica,
        SyncInclinometerDataDto partnerDataDto);
}
