/*
 * Checks the TORSATRA probe driver through ProbeDriverHost in two forms. The simulation must list
 * and read the channels of the variant named by the Sondenvariante access parameter, and must
 * refuse a wrong key. The real driver must read a TorsatraProbe that answers on the probe end of a
 * pseudo-terminal line. The real-driver tests subclass MessanlageTORSATRA only to swap in a port
 * whose DTR switch powers that probe.
 */
using ProbeDevices;
using SELDANOR.Drivers;
using TORSATRA;
using TORSATRA.Logic;
using TORSATRA.Resources;
using Xunit;

namespace BRADENO.Tests.ProbeDrivers;

public class TorsatraSimulationTests
{
    [Fact]
    public void Simulation_ListsAndReadsTheChosenVariantsChannels()
    {
        var host = new ProbeDriverHost(new MessanlageTORSATRASimulation(), "TORSATRASimulation");
        // Set before Initialisierung, so the simulation starts as this variant.
        host.Zugang.AccessParameter["Sondenvariante"] = "BasisKompass";
        Assert.True(host.Initialisierung());

        Assert.True(host.Proxy.Sonde.LeseInfos(out _, out var kanaele));
        // Basis A, B, H, T on bus address 0; compass V and H (both D) and R (I) on address 2.
        Assert.Equal([1, 2, 3, 4, 9, 10, 11], kanaele.Select(k => k.Messkanal));
        Assert.Equal([Konstanten.KTA, Konstanten.KTB, Konstanten.KTH, Konstanten.KTT, Konstanten.KTD, Konstanten.KTD, Konstanten.KTI],
            kanaele.Select(k => k.Kategorie));

        // Reads every listed channel in one call and hands the values, with their channel infos,
        // to the host's range check.
        ProbeDriverHost.AssertInRange(kanaele, host.LeseMesswerte(kanaele.Select(k => k.Messkanal).ToArray()));
    }

    [Fact]
    public void Simulation_RefusesInitialisierungWithoutMatchingKey()
    {
        new ProbeDriverHost(new MessanlageTORSATRASimulation(), "TORSATRASimulation").AssertRefusesWrongKey();
    }
}

/// <summary>
/// Tests in this collection run one after another, because they share the one pseudo-terminal path.
/// </summary>
[Collection(SerialLineCom1.Name)]
public class TorsatraDriverTests
{
    /// <summary>
    /// The real driver on a pseudo-terminal. A pseudo-terminal has no modem lines, so the port
    /// hands the DTR supply switch straight to the stand-in probe.
    /// </summary>
    private class TorsatraOnPseudoTerminal(TorsatraProbe probe) : MessanlageTORSATRA
    {
        /// <summary>
        /// Each new port gets the same probe, so switching DTR on any port powers it.
        /// </summary>
        protected override ComPortTORSATRA NeuerComPort() => new Port(probe);

        private class Port(TorsatraProbe probe) : ComPortTORSATRA
        {
            public override void ChangeDTR(bool ADTR)
            {
                // With no probe, switching DTR does nothing, so nothing ever answers on the line.
                if (probe != null) probe.Versorgung = ADTR;
            }
        }
    }

    [Fact]
    public void ReportsTheValuesTheProbeSent()
    {
        using var line = new SerialLine(SerialLineCom1.Pfad);
        var probe = new TorsatraProbe(line.ProbeEnd);
        // Bus address 0 gets an identification text and four raw values; address 2 does the same
        // with its own four below.
        probe.Controller(0, "MUFU V1.00 13-01-97 A0B0H0T0 DN10000", 1234, -567, 89, 215);
        probe.Controller(2, "MUFU V1.00 13-01-97 V0H0R0T0 DN10002", 12345, 23456, -4500, 0);
        var host = new ProbeDriverHost(new TorsatraOnPseudoTerminal(probe), "TORSATRA");

        Assert.True(host.Initialisierung());
        Assert.True(host.Proxy.Sonde.LeseInfos(out _, out var kanaele));
        Assert.Equal([1, 2, 3, 4, 9, 10, 11], kanaele.Select(k => k.Messkanal));
        var werte = host.LeseMesswerte(1, 2, 3, 4, 9, 10, 11);
        // The connection is closed before any assertion can throw, so the line is released even
        // when a check fails.
        host.Proxy.Verbindung.Finalisierung(host.Zugang.AccessParameter);

        Assert.All(werte.Values, w => Assert.Equal(0, w.Fehlerklasse));
        // Expected values, traced from the raw numbers sent: 1234 → 0.1234, -567 → -0.0567, 89 →
        // 0.0089, 215 → 21.5, 12345 → 123.45, 23456 → 234.56, -4500 → -45.0. The fourth value sent
        // to address 2 has no channel among the seven.
        Assert.Equal([0.1234, -0.0567, 0.0089, 21.5, 123.45, 234.56, -45.0], werte.Values.Select(w => Math.Round(w.Messwert, 6)));
    }

    [Fact]
    public void SilentProbe_ReportsNoProbeFound()
    {
        using var line = new SerialLine(SerialLineCom1.Pfad);
        // No probe is attached, so the driver never gets an answer.
        var host = new ProbeDriverHost(new TorsatraOnPseudoTerminal(null), "TORSATRA");

        Assert.False(host.Initialisierung());
        Assert.Equal([TORSATRAResources.KeineSondegefunden], host.Meldungen);
        // The failure is also recorded as the last error, under the initialisation function.
        Assert.True(host.Proxy.Fehler.LetzterFehler(out int funktion, out _));
        Assert.Equal(Konstanten.fktInitialisierung, funktion);
    }
}
