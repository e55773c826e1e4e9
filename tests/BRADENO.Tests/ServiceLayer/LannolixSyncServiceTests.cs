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
    private const string Password = "secret";
    private readonly IKernel _kernel = ServiceKernel.Kernel;

    private static void UseHome(string home)
    {
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
    }

    private async Task SyncAsync(string host, Guid companyGlobalId, Guid projectGlobalId, string password = Password)
    {
        var service = _kernel.Get<ILannolixSyncService>();
        service.Init(host, password, "user", companyGlobalId);
        Assert.Equal(ResultTypes.Success, (await service.SyncProjectsAsync(CancellationToken.None)).ResultType);
        Assert.Equal(ResultTypes.Success, (await service.SyncInclinometerDataAsync(CancellationToken.None, projectGlobalId)).ResultType);
    }

    [Fact]
    public async Task ProjectAndMeasurement_ArriveInASecondDataFolder_AndADeletionTravelsBack()
    {
        await using var server = SyncServer.Server.Start(0, Password);
        var host = server.Urls.First();
        var configuration = _kernel.Get<IConfigurationDataService>();
        var companies = _kernel.Get<ICompanyDataService>();
        var mSeriesService = _kernel.Get<IMSeriesDataService>();
        var homeA = Environment.GetEnvironmentVariable("HOME")!;
        var mLevel = ServiceKernel.SavedMLevel("S1");
        var series = ServiceKernel.SavedSeries(mLevel, "S1-001");
        var companyA = companies.Get(mLevel.CompanyGlobalId);
        await SyncAsync(host, mLevel.CompanyGlobalId, mLevel.ProjectGlobalId);

        KernelSetup.NewHome();
        configuration.Get(true);
        companies.Save(new Company(mLevel.CompanyGlobalId) { Name = "Company" });
        await SyncAsync(host, mLevel.CompanyGlobalId, mLevel.ProjectGlobalId);

        Assert.Equal("Project", _kernel.Get<IProjectDataService>().Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId).Name);
        Assert.Equal("S1", _kernel.Get<IMLevelDataService>().Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId).Name);
        var arrived = mSeriesService.Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, series.GlobalId);
        Assert.Equal(("S1-001", false), (arrived.Name, arrived.Deleted));
        Assert.Equal(series.Sensors.Select(s => (s.Sensortyp, s.Offset)), arrived.Sensors.Select(s => (s.Sensortyp, s.Offset)));
        Assert.Equal(series.MValues.Select(r => (r.Depth, r.MValues)), arrived.MValues.Select(r => (r.Depth, r.MValues)));

        mSeriesService.RemoveAsync(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, series.GlobalId);
        await SyncAsync(host, mLevel.CompanyGlobalId, mLevel.ProjectGlobalId);
        UseHome(homeA);
        configuration.Get(true);
        // Saving folder A's company again drops folder B's from the company cache.
        companies.Save(companyA);
        Assert.False(mSeriesService.Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, series.GlobalId).Deleted);
        await SyncAsync(host, mLevel.CompanyGlobalId, mLevel.ProjectGlobalId);

        Assert.True(mSeriesService.Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, series.GlobalId).Deleted);
    }

    [Fact]
    public async Task WrongPassword_IsRefusedByTheServer_AndTheServiceReturnsItsError()
    {
        await using var server = SyncServer.Server.Start(0, Password);
        var mLevel = ServiceKernel.SavedMLevel();
        var service = _kernel.Get<ILannolixSyncService>();
        service.Init(server.Urls.First(), "wrong", "user", mLevel.CompanyGlobalId);

        Assert.Equal(ResultTypes.ServerSideException, (await service.SyncProjectsAsync(CancellationToken.None)).ResultType);
        Assert.Equal(ResultTypes.ServerSideException, (await service.SyncInclinometerDataAsync(CancellationToken.None, mLevel.ProjectGlobalId)).ResultType);
    }
}
