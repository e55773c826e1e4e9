/*
 * Runs each data service, as the kernel resolves it, through a save, a reload and a removal, and
 * records the messages it sends on the shared messenger. Each test registers its listeners under
 * its own recipient object, which Dispose unregisters, so one test's handlers never collect the
 * next test's messages. Companies and vertical tunnels are removed in one step. Projects,
 * measuring points and series are first marked Deleted and then removed finally. The helpers at
 * the end save the parent records a child needs, and the last test checks the USB sync against
 * file times.
 */
using Xunit;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.ServiceLayer.DataService.Concrete;
using CommunityToolkit.Mvvm.Messaging;
using Ninject;
using SELDANOR.Drivers;

namespace BRADENO.Tests.BusinessData;

/// <summary>
/// The jobs of the data services (012), resolved from the kernel as the program binds them.
/// </summary>
[Collection(KernelCollection.Name)]
public class DataServiceTests : IDisposable
{
    /// <summary>
    /// Kernel.Get binds the services on first use, so these are the singletons shared with every
    /// class of the collection.
    /// </summary>
    private readonly IKernel _kernel = KernelSetup.Kernel;
    /// <summary>
    /// xUnit makes a new test class instance per test, so each test gets a fresh recipient; Listen
    /// registers under it and Dispose drops all its handlers at once.
    /// </summary>
    private readonly object _recipient = new();

    public void Dispose()
    {
        _kernel.Get<IMessenger>().UnregisterAll(_recipient);
    }

    [Fact]
    public void ConfigurationOnEmptyMachineGetsDefaultsAndFoldersAndSavedChangeReadsBack()
    {
        // A new empty home means no configuration file exists, so Get(true) below must create the
        // defaults, the file and the folders under this home.
        var home = KernelSetup.NewHome();
        var service = _kernel.Get<IConfigurationDataService>();

        var configuration = service.Get(true);

        Assert.True(File.Exists(PathInfo.FilenameConfig()));
        Assert.StartsWith(home, PathInfo.FilenameConfig());
        foreach (var dir in new[] { configuration.DataDirectory, configuration.ExportDirectory, configuration.HKVerticalDataDirectory, configuration.LogDirectory })
        {
            Assert.StartsWith(home, dir);
            Assert.True(Directory.Exists(dir));
        }
        // GetDataDirectory must agree with the folder held in the loaded configuration.
        Assert.Equal(service.GetDataDirectory(), configuration.DataDirectory);
        // The default Bluetooth pin for reels is expected on a fresh configuration.
        Assert.Equal("4712", configuration.BluetoothPinReels);

        configuration.MotorType = MotorType.AxisPro32Bit;
        configuration.LaserCaliberType = LaserCaliberType.DistoX;
        configuration.ValueWatchEpsilon = 7;
        configuration.T4Offset[2] = 1.25;
        configuration.LastVisitedCompanyGlobalId = Guid.NewGuid();
        service.Save(configuration);
        var reloaded = service.Get(true);

        // Get(true) builds a new object from the saved file, so the asserts below check what was
        // written, not the instance kept in memory.
        Assert.NotSame(configuration, reloaded);
        Assert.Equal(MotorType.AxisPro32Bit, reloaded.MotorType);
        Assert.Equal(LaserCaliberType.DistoX, reloaded.LaserCaliberType);
        Assert.Equal(7, reloaded.ValueWatchEpsilon);
        Assert.Equal(1.25, reloaded.T4Offset[2]);
        Assert.Equal(configuration.LastVisitedCompanyGlobalId, reloaded.LastVisitedCompanyGlobalId);
        Assert.Equal(configuration.DataDirectory, reloaded.DataDirectory);
    }

    [Fact]
    public void CompanySavesLoadsAndDeletesWithMessages()
    {
        var service = _kernel.Get<ICompanyDataService>();
        // Listening starts before the save, so the New message is caught too.
        var messages = KernelSetup.Listen<CompanyMessage>(_recipient);
        var company = new Company(Guid.NewGuid()) { Name = "Acme", Description = "Dam", LannolixUserId = "user", LannolixPassword = "pw" };

        service.Save(company);
        var loaded = service.Get(company.GlobalId);

        Assert.Equal(("Acme", "Dam", "user", "pw", company.LannolixHostAddress), (loaded.Name, loaded.Description, loaded.LannolixUserId, loaded.LannolixPassword, loaded.LannolixHostAddress));
        Assert.Equal(company.SyncReplica, loaded.SyncReplica);
        Assert.Contains(service.Get(true), c => c.GlobalId == company.GlobalId);

        // A company is removed in one step: Get then returns null, and the only messages are New
        // and Deleted.
        service.RemoveAsync(company.GlobalId);

        Assert.Null(service.Get(company.GlobalId));
        Assert.Equal([(DataManagerMessages.New, company.GlobalId), (DataManagerMessages.Deleted, company.GlobalId)],
            messages.Select(m => (m.Message, m.ItemId)));
    }

