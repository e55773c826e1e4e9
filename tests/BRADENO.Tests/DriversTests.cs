/*
 * Checks how a driver joins the driver list and how the driver container stores parameters. The
 * probe driver answers a two-step handshake: DLLInit1 hands out a number, and DLLInit2 sets
 * Authenticated only when the key equals DriversHelp.KeyCoding of that number. A passing insert
 * therefore shows the list sent the matching key. The container tests trace values through text in
 * German number and time formats and back.
 */
using SELDANOR.Drivers;
using Xunit;

namespace BRADENO.Tests;

public class DriversTests
{
    /// <summary>A probe driver that answers with the given interface id and checks the host's key like the real drivers.</summary>
    class ProbeDriver(DLL_SchnittstelleID id) : IVersion, IMessanlagen, IInitialisierung, ISonde
    {
        /// <summary>
        /// This is kept between DLLInit1 and DLLInit2, so the two calls must come in that order on
        /// the same instance.
        /// </summary>
        long _cryptNo;
        public bool Authenticated;

        public bool DLL_Version_Belrenex(out DLL_SchnittstelleID schnittstelleID, out int hauptversion, out int unterversion,
            out int dllHauptversion, out int dllUnterversion, out DateTime datum)
        {
            (schnittstelleID, hauptversion, unterversion, dllHauptversion, dllUnterversion, datum) = (id, 16, 0, 1, 2, DateTime.Today);
            return true;
        }

        public bool Messanlagenfamilie(out Messanlagenfamilieninfo info)
        {
            info = new Messanlagenfamilieninfo { Name = "PROBE", Anzeigename = "Test probe" };
            return true;
        }

        public bool UnterstuetzteMessanlagen(out Messanlageversion[] versionen)
        {
            versionen = new[] { new Messanlageversion { Name = "P1", Anzeigename = "Probe 1" } };
            return true;
        }

        public bool DLLInit1(int programID, out long cryptNo)
        {
            _cryptNo = cryptNo = DriversHelp.GetCryptNo();
            // Any program id other than 0 is refused, which the refusal test uses to stop the
            // handshake at this step.
            return programID == 0;
        }

        public bool DLLInit2(string dir, string dataDir, bool debug, WartenfensterCallback w, MeldungsfensterCallback m, long key)
            => Authenticated = key == DriversHelp.KeyCoding(_cryptNo);

        /// <summary>
        /// The tests never reach these members; a call would throw and fail them.
        /// </summary>
        public bool LeseInfos(out Sondeninfo sondeninfo, out Kanalinfo[] kanalinfos) => throw new NotSupportedException();
        public bool LeseSteuerelemente(out Steuerelement[] steuerelemente) => throw new NotSupportedException();
        public bool SteuerelementAusfuehren(int id, string data) => throw new NotSupportedException();
        public bool Befehl(int adresse, int befehl, ref int p1, ref int p2, ref double pd, ref string ps) => throw new NotSupportedException();
    }

    /// <summary>
    /// Every insert uses the family PROBE, a driver data folder under the temp path and the list's
    /// own callbacks; only the interface name and the program id vary.
    /// </summary>
    static bool Insert(DriverProxyList list, object driver, string interfaceName, int programID = 0) =>
        list.InsertDriver(driver, "", Path.Combine(Path.GetTempPath(), "bradeno-drv"), "PROBE", programID, interfaceName,
            list.WartenfensterCallback, list.MeldungsfensterCallback);

    [Fact]
    public void InsertDriverRegistersAMeasuringUnitDriverWithTheNamedInterfaceAfterTheHandshake()
    {
        var list = new DriverProxyList();
        var driver = new ProbeDriver(DLL_SchnittstelleID.Messanlage);

        // The probe implements ISonde and reports the measuring unit interface id, so this insert
        // is accepted.
        Assert.True(Insert(list, driver, "ISonde"));
        Assert.True(driver.Authenticated);
        // The driver is filed under PROBE but found in lower case, so the lookup ignores case.
        var proxy = list["probe"];
        Assert.Same(driver, proxy.Sonde);
        // The driver was inserted as ISonde, so the IMessprojekte slot stays empty.
        Assert.Null(proxy.Messprojekte);
        Assert.Equal("Test probe", proxy.AnzeigeName);
        // Maps the internal version name, again matched without regard to case, to its display
        // name.
        Assert.Equal("Probe 1", proxy.VersionenInternNachAnzeigename("p1"));
    }

