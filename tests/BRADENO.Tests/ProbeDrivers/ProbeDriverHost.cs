using SELDANOR.Drivers;
using Xunit;

namespace BRADENO.Tests.ProbeDrivers;

/// <summary>
/// Registers one driver the way DriverService.LoadDrivers does and opens it the way the app does
/// (default access parameters from the init structure, OpenProbe's program parameters).
/// </summary>
public sealed class ProbeDriverHost
{
    public readonly List<string> Meldungen = new();
    public readonly DriverProxyList Treiber = new();
    public readonly MStationAccess Zugang = new();
    public DriverProxy Proxy => Treiber[Zugang.Messanlagenfamilie];

    public ProbeDriverHost(object driver, string name)
    {
        string dataDir = Path.Combine(Path.GetTempPath(), "BRADENO.Tests", name);
        Assert.True(Treiber.InsertDriver(driver, "", dataDir, name, 0, "ISonde",
            (aktion, caption, text, prozent) => true,
            (caption, text, typ, buttons, helpCtx) => { Meldungen.Add(text); return 0; }));
        Zugang.Messanlagenfamilie = name;
        Zugang.DefaultAccessParameter(Treiber, Zugang.AccessParameter);
    }

    public bool Initialisierung()
    {
        var programmparameter = new DriverContainer();
        programmparameter.SetBoolean("Stumm", false);
        programmparameter.SetInt32("AktionID", 5);
        programmparameter.SetBoolean("ExUnterstuetzung", true);
        return Proxy.Verbindung.Initialisierung(Zugang.AccessParameter, programmparameter);
    }

    /// <summary>LeseMesswerte for the given channels (with the -1 terminator), records by Messkanal.</summary>
    public Dictionary<int, MesswertRec> LeseMesswerte(params int[] kanaele)
    {
        var werte = new Dictionary<int, MesswertRec>();
        Assert.True(Proxy.Messwerte.LeseMesswerte([.. kanaele, -1], new DriverContainer(),
            (rec, mitMesswert) => { werte.Add(rec.Messkanal, rec); return true; }, rec => true));
        return werte;
    }

    /// <summary>Each channel read once with no error and a value within the channel's range.</summary>
    public static void AssertInRange(Kanalinfo[] kanaele, Dictionary<int, MesswertRec> werte)
    {
        Assert.Equal(kanaele.Length, werte.Count);
        foreach (var k in kanaele)
        {
            Assert.Equal(0, werte[k.Messkanal].Fehlerklasse);
            Assert.InRange(werte[k.Messkanal].Messwert, k.Minimum, k.Maximum);
        }
    }

    /// <summary>A host key that does not match: Initialisierung must refuse and report it.</summary>
    public void AssertRefusesWrongKey()
    {
        Proxy.Initialisierung.DLLInit1(0, out long cryptNo);
        Assert.False(Proxy.Initialisierung.DLLInit2("", "", false, (a, c, t, p) => true,
            (caption, text, typ, buttons, helpCtx) => { Meldungen.Add(text); return 0; }, DriversHelp.KeyCoding(cryptNo) + 1));
        Assert.False(Initialisierung());
        Assert.True(Proxy.Fehler.LetzterFehler(out int funktion, out string text));
        Assert.Equal(Konstanten.fktInitialisierung, funktion);
        Assert.NotEmpty(text);
    }
}

/// <summary>
/// Tests that open the drivers' serial port. On Linux the drivers keep SerialComPort's name "COM1",
/// which opens ./COM1, so the stand-in line is linked there and these run alone.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class SerialLineCom1
{
    public const string Name = "Serial line COM1";
    public static string Pfad => Path.Combine(Environment.CurrentDirectory, "COM1");
}