    [Fact]
    public void ProjectSavesLoadsAndDeletesWithMessages()
    {
        var company = SavedCompany();
        var service = _kernel.Get<IProjectDataService>();
        var messages = KernelSetup.Listen<ProjectMessage>(_recipient);
        var project = new Project(company.GlobalId, company.Name, Guid.NewGuid()) { Name = "Bridge", Description = "North pier" };

        // A project save reports a result type, which must be Success.
        Assert.Equal(ResultTypes.Success, service.Save(project).ResultType);
        var loaded = service.Get(company.GlobalId, project.GlobalId);

        Assert.Equal(("Bridge", "North pier", company.Name, false), (loaded.Name, loaded.Description, loaded.CompanyName, loaded.Deleted));
        Assert.Equal(project.UpdateTicks, loaded.UpdateTicks);
        Assert.Contains(service.Get(company.GlobalId), p => p.GlobalId == project.GlobalId);

        // Removing a project takes two steps: RemoveAsync only marks the record Deleted, and
        // RemoveFinallyAsync then drops it.
        service.RemoveAsync(company.GlobalId, project.GlobalId);
        Assert.True(service.Get(company.GlobalId, project.GlobalId).Deleted);
        service.RemoveFinallyAsync(company.GlobalId, project.GlobalId);

        Assert.Null(service.Get(company.GlobalId, project.GlobalId));
        // Distinct keeps the order in which each kind first appears, so this also checks that New
        // comes before Changed and Deleted. Every message carries the company id as well as the
        // item id.
        Assert.Equal([DataManagerMessages.New, DataManagerMessages.Changed, DataManagerMessages.Deleted], messages.Select(m => m.Message).Distinct());
        Assert.All(messages, m => Assert.Equal((company.GlobalId, project.GlobalId), (m.CompanyGlobalId, m.ItemId)));
    }

    [Fact]
    public void MeasuringPointSavesLoadsAndDeletesWithMessages()
    {
        var project = SavedProject();
        var service = _kernel.Get<IMLevelDataService>();
        var messages = KernelSetup.Listen<MLevelMessage>(_recipient);
        // Most stored fields get distinct values, so any field lost or swapped on load shows in
        // the tuple comparison.
        var mLevel = new MLevel(project.CompanyGlobalId, project.GlobalId, Guid.NewGuid())
        {
            Name = "B1", Description = "Borehole", Orientation = Orientierung.Horizontal, Praefix = "B1-",
            NominalBoreDiameter = 86, CalibrationDiameter = 70.5, Rfid = "0815", UserDefined2 = "u2"
        };

        Assert.Equal(ResultTypes.Success, service.Save(mLevel).ResultType);
        var loaded = service.Get(project.CompanyGlobalId, project.GlobalId, mLevel.GlobalId);

        Assert.Equal(("B1", "Borehole", Orientierung.Horizontal, "B1-", 86.0, 70.5, "0815", "u2"),
            (loaded.Name, loaded.Description, loaded.Orientation, loaded.Praefix, loaded.NominalBoreDiameter, loaded.CalibrationDiameter, loaded.Rfid, loaded.UserDefined2));
        Assert.Equal(mLevel.CreateTicks, loaded.CreateTicks);

        service.RemoveAsync(project.CompanyGlobalId, project.GlobalId, mLevel.GlobalId);
        Assert.True(service.Get(project.CompanyGlobalId, project.GlobalId, mLevel.GlobalId).Deleted);
        service.RemoveFinallyAsync(project.CompanyGlobalId, project.GlobalId, mLevel.GlobalId);

        // The project is new to this test, so the point just removed was its only one and the list
        // is empty.
        Assert.Empty(service.Get(project.CompanyGlobalId, project.GlobalId, true));
        Assert.Equal([DataManagerMessages.New, DataManagerMessages.Changed, DataManagerMessages.Deleted], messages.Select(m => m.Message).Distinct());
        Assert.All(messages, m => Assert.Equal(mLevel.GlobalId, m.ItemId));
    }