    [Fact]
    public void InsertDriverRefusesOtherInterfacesOtherDriverKindsAndARefusedProgram()
    {
        var list = new DriverProxyList();
        // Refused: the probe does not implement the interface it is offered under.
        Assert.False(Insert(list, new ProbeDriver(DLL_SchnittstelleID.Messanlage), "IMessprojekte"));
        // Refused: the version call reports sensors, not a measuring unit.
        Assert.False(Insert(list, new ProbeDriver(DLL_SchnittstelleID.Sensoren), "ISonde"));
        var driver = new ProbeDriver(DLL_SchnittstelleID.Messanlage);
        // DLLInit1 refuses program 7, and Authenticated stays false.
        Assert.False(Insert(list, driver, "ISonde", programID: 7));
        Assert.False(driver.Authenticated);
        // None of the three refused drivers was added.
        Assert.Empty(list);
    }

    [Fact]
    public void DriverContainerStoresTypedParametersInGermanFormatAndReadsThemBack()
    {
        var time = new DateTime(2024, 4, 3, 5, 6, 7, 89);
        var span = new TimeSpan(2, 3, 4, 5, 600);
        var c = new DriverContainer();
        c.SetDouble("Schrittlaenge", 1234.5);
        c.SetInt32("Kanal", -5);
        c.SetBoolean("Aktiv", true);
        c.SetDateTime("Zeit", time);
        c.SetTimeSpan("Intervall", span);

        // The decimal separator is a comma, with no thousands separator.
        Assert.Equal("1234,5", c["Schrittlaenge"]);
        // Day, month and year with dots, 24-hour time, and milliseconds after a comma.
        Assert.Equal("03.04.2024 05:06:07,089", c["Zeit"]);
        // The days are padded to three digits before the dot, and the milliseconds follow a comma.
        Assert.Equal("002.03:04:05,600", c["Intervall"]);
        // The copy must parse the same text back into each type, so the formats written and read
        // must agree.
        var copy = new DriverContainer(c);
        Assert.Equal(1234.5, copy.GetDouble("Schrittlaenge", 0));
        Assert.Equal(-5, copy.GetInt32("Kanal", 0));
        Assert.True(copy.GetBoolean("Aktiv", false));
        Assert.Equal(time, copy.GetDateTime("Zeit", DateTime.MinValue));
        Assert.Equal(span, copy.GetTimeSpan("Intervall", TimeSpan.Zero));
    }

    [Fact]
    public void DriverContainerChoicesAndFallbacks()
    {
        var ps = new Parameterstruktur
        {
            Elemente = new[] { new Strukturelement { Name = "Modus", Elementnamen = "Aus;Ein;Auto", Default = "Ein" } }
        };
        var c = new DriverContainer();
        // The value 30 stands at index 2 of the value list, so the name at index 2, Auto, is
        // stored; the lower-case key still finds the element Modus.
        Assert.True(c.SetEnumIdx("modus", ps, new[] { 10, 20, 30 }, 30));
        Assert.Equal("Auto", c["modus"]);
        // Index 3 is past the three names, so the call fails and Auto stays.
        Assert.False(c.SetEnumIdx("modus", ps, 3));
        Assert.Equal(2, c.GetEnumIdx("modus", ps));

        c.SetString("modus", "Turbo");
        // Turbo is not among the names, so the index of the default Ein, 1, is returned.
        Assert.Equal(1, c.GetEnumIdx("modus", ps));
        // Returns -1 when the parameter structure has no element of that name.
        Assert.Equal(-1, c.GetEnumIdx("Unbekannt", ps));
        c.SetString("Wert", "1.5");
        // A point is also accepted as the decimal separator.
        Assert.Equal(1.5, c.GetDouble("Wert", 0));
        // A missing key returns the given fallback.
        Assert.Equal(7.0, c.GetDouble("Fehlt", 7.0));
        c.SetString("Dauer", "1.2.3");
        // Text that does not parse gives TimeSpan.Zero, not the fallback, unlike a missing key.
        Assert.Equal(TimeSpan.Zero, c.GetTimeSpan("Dauer", TimeSpan.MaxValue));
    }
}
