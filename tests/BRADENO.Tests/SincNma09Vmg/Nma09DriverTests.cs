/*
 * Drives the NMA09 measuring-unit driver through DriverHarness in two setups. Without a Windows
 * registry, USB detection must fail with the driver's own message and error entry. Over a socat
 * serial line, it runs against a simulated Nma9 unit holding two stored measurements. That test
 * lists the stored projects, selects each by name and reads all its values, then checks names,
 * times, data types, lengths and scaled values against what the unit was given.
 */
using Xunit;
using GlBusDevice;
using NMA09;
using SELDANOR.Drivers;

namespace BRADENO.Tests.SincNma09Vmg;

public class Nma09DriverTests
{
    /// <summary>
    /// Connection settings for opening the unit: the baud rate goes in as a string, and anschluss
    /// picks the interface kind, asUSB or asSerial here.
    /// </summary>
    private static DriverContainer Access(string anschluss)
    {
        var access = new DriverContainer();
        access.SetString("Interface", anschluss);
        access.SetInt32("InterfaceNo", 1);
        access.SetString("Baudrate", "38400");
        return access;
    }

    [Fact]
    public void USB_detection_ends_in_its_own_error_without_a_Windows_registry()
    {
        Assert.SkipWhen(OperatingSystem.IsWindows(), "Windows has a registry to search.");
        var harness = new DriverHarness(new MessanlageNMA09(), "NMA09", "IMessprojekte");

        // Opened with aktionId 1, the value DriverHarness uses for a measuring unit.
        Assert.False(harness.Open(Access("asUSB"), 1));

        string fehler = string.Format(NMA09.Resources.ErrorUSBNMA9Notfound, 12);
        // The failure is shown exactly once through the harness's message callback, with the
        // resource text formatted with 12.
        Assert.Equal([fehler], harness.Meldungen);
        Assert.True(harness.Proxy.Fehler.LetzterFehler(out int funktionId, out string text));
        // The same text is kept as the driver's last error, tagged with function id 40.
        Assert.Equal((40, fehler), (funktionId, text));
    }

    /// <summary>
    /// Shares a collection with the other serial tests, and xUnit runs the tests of one collection
    /// one at a time, so only one socat pair owns the COM1 link in the working directory at once.
    /// </summary>
    [Collection(ProbeDrivers.SerialLineCom1.Name)]
    public class OverSerialLine
    {
        [Fact]
        public void Stored_projects_and_their_values_are_read()
        {
            using var line = new SerialLine();
            using var unit = new Nma9(line.DeviceEnd, 0, 3, 0, 2);
            var time = new DateTime(2024, 3, 5, 14, 30, 12);
            // The test expects raw values divided by 10000 and depths in dm divided by 10: row (5,
            // [1234, -567]) reads as depth 0.5 with 0.1234 and -0.0567. The second pair of rows
            // comes back as Messungtyp 12.
            unit.Measurements.Add(new Nma9Measurement
            {
                Time = time, ProbeType = (byte)Sondentyp.NMGDigital, Sequence = (byte)Messfolge.mf01u01,
                Name = "ABC", Number1 = 1, Number2 = 2, ProbeLengthDm = 5, DepthDm = 10,
                Rows = [(5, [1234, -567]), (10, [2345, -678]), (10, [-1200, 560]), (5, [-2300, 670])],
            });
            // For this HPG measurement the first raw value is expected divided by 1000 (1000 to
            // 1.0) and the second by 10 (215 to 21.5). Control1 and Control2 come back at depth 0
            // as Messungtyp 41 and 42 (1500 to 1.5, -250 to -0.25).
            unit.Measurements.Add(new Nma9Measurement
            {
                Time = time.AddDays(1), ProbeType = (byte)Sondentyp.HPGmm, Sequence = (byte)Messfolge.mf01,
                Name = "HPG", Number1 = 3, Number2 = 4, ProbeLengthDm = 10, DepthDm = 20, Control1 = 1500, Control2 = -250,
                Rows = [(10, [1000, 215]), (20, [2000, 220])],
            });
            var harness = new DriverHarness(new MessanlageNMA09(), "NMA09", "IMessprojekte");

            // If opening fails, the messages collected by the harness become the failure text.
            Assert.True(harness.Open(Access("asSerial"), 1), string.Join("; ", harness.Meldungen));
            harness.Proxy.Verbindung.AktuelleMessanlagename(out string messanlagename);
            Assert.True(harness.Proxy.Messprojekte.LeseMessprojekte(out Messprojekt[] projekte));
            // Each project must be selected with SetzeMessprojekt before LeseMesswerte reads its
            // Anzahl values from index 0.
            var werte = projekte.ToDictionary(p => p.Name, p =>
            {
                var records = new List<(double, int, int, double)>();
                Assert.True(harness.Proxy.Messprojekte.SetzeMessprojekt("", "", p.Name));
                Assert.True(harness.Proxy.Messwertspeicher.LeseMesswerte(0, p.Anzahl,
                    (rec, mit) => { records.Add((rec.Tiefe, rec.Messungtyp, rec.Kategorie, rec.Messwert)); return true; }));
                return records;
            });
            // Closed before the comparisons below, so a mismatch there still leaves the connection
            // finalised.
            harness.Proxy.Verbindung.Finalisierung(new DriverContainer());

            Assert.Equal("NMA9 V3.0", messanlagename);
            // Project names join Name, Number1 and Number2 as two-digit numbers: ABC, 1, 2 gives
            // ABC-01-02.
            Assert.Equal(["ABC-01-02", "HPG-03-04"], projekte.Select(p => p.Name));
            Assert.Equal([time, time.AddDays(1)], projekte.Select(p => p.Zeit));
            Assert.Equal([MPDatentyp.Linienmessprogramm, MPDatentyp.LinienmessprogrammHPG], projekte.Select(p => p.Datentyp));
            // ProbeLengthDm and DepthDm are divided by 10 into step length and measuring length: 5
            // and 10 give 0.5 and 1.0.
            Assert.Equal([(0.5, 1.0), (1.0, 2.0)], projekte.Select(p => (p.Schrittlaenge, p.Messlaenge)));
            Assert.Equal(
            [
                (0.5, 1, 1001, 0.1234), (0.5, 1, 1002, -0.0567), (1.0, 1, 1001, 0.2345), (1.0, 1, 1002, -0.0678),
                (1.0, 12, 1001, -0.12), (1.0, 12, 1002, 0.056), (0.5, 12, 1001, -0.23), (0.5, 12, 1002, 0.067),
            ], werte["ABC-01-02"]);
            Assert.Equal(
            [
                (1.0, 1, 1016, 1.0), (1.0, 1, 1006, 21.5), (2.0, 1, 1016, 2.0), (2.0, 1, 1006, 22.0),
                (0.0, 41, 1016, 1.5), (0.0, 42, 1016, -0.25),
            ], werte["HPG-03-04"]);
        }
    }
}