    [Fact]
    public void MeasurementSeriesWithValuesSavesLoadsAndDeletesWithMessages()
    {
        var project = SavedProject();
        // A series needs a saved measuring point above it, just as the point needs the saved
        // project.
        var mLevel = new MLevel(project.CompanyGlobalId, project.GlobalId, Guid.NewGuid()) { Name = "B2" };
        _kernel.Get<IMLevelDataService>().Save(mLevel);
        var service = _kernel.Get<IMSeriesDataService>();
        var messages = KernelSetup.Listen<MSeriesMessage>(_recipient);
        var series = new MSeries(project.CompanyGlobalId, project.GlobalId, mLevel.GlobalId, Guid.NewGuid())
        {
            Name = "B2-001", Date = new DateTime(2024, 5, 6, 7, 8, 9), Orientation = Orientierung.Vertikal,
            MeasuringSequence = MPMessfolge.mf01u10, TurnoverType = MPUmschlagtyp.us180Grad, Depth = 1.5, User = "mk"
        };
        // Fixed steps of 0.5 over the depth of 1.5 give the row depths that CreateEmptyMValueRows
        // lays out below.
        series.StepLengthMode = StepLengthMode.Fixed;
        series.StepLength = 0.5;
        series.Sensors.Add(new Sensor(Sensortyp.A) { Offset = 0.25 });
        series.Sensors.Add(new Sensor(Sensortyp.B) { Factor = 2 });
        series.Sensors.Add(new Sensor(Sensortyp.T));
        // Runs after the sensors are added; for this vertical series with A, B and T the reload
        // expects vertAT.
        series.DetectBestEvaluationMethod();
        series.CreateEmptyMValueRows();
        // Each value encodes its row depth, sensor and round. For example, depth 0.5, a sensor
        // whose enum value is 1, and round 2 give 5 + 1 + 0.2 = 6.2. A value stored under the
        // wrong key therefore fails the row-by-row comparison after the reload.
        foreach (var row in series.MValues)
            foreach (var sensor in series.Sensors)
                for (var round = 1; round <= 2; round++)
                    row.SetValue(round, sensor.Sensortyp, row.Depth * 10 + (int)sensor.Sensortyp + round / 10.0);
        // After SetState(0.5, 2) the reload expects round 2 and the state Complete.
        series.SetState(0.5, 2);

        Assert.Equal(ResultTypes.Success, service.Save(series).ResultType);
        var loaded = service.Get(project.CompanyGlobalId, project.GlobalId, mLevel.GlobalId, series.GlobalId);

        Assert.Equal(("B2-001", series.Date, Orientierung.Vertikal, MPMessfolge.mf01u10, MPUmschlagtyp.us180Grad, "mk", EvaluationMethod.vertAT),
            (loaded.Name, loaded.Date, loaded.Orientation, loaded.MeasuringSequence, loaded.TurnoverType, loaded.User, loaded.EvaluationMethod));
        Assert.Equal((StepLengthMode.Fixed, 0.5, 1.5, 2, MeasurementStates.Complete), (loaded.StepLengthMode, loaded.StepLength, loaded.Depth, loaded.StateCurrentMeasurementRound, loaded.MeasurementState));
        // Sensors left without an offset or factor come back with offset 0 and factor 1.
        Assert.Equal([(Sensortyp.A, 0.25, 1.0), (Sensortyp.B, 0.0, 2.0), (Sensortyp.T, 0.0, 1.0)], loaded.Sensors.Select(s => (s.Sensortyp, s.Offset, s.Factor)));
        // Rows are compared by position, so the row order must survive the save as well as the
        // values.
        Assert.Equal(series.MValues.Select(r => r.Depth), loaded.MValues.Select(r => r.Depth));
        for (var i = 0; i < series.MValues.Count; i++)
            Assert.Equal(series.MValues[i].MValues, loaded.MValues[i].MValues);
        Assert.Contains(service.Get(project.CompanyGlobalId, project.GlobalId, mLevel.GlobalId), s => s.GlobalId == series.GlobalId);

        service.RemoveAsync(project.CompanyGlobalId, project.GlobalId, mLevel.GlobalId, series.GlobalId);
        Assert.True(service.Get(project.CompanyGlobalId, project.GlobalId, mLevel.GlobalId, series.GlobalId).Deleted);
        service.RemoveFinallyAsync(project.CompanyGlobalId, project.GlobalId, mLevel.GlobalId, series.GlobalId);

        Assert.Null(service.Get(project.CompanyGlobalId, project.GlobalId, mLevel.GlobalId, series.GlobalId));
        // Saving a series sends Changed and never New, unlike the other services. Each message
        // names the measuring point as well as the series.
        Assert.Equal([DataManagerMessages.Changed, DataManagerMessages.Deleted], messages.Select(m => m.Message).Distinct());
        Assert.All(messages, m => Assert.Equal((mLevel.GlobalId, series.GlobalId), (m.MLevelGlobalId, m.ItemId)));
    }

