/*
 * Opens the VMG simulation as a measuring unit with empty settings. It checks that the unit
 * reports and accepts a clock and lists five fixed projects. For each selected project it must
 * return exactly Anzahl values with depths inside its measuring length.
 */
using Xunit;
using SELDANOR.Drivers;
using VMGSimulation;

namespace BRADENO.Tests.SincNma09Vmg;

public class VmgDriverTests
{
    [Fact]
    public void VMG_simulation_lists_its_projects_gives_their_values_and_keeps_time()
    {
        var harness = new DriverHarness(new MessanlageVMGSimulation(), "VMGSimulation", "IMessprojekte");
        Assert.True(harness.Open(new DriverContainer(), 1));
        harness.Proxy.Verbindung.AktuelleMessanlagename(out string messanlagename);
        // Both properties are looked up under the unit name the driver reported just above.
        harness.Proxy.Eigenschaften.Eigenschaftvorhanden(messanlagename, Konstanten.egLeseZeit, out bool hatZeit);
        harness.Proxy.Eigenschaften.Eigenschaftvorhanden(messanlagename, Konstanten.egSetzeZeit, out bool hatZeitSetzen);

        Assert.True(hatZeit && hatZeitSetzen);
        Assert.True(harness.Proxy.Zeit.LeseZeit(out DateTime zeit));
        // The simulated clock must read within the last minute of the host's current time.
        Assert.InRange(zeit, DateTime.Now.AddMinutes(-1), DateTime.Now);
        Assert.True(harness.Proxy.Zeit.SetzeZeit(DateTime.Now));

        Assert.True(harness.Proxy.Messprojekte.LeseMessprojekte(out Messprojekt[] projekte));
        Assert.Equal(["Messung Datenlogger 1", "Messung Datenlogger 2", "Linienmessung 1", "Linienmessung 2", "Linienmessung 3"], projekte.Select(p => p.Name));
        foreach (var projekt in projekte)
        {
            var records = new List<MesswertRec>();
            // Selection comes first, because LeseMesswerte takes only a start index and a count.
            Assert.True(harness.Proxy.Messprojekte.SetzeMessprojekt(projekt.ProjektName, projekt.MesspegelName, projekt.Name));
            Assert.True(harness.Proxy.Messwertspeicher.LeseMesswerte(0, projekt.Anzahl, (rec, mit) => { records.Add(rec); return true; }));
            Assert.Equal(projekt.Anzahl, records.Count);
            // Line projects carry depths within their measuring length; data loggers carry none.
            Assert.All(records, r => Assert.InRange(r.Tiefe, 0, projekt.Messlaenge));
        }
        harness.Proxy.Verbindung.Finalisierung(new DriverContainer());
    }
}
