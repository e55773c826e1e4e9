using Newtonsoft.Json;
using SELDANOR.Drivers;
using System;
using System.Threading;

namespace BRADENO.BusinessObjects;


/// <summary>
/// Device and user settings; the constructor fills defaults for T4, value watch, Bluetooth and
/// device fields.
/// </summary>
public class Configuration
{
    public Configuration()
    {
        this.T4Diameter = 54;
        // Four zero offsets; code indexing T4Offset expects this length unless a loaded value
        // replaces the array.
        this.T4Offset = new double[4];
        this.ValueWatchEpsilon = 2;
        this.ValueWatchNumberLastValues = 3;
        this.ValueWatchTimeout = 50;
        this.BluetoothPinReels = "4712";
        this.BluetoothReelId = "NM";
        this.DeviceFamily = "";
        this.DeviceVersion = "";
        this.DeviceAccessParameter = new DriverContainer();
    }
    #region Public Felder
    /// <summary>
    /// Speicherort der Datenbank
    /// </summary>
    public string DataDirectory;
    /// <summary>
    /// Pfad zum USB - Laufwerk
    /// </summary>
    public string UsbDriveDirectory;
    /// <summary>
    /// Verzeichnis der Exportdateien
    /// </summary>
    public string ExportDirectory;
    /// <summary>
    /// Verzeichnis der Vertikalamelung - Daten (Datei "VType.txt")
    /// </summary>
    public string HKVerticalDataDirectory;
    public string LogDirectory;
    /// <summary>
    /// Gerätefamilie (zurzeit "KTx", "KTxOld", "MTn" oder "Emulation")
    /// </summary>
    public string DeviceFamily;
    /// <summary>
    /// Geräteversion (z.B. "KTx3000")
    /// </summary>
    public string DeviceVersion;
    /// <summary>
    /// Parameter für den Zugang zur Sonde (z.B. Serial-COM-Settings)
    /// </summary>
    public DriverContainer DeviceAccessParameter;
    /// <summary>
    /// Typ des Basismotors
    /// </summary>
    public MotorType MotorType;
    public string MotorVersion;
    /// <summary>
    /// Nummer des COM-Ports, an dem die Motorsteuerung angeschlossen ist
    /// </summary>
    public int MotorComPortNo;
    /// <summary>
    /// Baudrate der Schnittstelle zur Motorsteuerung
    /// </summary>
    public int MotorBaudrate;
    /// <summary>
    /// Höchste Geschwindigkeit, mit der der Motor fahren soll.
    /// </summary>
    public int MotorMaxVelocity;
    /// <summary>
    /// Standardmäßig genutzte Tauftiefe beim Konfigurieren neuer M - Serien
    /// </summary>
    public double DiveDepth;
    /// <summary>
    /// Strom, bei dem die Motorsteuerung den Motor abschaltet.
    /// </summary>
    public double MotorMaxCurrent;
    /// <summary>
    /// Typ der Kaliberlehre
    /// </summary>
    public LaserCaliberType LaserCaliberType;
    /// <summary>
    /// Verson der Kaliberlehre
    /// </summary>
    public string LaserCaliberVersion;
    /// <summary>
    /// Nummer des COM-Ports, an dem die Kaliberlehre angeschlossen ist
    /// </summary>
    public int LaserCaliberComPortNo;
    /// <summary>
    /// Schnittstellenparameter "Baudrate" der Kaliberlehre
    /// </summary>
    public int LaserCaliberBaudrate;
    /// <summary>
    /// Nullpunkt der Kaliberlehre in mm
    /// </summary>
    public double LaserCaliberOffset;
    /// <summary>
    /// Multiplikator der Kaliberlehre in mm/V
    /// </summary>
    public double LaserCaliberFactor;
    /// <summary>
    /// Sprache (des Programms): Verweist auf Eintrag in Tabelle Language; default: -1 (Umgebungssprache)
    /// </summary>
    public int ProgramLanguage = ProgramLanguageDefault;
    /// <summary>
    /// Negative marker meaning "follow the environment language"; any other unknown value falls
    /// back to English.
    /// </summary>
    public const int ProgramLanguageDefault = -1;
    public const int ProgramLanguageGerman = 10;
    public const int ProgramLanguageEnglish = 20;
    public DateTime LastSaveDateTime;
    /// <summary>
    /// letzte M - Serie (Name)
    /// </summary>
    public string LastMLevel = "";
    /// <summary>
    /// letzte verwendete Beleuchtung
    /// </summary>
    public int Illumination = -1;
    /// <summary>
    /// Shares the value -1 with the Illumination default.
    /// </summary>
    public const int DefaultMarker = -1;
    /// <summary>
    /// Durchmesser des T4-Turnovermessarm (in mm)
    /// </summary>
    public double T4Diameter;
    /// <summary>
    /// zuletzt genutzte Bluetooth - Adresse
    /// </summary>
    public string BluetoothLastDeviceAddress;
    /// <summary>
    /// Standard - PIN für Couplings
    /// </summary>
    public string BluetoothPinReels;
    /// <summary>
    /// Int: Kurzbezeichnung für HKTs aus dem Couplingnamen, z.B. "NM1" -> 1, "NM10" -> 10. NM -> -1
    /// </summary>
    public string BluetoothReelId;

