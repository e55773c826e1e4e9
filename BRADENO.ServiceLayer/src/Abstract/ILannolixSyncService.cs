/*
 * Declares a sync client that is configured through Init with a host, credentials and a company
 * id. It then syncs projects or inclinometer data, either for all projects or, through the
 * overload returning a Result, for one project.
 */
using BRADENO.BusinessObjects;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace BRADENO.ServiceLayer.Abstract;

public interface ILannolixSyncService
{
    void Init(string hostAddress, string password, string userId, Guid companyGlobalId);

    Task<Result> SyncProjectsAsync(CancellationToken cancellationToken);

    Task SyncInclinometerDataAsync(CancellationToken cancellationToken);

    Task<Result> SyncInclinometerDataAsync(CancellationToken cancellationToken, Guid projectGlobalId);
}
