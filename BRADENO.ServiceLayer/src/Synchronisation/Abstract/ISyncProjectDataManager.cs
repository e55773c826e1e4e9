/*
 * Declares the same exchange as the inclinometer manager but scoped to a company only. It covers
 * our knowledge, our new data for a partner replica and its knowledge, and merging partner project
 * data. Instances are disposable.
 */
using BRADENO.ServiceLayer.Synchronisation.Concrete;
using DALTEDOR.Sync;
using System;

namespace BRADENO.ServiceLayer.Synchronisation.Abstract;

public interface ISyncProjectDataManager : IDisposable
{
    SyncDataPackageDto GetOurSyncKnowledge(Guid companyGlobalId, bool destSrcSync);

    SyncDataPackageDto<SyncProjectDataDto> GetOurNewData(Guid companyGlobalId, Guid partnerReplica,
        SyncKnowledge partnerKnowledge);

    SyncReturnCodes MergeOurDataWithPartnerData(Guid companyGlobalId, Guid partnerReplica,
        SyncProjectDataDto partnerData);
}
