/*
 * Tests the SINC and NMG-D-K2 probe drivers, opened through DriverHarness as probes (aktionId 5)
 * with magnetic declination settings. The simulation theory checks that every requested channel
 * comes back once, in request order, and that angle channels hold finite numbers. The serial tests
 * run the real drivers over a socat pair against a SincProbe fed fixed values. They then check the
 * unit name and how each sent value reaches its channel: NMG-D-K2 reorders, negates and scales
 * some values, while SINC passes them through raw.
 */
using Xunit;
using GlBusDevice;
using SELDANOR.Drivers;
using SINC;

namespace BRADENO.Tests.SincNma09Vmg;

public class SincDriverTests
{
    /// <summary>
    /// Settings for opening a probe: a declination per axis and a moving average of 1. The serial
    /// K2 test adds its connection type to the same container.
    /// </summary>
    private static DriverContainer MagneticDeclination()
    {
        var access = new DriverContainer();
        access.SetDouble("MagneticDeclinationX", 20.6541);
        access.SetDouble("MagneticDeclinationY", 1.1555);
        access.SetDouble("MagneticDeclinationZ", -44.0811);
        access.SetInt32("MovingAverage", 1);
        return access;
    }

    [Theory]
    [InlineData("NMG-D-K2Simulation")]
    [InlineData("SINCSimulation")]
    public void Simulation_reports_each_requested_channel_once_with_finite_angles(string name)
    {
        // Any name other than SINCSimulation gets the K2 simulation.
        object driver = name == "SINCSimulation" ? new MessanlageSincSimulation() : new MessanlageGalralioK2Simulation();
        var harness = new DriverHarness(driver, name, "ISonde");
        Assert.True(harness.Open(MagneticDeclination(), 5));

        var (requested, records) = harness.ReadAllChannels();

        // The trailing -1 only ends the request, so the records must match the channels before it,
        // one each, in order.
        Assert.Equal(requested[..^1], records.Select(r => r.Messkanal));
        // Records in these angle categories must be finite, and their channel numbers are looked
        // up from the driver's own channel info rather than fixed.
        int[] angles = [Konstanten.KTAz, Konstanten.KTEl, Konstanten.KTRo, Konstanten.KTD, Konstanten.KTI];
        harness.Proxy.Sonde.LeseInfos(out _, out Kanalinfo[] kanalinfos);
        var angleChannels = kanalinfos.Where(k => angles.Contains(k.Kategorie)).Select(k => k.Messkanal).ToList();
        // Keeps the All check below from passing vacuously when no angle channel exists.
        Assert.NotEmpty(angleChannels);
        Assert.All(records.Where(r => angleChannels.Contains(r.Messkanal)), r => Assert.True(double.IsFinite(r.Messwert)));
    }

    [Collection(ProbeDrivers.SerialLineCom1.Name)]
    public class OverSerialLine
    {
        [Fact]
        public void NMG_D_K2_reports_the_values_the_probe_sent()
        {
            using var line = new SerialLine();
            using var probe = new SincProbe(line.DeviceEnd, 1, 38, 1, 1, 4);
            float[] sent = [100f, -200f, 900f, 21.5f, 20f, 1f, -44f, 24.2f];
            sent.CopyTo(probe.Values, 0);
            var harness = new DriverHarness(new MessanlageGalralioK2(), "NMG-D-K2", "ISonde");
            var access = MagneticDeclination();
            // Tells the K2 driver to connect through the serial port.
            access.SetString("Verbindungstyp", "Comport");

            Assert.True(harness.Open(access, 5), string.Join("; ", harness.Meldungen));
            harness.Proxy.Verbindung.AktuelleMessanlagename(out string messanlagename);
            var (requested, records) = harness.ReadAllChannels();
            // Closed with the same settings container it was opened with.
            harness.Proxy.Verbindung.Finalisierung(access);

            Assert.Equal("NMG D K2 V1.1", messanlagename);
            Assert.Equal(requested[..^1], records.Select(r => r.Messkanal));
            harness.Proxy.Sonde.LeseInfos(out _, out Kanalinfo[] kanalinfos);
            // Finds the one channel of the given category, then the one record for that channel;
            // Single throws if either is missing or repeated.
            double Value(int kategorie) => records.Single(r => r.Messkanal == kanalinfos.Single(k => k.Kategorie == kategorie).Messkanal).Messwert;
            // The third sent value divided by 1000: 900 gives 0.9.
            Assert.Equal(900f / 1000.0, Value(Konstanten.KTA));
            // The second sent value negated and divided by 1000: -200 gives 0.2.
            Assert.Equal(200f / 1000.0, Value(Konstanten.KTB));
            // The first sent value negated and divided by 1000: 100 gives -0.1.
            Assert.Equal(-100f / 1000.0, Value(Konstanten.KTH));
            // The fourth and eighth sent values pass through unscaled.
            Assert.Equal(21.5f, Value(Konstanten.KTT));
            Assert.Equal(24.2f, Value(Konstanten.KTU));
        }

        [Fact]
        public void SINC_reports_the_raw_values_the_probe_sent()
        {
            using var line = new SerialLine();
            using var probe = new SincProbe(line.DeviceEnd, 1, 31, 2, 0, 1);
            float[] sent = [-12.5f, 333f, 707f, 18.25f, -3.5f, 40f, 2f, 12.75f];
            sent.CopyTo(probe.Values, 0);
            var harness = new DriverHarness(new MessanlageSinc(), "SINC", "ISonde");

            Assert.True(harness.Open(MagneticDeclination(), 5), string.Join("; ", harness.Meldungen));
            harness.Proxy.Verbindung.AktuelleMessanlagename(out string messanlagename);
            var records = new List<MesswertRec>();
            // aX, aY, aZ, mX, mY, mZ, temperature, voltage and the terminator.
            int[] requested = [1, 2, 3, 4, 5, 6, 14, 17, -1];
            // Channels are requested by fixed number here rather than from the channel info, so
            // the test pins which probe value answers each channel.
            Assert.True(harness.Proxy.Messwerte.LeseMesswerte(requested, new DriverContainer(), (rec, mit) => { records.Add(rec); return true; }, _ => true));
            harness.Proxy.Verbindung.Finalisierung(new DriverContainer());

            Assert.Equal("SINC V2.0", messanlagename);
            Assert.Equal(requested[..^1], records.Select(r => r.Messkanal));
            // Values come back unscaled, but not in the probe's order. Channels 1 to 6 take
            // sent[0..2] and sent[4..6], channel 14 gets sent[3] (18.25) and channel 17 gets
            // sent[7] (12.75).
            Assert.Equal(new double[] { sent[0], sent[1], sent[2], sent[4], sent[5], sent[6], sent[3], sent[7] }, records.Select(r => r.Messwert));
        }

    }
}
