/*
 * Syncs two data folders of one company through a SyncServer started on a free port with a fixed
 * password. Folder A uploads a project holding a measuring point and series, plus a second, empty
 * project. Folder B, set up by pointing HOME at a new folder, downloads them, deletes the series
 * and the empty project, and syncs back. Folder A then receives the deletion marks. Each switch of
 * HOME is followed by reloading the configuration and saving the company, so the shared services
 * work on that folder. A second test shows that a wrong password turns both sync calls into
 * ServerSideException results.
 */
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.Tests.BusinessData;
using Ninject;
using Xunit;

namespace BRADENO.Tests.ServiceLayer;

/// <summary>
/// LannolixSyncService against the stand-in server (stubs/SyncServer) between two data folders of
/// one company, as CompanyViewModel and ProjectViewModel call it.
/// </summary>
[Collection(KernelCollection.Name)]
public class LannolixSyncServiceTests
{
    /// <summary>
    /// The same value starts the server and logs the services in.
    /// </summary>
    private const string Password = "secret";
    private readonly IKernel _kernel = ServiceKernel.Kernel;

    /// <summary>
    /// Both variables are process-wide, so every service in the test process now reads and writes
    /// under this folder.
    /// </summary>
    private static void UseHome(string home)
    {
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
    }

    /// <summary>One service per data folder, kept across its syncs as CompanyViewModel keeps it.</summary>
    private static async Task SyncAsync(ILannolixSyncService service, string host, Guid companyGlobalId, params Guid[] projectGlobalIds)
    {
        // Each round logs in again, syncs the project list first, then each project's measurement
        // data; every call must succeed.
        service.Init(host, Password, "user", companyGlobalId);
        Assert.Equal(ResultTypes.Success, (await service.SyncProjectsAsync(CancellationToken.None)).ResultType);
        foreach (var projectGlobalId in projectGlobalIds)
            Assert.Equal(ResultTypes.Success, (await service.SyncInclinometerDataAsync(CancellationToken.None, projectGlobalId)).ResultType);
    }

    [Fact]
    public async Task ProjectAndMeasurement_ArriveInASecondDataFolder_AndADeletionTravelsBack()
    {
        // Port 0 gives a free port; the URL comes back in server.Urls. The server is disposed at
        // the end of the test.
        await using var server = SyncServer.Server.Start(0, Password);
        var host = server.Urls.First();
        var configuration = _kernel.Get<IConfigurationDataService>();
        var companies = _kernel.Get<ICompanyDataService>();
        var mSeriesService = _kernel.Get<IMSeriesDataService>();
        var mLevels = _kernel.Get<IMLevelDataService>();
        var projects = _kernel.Get<IProjectDataService>();
        var (serviceA, serviceB) = (_kernel.Get<ILannolixSyncService>(), _kernel.Get<ILannolixSyncService>());
        // Folder A's home is kept so the test can switch back to it after folder B's syncs.
        var homeA = Environment.GetEnvironmentVariable("HOME")!;
        var mLevel = ServiceKernel.SavedMLevel("S1");
        var series = ServiceKernel.SavedSeries(mLevel, "S1-001");
        var companyA = companies.Get(mLevel.CompanyGlobalId);
        // A second project, synced after the first by the same service, stays empty everywhere.
        var empty = new Project(mLevel.CompanyGlobalId, "Company", Guid.NewGuid()) { Name = "Empty" };
        projects.Save(empty);
        Guid[] projectIds = [mLevel.ProjectGlobalId, empty.GlobalId];
        await SyncAsync(serviceA, host, mLevel.CompanyGlobalId, projectIds);

        // Folder B starts empty except for the company, which is saved under the same id so B's
        // syncs target the same company on the server.
        KernelSetup.NewHome();
        configuration.Get(true);
        companies.Save(new Company(mLevel.CompanyGlobalId) { Name = "Company" });
        await SyncAsync(serviceB, host, mLevel.CompanyGlobalId, projectIds);
        // A second round with nothing changed must also succeed.
        await SyncAsync(serviceB, host, mLevel.CompanyGlobalId, projectIds);

        Assert.Equal("Project", projects.Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId).Name);
        // The empty project arrives without any measuring point.
        Assert.Empty(mLevels.Get(mLevel.CompanyGlobalId, empty.GlobalId, true));
        // The received measuring point keeps folder A's sync stamp, so it is not sent back as a change.
        var arrivedLevel = mLevels.Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId);
        Assert.Equal(("S1", mLevel.UpdateReplica, mLevel.UpdateTicks), (arrivedLevel.Name, arrivedLevel.UpdateReplica, arrivedLevel.UpdateTicks));
        var arrived = mSeriesService.Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, series.GlobalId);
        Assert.Equal(("S1-001", false), (arrived.Name, arrived.Deleted));
        Assert.Equal(series.Sensors.Select(s => (s.Sensortyp, s.Offset)), arrived.Sensors.Select(s => (s.Sensortyp, s.Offset)));
        Assert.Equal(series.MValues.Select(r => (r.Depth, r.MValues)), arrived.MValues.Select(r => (r.Depth, r.MValues)));

        // Deletes the series and the empty project in folder B; B's next sync sends the deletions.
        mSeriesService.RemoveAsync(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, series.GlobalId);
        projects.RemoveAsync(mLevel.CompanyGlobalId, empty.GlobalId);
        await SyncAsync(serviceB, host, mLevel.CompanyGlobalId, projectIds);
        UseHome(homeA);
        configuration.Get(true);
        // Saving folder A's company again drops folder B's from the company cache.
        companies.Save(companyA);
        // Before folder A syncs, its copy of the series is still not deleted.
        Assert.False(mSeriesService.Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, series.GlobalId).Deleted);
        await SyncAsync(serviceA, host, mLevel.CompanyGlobalId, projectIds);

        // After the sync, the series and the empty project both carry their deletion mark in
        // folder A.
        Assert.True(mSeriesService.Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, series.GlobalId).Deleted);
        Assert.True(projects.Get(mLevel.CompanyGlobalId, empty.GlobalId).Deleted);
        Assert.Empty(mLevels.Get(mLevel.CompanyGlobalId, empty.GlobalId, true));
        var levelA = mLevels.Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId);
        // Folder B never changed the measuring point, so its stamp in folder A is still the one it
        // had before.
        Assert.Equal((mLevel.UpdateReplica, mLevel.UpdateTicks), (levelA.UpdateReplica, levelA.UpdateTicks));
    }

    [Fact]
    public async Task WrongPassword_IsRefusedByTheServer_AndTheServiceReturnsItsError()
    {
        await using var server = SyncServer.Server.Start(0, Password);
        var mLevel = ServiceKernel.SavedMLevel();
        var service = _kernel.Get<ILannolixSyncService>();
        // The password differs from the server's.
        service.Init(server.Urls.First(), "wrong", "user", mLevel.CompanyGlobalId);

        // Both calls fail the same way. Init is not repeated between them.
        Assert.Equal(ResultTypes.ServerSideException, (await service.SyncProjectsAsync(CancellationToken.None)).ResultType);
        Assert.Equal(ResultTypes.ServerSideException, (await service.SyncInclinometerDataAsync(CancellationToken.None, mLevel.ProjectGlobalId)).ResultType);
    }
}
