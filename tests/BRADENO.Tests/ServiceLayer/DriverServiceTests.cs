using System.Collections.Concurrent;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.Tests.BusinessData;
using Ninject;
using SELDANOR.Drivers;
using Xunit;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.ServiceLayer.DataService.Concrete;
using VMGSimulation;

namespace BRADENO.Tests.ServiceLayer;

[Collection(KernelCollection.Name)]
public class DriverServiceTests
{
    [Fact]
    public async Task LoadDrivers_RegistersTheProbes_AndTheHpgSimulationReadsItsSensors()
    {
        var driverService = ServiceKernel.Kernel.Get<IDriverService>();
        await driverService.LoadDrivers();
        Assert.True(driverService.TestDriversLoaded());
        var names = driverService.DriverProxyList.Cast<DriverProxy>().Select(p => p.DriverName).ToList();
        Assert.Subset(names.ToHashSet(), new HashSet<string> { "GALRALIO-HPG", "GALRALIO-HPGSimulation", "NMG-D-K2", "NMG-D-K2Simulation" });

        // As the settings do: the chosen family with its default access parameters.
        var access = new MStationAccess { Messanlagenfamilie = "GALRALIO-HPGSimulation" };
        access.DefaultAccessParameter(driverService.DriverProxyList, access.AccessParameter);
        driverService.SetMStationAccess(access.Messanlagenfamilie, "", access.AccessParameter);
        Assert.True(driverService.OpenProbe());
        Assert.True(driverService.IsProbe);
        Assert.NotEmpty(driverService.KanalinfosRequest);

        // As MeasurementService reads them: the requested channels, -1 last.
        int[] kanaele = [.. driverService.KanalinfosRequest.Select(k => k.Messkanal), -1];
        var values = new ConcurrentDictionary<int, MesswertRec>();
        Assert.True(driverService.ReadMValues(kanaele, (rec, mitMesswert) => values.TryAdd(rec.Messkanal, rec), rec => true));
        driverService.CloseDevice();

        Assert.Equal(driverService.KanalinfosRequest.Length, values.Count);
        foreach (var kanal in driverService.KanalinfosRequest)
        {
            var rec = values[kanal.Messkanal];
            Assert.Equal(0, rec.Fehlerklasse);
            Assert.InRange(rec.Messwert, kanal.Minimum, kanal.Maximum);
        }
    }

    [Fact]
    public async Task Readout_VmgSimulation_ListsTheStoredProjectsAndImportsTheLineMeasurements()
    {
        var mLevel = ServiceKernel.SavedMLevel();
        var kernel = ServiceKernel.Kernel;
        var project = kernel.Get<IProjectDataService>().Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId);
        var driverService = kernel.Get<IDriverService>();
        await driverService.LoadDrivers();
        // As LoadDrivers registers it on Windows.
        Assert.True(driverService.DriverProxyList!.InsertDriver(new MessanlageVMGSimulation(), "", Path.Combine(PathInfo.DriverDataDirectory(), "VMGSimulation"),
            "VMGSimulation", 0, "IMessprojekte", (aktion, caption, text, prozent) => true, (caption, text, typ, buttons, helpCtx) => 0));
        var access = new MStationAccess { Messanlagenfamilie = "VMGSimulation" };
        access.DefaultAccessParameter(driverService.DriverProxyList, access.AccessParameter);
        driverService.SetMStationAccess(access.Messanlagenfamilie, "", access.AccessParameter);

        var readoutData = driverService.ReadMeasurementUnit(project, [mLevel], mLevel);

        Assert.NotNull(readoutData);
        Assert.Equal(5, readoutData.Messprojekte.Length);
        // As ReadoutViewModel fills them for the import rows.
        var selected = readoutData.Messprojekte.Select(m =>
        {
            m.ProjektName = readoutData.ProjektUnterstuetzung && readoutData.SelectedProject == null ? m.ProjektName : project.Name;
            m.MesspegelName = readoutData.Messpegelunterstuetzung ? m.MesspegelName : mLevel.Name;
            return m;
        }).ToArray();
        Assert.True(await driverService.ReadoutAsync(mLevel.CompanyGlobalId, readoutData, selected));

        var lines = readoutData.Messprojekte.Where(m => m.Datentyp != MPDatentyp.Datalogger).ToList();
        Assert.Equal(3, lines.Count);
        var mLevels = kernel.Get<IMLevelDataService>().Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, false);
        var imported = mLevels.SelectMany(l => kernel.Get<IMSeriesDataService>().Get(l.CompanyGlobalId, l.ProjectGlobalId, l.GlobalId, true)).ToList();
        Assert.Equal(lines.Select(m => m.Name).Order(), imported.Select(s => s.Name).Order());
        foreach (var series in imported)
        {
            var messprojekt = lines.Single(m => m.Name == series.Name);
            Assert.Equal(MeasurementStates.Complete, series.MeasurementState);
            Assert.Equal(messprojekt.Messlaenge, series.Depth);
            Assert.Equal(20, series.MValues.Count);
            Assert.Equal([Sensortyp.A, Sensortyp.B], series.Sensors.Select(s => s.Sensortyp));
            Assert.All(series.MValues, row => Assert.True(row.MValues[0, (int)Sensortyp.A] != 0 && row.MValues[0, (int)Sensortyp.B] != 0));
        }
    }
}
