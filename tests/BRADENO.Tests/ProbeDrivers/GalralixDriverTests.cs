/*
 * Runs the GALRALIO-HPG driver through ProbeDriverHost, which registers it and opens it with the
 * app's access and program parameters. The simulation variant is read for the chosen probe
 * variant's channels and checked against a mismatched host key. The serial tests put the real
 * driver on a pseudo-terminal at SerialLineCom1.Pfad, with a simulated bus or ASCII probe (or
 * none) on the line's other end. The connection is finalized before the values are checked. The
 * remaining tests steer Initialisierung into failure and read the error back through the driver's
 * Fehler interface.
 */
using BRADENO.BusinessObjects;
using GALRALIX.Logic;
using Ninject;
using ProbeDevices;
using SELDANOR.Bluetooth;
using SELDANOR.Drivers;
using SELDANOR.SerialCommunication;
using Xunit;

namespace BRADENO.Tests.ProbeDrivers;

public class GalralixSimulationTests
{
    [Fact]
    public void Simulation_ListsAndReadsTheChosenVariantsChannels()
    {
        var host = new ProbeDriverHost(new MessanlageDSSimulation(), "GALRALIO-HPGSimulation");
        // Sondenvariante picks which simulated probe variant the channel list and the values come
        // from.
        host.Zugang.AccessParameter["Sondenvariante"] = "ABV";
        Assert.True(host.Initialisierung());

        Assert.True(host.Proxy.Sonde.LeseInfos(out _, out var kanaele));
        // ABV probe: A, B and the rotation V on channels 1 to 3 of type value 1.
        Assert.Equal([5, 6, 7], kanaele.Select(k => k.Messkanal));
        Assert.Equal([Konstanten.KTA, Konstanten.KTB, Konstanten.KTV], kanaele.Select(k => k.Kategorie));

        // AssertInRange requires one record per listed channel, each with Fehlerklasse 0 and a
        // value within that channel's Minimum and Maximum.
        ProbeDriverHost.AssertInRange(kanaele, host.LeseMesswerte(5, 6, 7));
    }

    [Fact]
    public void Simulation_RefusesInitialisierungWithoutMatchingKey()
    {
        new ProbeDriverHost(new MessanlageDSSimulation(), "GALRALIO-HPGSimulation").AssertRefusesWrongKey();
    }
}

/// <summary>
/// All tests in this class open the same COM1 path, so they join the collection that disables
/// parallel runs.
/// </summary>
[Collection(SerialLineCom1.Name)]
public class GalralixDriverTests
{
    /// <summary>
    /// The real driver on a pseudo-terminal, which has no carrier line (and no modem is used).
    /// </summary>
    private class DsOnPseudoTerminal : MessanlageDS
    {
        protected override SerialComPort NeuerComPort() => new Port();

        private class Port : SerialComPort
        {
            public override bool DCD => false;
        }
    }

    private static ProbeDriverHost OverComport()
    {
        var host = new ProbeDriverHost(new DsOnPseudoTerminal(), "GALRALIO-HPG");
        // The driver's default connection type is Bluetooth (as the last test asserts), so the
        // serial tests switch it to Comport here.
        host.Zugang.AccessParameter["Verbindungstyp"] = "Comport";
        return host;
    }

    [Fact]
    public void BusProbe_ReportsTheValuesTheProbeSent()
    {
        using var line = new SerialLine(SerialLineCom1.Pfad);
        // Family 0x19, vertical variant (ABTF): A, B and T on mask bits 0, 1 and 4.
        _ = new GalralioBusProbe(line.ProbeEnd, 0x19, 0, new() { [0] = 0.01234f, [1] = -0.0056f, [4] = 21.5f });
        var host = OverComport();

        Assert.True(host.Initialisierung());
        Assert.True(host.Proxy.Sonde.LeseInfos(out var sonde, out var kanaele));
        Assert.Equal(Orientierung.Vertikal, sonde.Orientierung);
        Assert.Equal([29, 30, 31], kanaele.Select(k => k.Messkanal));
        var werte = host.LeseMesswerte(29, 30, 31);
        // Finalisierung runs before the value checks, so a wrong value still ends the connection
        // for the next test on COM1.
        host.Proxy.Verbindung.Finalisierung(host.Zugang.AccessParameter);

        Assert.All(werte.Values, w => Assert.Equal(0, w.Fehlerklasse));
        // The driver reports doubles widened from the probe's floats, so the expected values are
        // the same float literals cast to double; 21.5 is exact in both types.
        Assert.Equal([(double)0.01234f, (double)-0.0056f, 21.5], werte.Values.Select(w => w.Messwert));
    }