    /// <summary>
    /// Bildschirm-Filter: true -> Mindesttiefe wird genutzt
    /// </summary>
    public bool ValueWatchEnabled { get; set; }
    /// <summary>
    /// Filter der Bildschirmanzeige, ist die aktuelle Tiefe größer der Mindesttiefe, dann werden Messungen nicht mehr angezeigt.
    /// </summary>
    public int ValueWatchEpsilon { get; set; }
    /// <summary>
    /// Anzahl der letzten Messungen, die bei Ermittlung des angezeigten Messwertes in Tabellenansicht ermittelt werden. 
    /// (angezeigter Messwert: Medianwert aus dieen Messungen)
    /// </summary>
    public int ValueWatchNumberLastValues { get; set; }
    /// <summary>
    /// Ist hier true, wird eine kurzer Signalton abgespielt, sobalt sich der Messwert stabilisiert hat.
    /// </summary>
    public bool ValueWatchAudioEnabled { get; set; }
    /// <summary>
    /// Zeit in Millisekunden: Wenn nach dieser Zeit keine neue Messung vorliegt, wird der bis dahin ermittelte Wert im Messprotokoll 
    /// gespeichert oder in Tabellenansicht angezeigt.
    /// </summary>
    public int ValueWatchTimeout { get; set; }
    /// <summary>
    /// Nullpunkt (= Mittelwert aus fünf Messungen) für die T4 - Messarme in HKVertikal
    /// </summary>
    public double[] T4Offset { get; set; }

    /// <summary>
    /// Lizensierungsstatus "HKVertical"
    /// </summary>
    public bool HKVerticalIsLicensed { get; set; }
    public bool AudioSaveSignalEnabled { get; set; }
    public string EMailAddress;
    public string EMailSenderName;
    public string SMTPServer;
    public bool SMTPAuthentication;
    public string EMailUserName;
    public string EMailPassword;
    /// <summary>
    /// Sync is on for new configurations unless switched off.
    /// </summary>
    private const bool SyncEnabledDefault = true;
    public bool SyncEnabled { get; set; } = SyncEnabledDefault;
    #endregion
    public string LastVisitedView { get; set; }
    public Guid LastVisitedCompanyGlobalId { get; set; }
    public Guid LastVisitedProjectGlobalId { get; set; }
    public Guid LastVisitedMLevelGlobalId { get; set; }
    public Guid LastVisitedVertTunnelGlobalId { get; set; }

    #region language specific stuff
    /// <summary>
    /// Maps ProgramLanguage to a culture and sets it as the thread's UI culture, so resource
    /// lookups follow it from here on.
    /// </summary>
    public System.Globalization.CultureInfo SetCurrentCultureFromLanguageName()
    {
        var c = Thread.CurrentThread.CurrentUICulture;
        if (ProgramLanguage == ProgramLanguageDefault)
        {
            // Environment language German gives de-DE; every other environment language gives
            // en-US.
            if (c.TwoLetterISOLanguageName == "de")
                c = new System.Globalization.CultureInfo("de-DE");
            else
                c = new System.Globalization.CultureInfo("en-US");

        }
        else
        {
            switch (ProgramLanguage)
            {
                case ProgramLanguageGerman:
                    c = new System.Globalization.CultureInfo("de-DE");
                    break;
                case ProgramLanguageEnglish:
                // Unknown language ids land here and yield en-US, never an exception.
                default:
                    c = new System.Globalization.CultureInfo("en-US");
                    break;
            }

        }


        // Only the current thread is changed; other threads keep their culture.
        Thread.CurrentThread.CurrentUICulture = c;
        return c;
    }
    #endregion
}