    [Fact]
    public void VerticalTunnelSavesLoadsAndDeletesWithMessages()
    {
        var service = _kernel.Get<IVertTunnelDataService>();
        var messages = KernelSetup.Listen<VertTunnelMessage>(_recipient);
        // Both ids are new and no project is saved, so the list by project further down holds this
        // tunnel only.
        var tunnel = new VertTunnel(Guid.NewGuid(), Guid.NewGuid())
        {
            Name = "Shaft 3", Description = "East", OpcUaEndpoint = "opc.tcp://localhost:4840", MLevel1GlobalId = Guid.NewGuid(),
            MLevel2GlobalId = Guid.NewGuid(), Diameter = 7.5, LastExportedMSeriesDate = new DateTime(2024, 1, 2, 3, 4, 5)
        };

        service.Save(tunnel);
        var loaded = service.Get(tunnel.GlobalId);

        Assert.Equal((tunnel.Name, tunnel.Description, tunnel.OpcUaEndpoint, tunnel.ProjectGlobalId, tunnel.MLevel1GlobalId, tunnel.MLevel2GlobalId, tunnel.Diameter, tunnel.LastExportedMSeriesDate),
            (loaded.Name, loaded.Description, loaded.OpcUaEndpoint, loaded.ProjectGlobalId, loaded.MLevel1GlobalId, loaded.MLevel2GlobalId, loaded.Diameter, loaded.LastExportedMSeriesDate));
        Assert.Equal([tunnel.GlobalId], service.Get(tunnel.ProjectGlobalId, true).Select(t => t.GlobalId));

        // Like a company, a tunnel is gone after one removal call, with New and Deleted as its
        // only messages.
        service.RemoveAsync(tunnel.GlobalId);

        Assert.Null(service.Get(tunnel.GlobalId));
        Assert.Equal([(DataManagerMessages.New, tunnel.GlobalId), (DataManagerMessages.Deleted, tunnel.GlobalId)],
            messages.Select(m => (m.Message, m.ItemId)));
    }

    [Fact]
    public void UsbSyncCopiesTheNewerFileEachWayAndNotTheOlder()
    {
        // The USB folder is set on the configuration object from Get(false) and not saved; IsReady
        // expects the sync service to see it there.
        var configuration = _kernel.Get<IConfigurationDataService>().Get(false);
        configuration.UsbDriveDirectory = Directory.CreateTempSubdirectory("bradeno-usb-").FullName;
        var usb = _kernel.Get<IUsbSyncService>();
        Assert.True(usb.IsReady);
        var local = Path.Combine(usb.GetDataPath(), "sync");
        var remote = Path.Combine(usb.GetUsbPath(), "sync");
        Directory.CreateDirectory(local);
        Directory.CreateDirectory(remote);
        // One hour back is well beyond the time resolution of common file systems, so each pair
        // has a clear newer side.
        var old = DateTime.Now.AddHours(-1);
        // a.xml is newer locally and b.xml is newer on the drive, so one sync must copy in both
        // directions.
        Write(Path.Combine(local, "a.xml"), "<a>local new</a>", DateTime.Now);
        Write(Path.Combine(remote, "a.xml"), "<a>remote old</a>", old);
        Write(Path.Combine(local, "b.xml"), "<b>local old</b>", old);
        Write(Path.Combine(remote, "b.xml"), "<b>remote new</b>", DateTime.Now);

        usb.Sync();

        // Both copies end with the newer text; the older one never overwrote it.
        Assert.Equal("<a>local new</a>", File.ReadAllText(Path.Combine(remote, "a.xml")));
        Assert.Equal("<a>local new</a>", File.ReadAllText(Path.Combine(local, "a.xml")));
        Assert.Equal("<b>remote new</b>", File.ReadAllText(Path.Combine(local, "b.xml")));
        Assert.Equal("<b>remote new</b>", File.ReadAllText(Path.Combine(remote, "b.xml")));
    }

    /// <summary>
    /// The write time is set after writing, because the write itself stamps the file with the
    /// current time.
    /// </summary>
    private static void Write(string path, string text, DateTime lastWrite)
    {
        File.WriteAllText(path, text);
        File.SetLastWriteTime(path, lastWrite);
    }

    /// <summary>
    /// Saves a company so a project can take its id and name.
    /// </summary>
    private Company SavedCompany()
    {
        var company = new Company(Guid.NewGuid()) { Name = "Company" };
        _kernel.Get<ICompanyDataService>().Save(company);
        return company;
    }

    /// <summary>
    /// Saves a new company with a project under it, so each caller gets its own empty project.
    /// </summary>
    private Project SavedProject()
    {
        var company = SavedCompany();
        var project = new Project(company.GlobalId, company.Name, Guid.NewGuid()) { Name = "Project" };
        _kernel.Get<IProjectDataService>().Save(project);
        return project;
    }
}