    [Fact]
    public void AsciiProbe_ReportsTheValuesTheProbeSent()
    {
        using var line = new SerialLine(SerialLineCom1.Pfad);
        _ = new GalralioAsciiProbe(line.ProbeEnd, (0.1234, 4), (-0.0056, 4));
        var host = OverComport();

        Assert.True(host.Initialisierung());
        Assert.True(host.Proxy.Sonde.LeseInfos(out _, out var kanaele));
        Assert.Equal([1, 2], kanaele.Select(k => k.Messkanal));
        var werte = host.LeseMesswerte(1, 2);
        host.Proxy.Verbindung.Finalisierung(host.Zugang.AccessParameter);

        Assert.All(werte.Values, w => Assert.Equal(0, w.Fehlerklasse));
        // Rounding to six decimals keeps the comparison free of small binary differences in the
        // converted values.
        Assert.Equal([0.1234, -0.0056], werte.Values.Select(w => Math.Round(w.Messwert, 6)));
    }

    [Fact]
    public void SilentProbe_ReportsNoAnswerForEachChannel()
    {
        // No probe is attached to the line, so Initialisierung still succeeds but every requested
        // channel comes back with errNoAnswer.
        using var line = new SerialLine(SerialLineCom1.Pfad);
        var host = OverComport();

        Assert.True(host.Initialisierung());
        var werte = host.LeseMesswerte(1, 2);
        host.Proxy.Verbindung.Finalisierung(host.Zugang.AccessParameter);

        Assert.Equal([DSCommunication.errNoAnswer, DSCommunication.errNoAnswer], werte.Values.Select(w => w.Fehlerklasse));
    }

    [Fact]
    public void UnknownConnectionType_EndsInTheDriversErrorReport()
    {
        var host = OverComport();
        // Any connection type other than the ones the driver handles makes Initialisierung fail,
        // and LetzterFehler then names fktInitialisierung as the failing function.
        host.Zugang.AccessParameter["Verbindungstyp"] = "Modem";

        Assert.False(host.Initialisierung());
        Assert.True(host.Proxy.Fehler.LetzterFehler(out int funktion, out _));
        Assert.Equal(Konstanten.fktInitialisierung, funktion);
    }

    [Fact]
    public void Bluetooth_WithoutRadio_EndsInTheDriversErrorReport()
    {
        // The real BluetoothManager is bound as a singleton in the shared kernel, so on a machine
        // without a radio the driver's attempt reports NoBluetoothRadio.
        NinjectKernel.GetStandardKernel().Bind<IBluetoothManager>().To<BluetoothManager>().InSingletonScope();
        // The plain MessanlageDS is used here, since this path never opens a serial port.
        var host = new ProbeDriverHost(new MessanlageDS(), "GALRALIO-HPG");
        Assert.Equal("Bluetooth", host.Zugang.AccessParameter["Verbindungstyp"]);
        host.Zugang.AccessParameter["BluetoothAddresse"] = "00:11:22:33:44:55";

        Assert.False(host.Initialisierung());
        // The message callback set up by ProbeDriverHost collects every text the driver shows, so
        // exactly one message, the no-radio text, must have been shown.
        Assert.Equal([SELDANOR.Bluetooth.Resources.Resources.NoBluetoothRadio], host.Meldungen);
        Assert.True(host.Proxy.Fehler.LetzterFehler(out int funktion, out _));
        Assert.Equal(Konstanten.fktInitialisierung, funktion);
    }
}
