/*
 * Loads every driver through the kernel's IDriverService, the way the settings and
 * MeasurementService use them. It opens the GALRALIO-HPG simulation with its default access
 * parameters and reads each requested channel once. Each record must arrive with error class 0 and
 * within its channel's minimum and maximum.
 */
using System.Collections.Concurrent;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.Tests.BusinessData;
using Ninject;
using SELDANOR.Drivers;
using Xunit;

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
        // Subset only requires these four names to be present; other loaded drivers are allowed.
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
        // TryAdd keeps the first record per channel number.
        Assert.True(driverService.ReadMValues(kanaele, (rec, mitMesswert) => values.TryAdd(rec.Messkanal, rec), rec => true));
        // The device is closed before the checks, so a failing assertion does not leave it open.
        driverService.CloseDevice();

        // With records keyed by channel, equal counts mean one record per requested channel and
        // none for -1.
        Assert.Equal(driverService.KanalinfosRequest.Length, values.Count);
        foreach (var kanal in driverService.KanalinfosRequest)
        {
            var rec = values[kanal.Messkanal];
            Assert.Equal(0, rec.Fehlerklasse);
            Assert.InRange(rec.Messwert, kanal.Minimum, kanal.Maximum);
        }
    }
}
