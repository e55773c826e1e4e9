using Xunit;
using System.Diagnostics;
using SELDANOR.Drivers;

namespace BRADENO.Tests.SincNma09Vmg;

/// <summary>Registers a driver as DriverService.LoadDrivers does and records its messages.</summary>
internal sealed class DriverHarness
{
    public List<string> Meldungen { get; } = [];
    public DriverProxy Proxy { get; }

    public DriverHarness(object driver, string name, string interfaceName)
    {
        var list = new DriverProxyList();
        string dataDir = Path.Combine(Path.GetTempPath(), "bradeno-tests", name);
        Assert.True(list.InsertDriver(driver, "", dataDir, name, 0, interfaceName,
            (aktion, caption, text, prozent) => (aktion & 128) == 0,
            (caption, text, typ, buttons, helpCtx) => { Meldungen.Add(text); return 0; }));
        Proxy = list[name];
    }

    /// <summary>Opens the device with the program parameters DriverService passes for a probe (5) or a measuring unit (1).</summary>
    public bool Open(DriverContainer access, int aktionId)
    {
        var programm = new DriverContainer();
        programm.SetBoolean("Stumm", false);
        programm.SetBoolean("NurWenigeParameter", false);
        programm.SetInt32("AktionID", aktionId);
        return Proxy.Verbindung.Initialisierung(access, programm);
    }

    /// <summary>Reads the probe's channels the way DriverService.ReadAllMValues asks for them, -1 last.</summary>
    public (int[] Requested, List<MesswertRec> Records) ReadAllChannels()
    {
        Assert.True(Proxy.Sonde.LeseInfos(out _, out Kanalinfo[] kanalinfos));
        int[] requested = [.. kanalinfos.Select(k => k.Messkanal), -1];
        var records = new List<MesswertRec>();
        Assert.True(Proxy.Messwerte.LeseMesswerte(requested, new DriverContainer(), (rec, mit) => { records.Add(rec); return true; }, _ => true));
        return (requested, records);
    }
}

/// <summary>
/// A pseudo-terminal pair made by socat. The driver's end is "COM1" in the working directory: off
/// Windows the drivers leave SerialComPort's own port name "COM1", which the serial port opens
/// relative to the working directory. The device's end is a second link.
/// </summary>
internal sealed class SerialLine : IDisposable
{
    private readonly Process _socat;
    private readonly string _driverEnd = Path.Combine(Environment.CurrentDirectory, "COM1");

    public string DeviceEnd { get; } = Path.Combine(Path.GetTempPath(), $"glbus-{Guid.NewGuid():N}");

    public SerialLine()
    {
        File.Delete(_driverEnd);
        _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={_driverEnd} pty,raw,echo=0,link={DeviceEnd}"))!;
        var until = DateTime.Now.AddSeconds(10);
        while (!(File.Exists(_driverEnd) && File.Exists(DeviceEnd)) && DateTime.Now < until)
            Thread.Sleep(20);
    }

    public void Dispose()
    {
        _socat.Kill();
        _socat.WaitForExit();
        File.Delete(_driverEnd);
        File.Delete(DeviceEnd);
    }
}

