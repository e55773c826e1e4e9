using SELDANOR.Drivers;
using SELDANOR.SerialCommunication;
using System;
using System.Collections;
using System.Threading;

namespace SINC
{
  ///<summary>
  /// Klasse für eine simulierte NMG-D-K2-Sonde, die zufällige Messwerte liefert.
  ///</summary>
  public class MessanlageGalralioK2Simulation : IVersion, IMessanlagen, IVerbindung, IEigenschaften,
                                                             IInitialisierung, IFehler, ISonde, IMesswerte, ISprachen, IParameters, IDisposable
  {
    private readonly CalculationSINC _calculationSinc = new CalculationSINC();

    /// <summary>
    /// All instances of the driver share this one generator.
    /// </summary>
    private static Random _rand = new Random();
    
    /// <summary>
    /// This selects whether Meldungsfenster shows a message, records it as the last error, or both.
    /// </summary>
    public enum MeldungsfensterAktion
    {
      AnzeigenFehlersetzen = 0,
      Anzeigen = 1,
      Fehlersetzen = 2
    }

    #region "Attribute"

    /// <summary>
    /// Initialisierungsparameter werden gespeichert um sie für die Finalisierung weiterzugeben
    /// </summary>
    private DriverContainer _saveInitParameter;

    /// <summary>
    /// Die Evolutions-ID von GEOMON-EXPERT (Messanlagename)
    /// </summary>
    private const string GleName = "NMG D K2 Simulation";

    /// <summary>
    /// Allgemeiner Timeout beim Warten auf eintreffende Bytes
    /// </summary>
    private const int TimeOut = 1200; // 1200msec

    /// <summary>
    /// Default-Messanlage
    /// </summary>
    private const SincVersionen DefaultMessanlage = SincVersionen.Sincv1;
    private const string MeasuringPoints = "MeasuringPoints";
    private const string Direktmessung = "Direktmessung";

    /// <summary>
    /// Meldungsfenstercallback-Funktion
    /// </summary>
    private MeldungsfensterCallback _mymeldungsfensterCallback;

    /// <summary>
    /// Wartenfenstercallback-Funktion
    /// </summary>
    private WartenfensterCallback _mywartenfensterCallback;

    /// <summary>
    /// Last Error Parameters
    /// </summary>
    private int _letzteFunktionId;
    private string _letzterFehlertext;

    /// <summary>
    /// Aktuelle Messanlage
    /// </summary>
    private SincVersionen _aktuelleMessanlage;

    /// <summary>
    /// Im Stummschaltungs-Modus sind alle dialogischen
    /// Funktionen stumm geschaltet, d.h. die entsprechenden
    /// Funktionen geben False zurück
    /// </summary>
    private bool _stumm;

    /// <summary>
    /// Verschlüsselungsnummer zur Verifikation des Treibers
    /// </summary>
    private long _cryptNo;

    /// <summary>
    /// True, wenn die Authentification erfolgreich war
    /// </summary>
    private bool _authentification;
    private BaseCommunication _baseCommunication;
    private string _sincVersion;

    private readonly Hashtable _content = new Hashtable();
    private MesswertRec _messwertRec;
    private int _channelMask = 0xFF;

    private AverageBuffers _averageBuffers;
    private int _averageCount;

    // Werte für die Magnetfeldkompensation
    private double _magneticDeclinationX;
    private double _magneticDeclinationY;
    private double _magneticDeclinationZ;

    private const int NumberOfSincChannels = 8;

    /// <summary>
    /// The numeric values are the Messkanal numbers used in LeseInfos and LeseMesswerte. Channels 1
    /// to 6 can be requested even though LeseInfos does not list them.
    /// </summary>
    enum SincMesskanaele
    {
      aXRaw = 1,
      aYRaw = 2,
      aZRaw = 3,
      mXRaw = 4,
      mYRaw = 5,
      mZRaw = 6,
      Q = 7,
      Azimuth = 8,
      Elevation = 9,
      Roll = 10,
      A = 11,
      B = 12,
      H = 13,
      Temperature = 14,
      D = 15,
      I = 16,
      U = 17     //Spannung Messsystem
    }

    /// <summary>
    /// Aktueller Messprojektname
    /// </summary>
    public string AktMessprojektname { get; set; }

    #endregion

    #region "GEOMON-Funktionen"

    /// <summary>
    /// Gibt die Infos über die DLL zurück.
    /// </summary>
    /// <param name="schnittstelleId">IDs der Schnittstellen verschiedener Geomon-Versionen (0: Messstellenplan, 1: Messdatenbeobachtung, 2: Messdatenverarbeitung).</param>
    /// <param name="schnittstelleHauptversion">Hauptversion der Schnittstelle</param>
    /// <param name="schnittstelleUnterversion">Unterversion der Schnittstelle</param>
    /// <param name="dllHauptversion">Hauptversionsnummer der Programmbibliothek</param>
    /// <param name="dllUnterversion">Unterversionsnummer der Programmbibliothek</param>
    /// <param name="dllVersionsdatum">Erstellungsdatum der Version</param>
    /// <returns>True, wenn die Funktion störungsfrei abgearbeitet wurde</returns>
    public bool DLL_Version_Belrenex(out DLL_SchnittstelleID schnittstelleId, out int schnittstelleHauptversion, out int schnittstelleUnterversion, out int dllHauptversion, out int dllUnterversion, out DateTime dllVersionsdatum)
    {
      schnittstelleId = DLL_SchnittstelleID.Messanlage;
      schnittstelleHauptversion = Konstanten.Schnittstellehauptversion;
      schnittstelleUnterversion = Konstanten.Schnittstelleunterversion;
      dllHauptversion = 2;
      dllUnterversion = 0;
      dllVersionsdatum = new DateTime(2024, 5, 15);
      return true;
    }

    /// <summary>
    /// Gibt die Infos über die Messanlagenfamilie zurück.
    /// </summary>
    /// <param name="messanlagenfamilieninfo">Infos über die Messanlagenfamilie</param>
    /// <returns>True, wenn die Funktion störungsfrei abgearbeitet wurde</returns>
    public bool Messanlagenfamilie(out Messanlagenfamilieninfo messanlagenfamilieninfo)
    {
      messanlagenfamilieninfo.Name = "NMG-D-K2Simulation";
      messanlagenfamilieninfo.Anzeigename = MessanlageGalralioK2Simulation.GleName;
      messanlagenfamilieninfo.Beschreibung = SINCResources.Resources.BelrenexGALRALIO_K2Sonde;
      messanlagenfamilieninfo.Hersteller = "Zalvivia Software GmbH";
      messanlagenfamilieninfo.Geraetebezeichnung = SINCResources.Resources.Sonde;
      return true;
    }

    /// <summary>
    /// Gibt die vom Treiber unterstützten Messanlageversionen zurück.
    /// </summary>
    /// <param name="messanlageversionen">Liste der unterstützten Messanlageversionen</param>
    /// <returns>True, wenn die Funktion störungsfrei abgearbeitet wurde</returns>
    public bool UnterstuetzteMessanlagen(out Messanlageversion[] messanlageversionen)
    {
      // A new array is built on each call. Both the order and the Name strings are relied on by
      // MessanlageversionToMessanlage and GetAktMessanlagename.
      messanlageversionen = new[]
      {
        new Messanlageversion
        {
          Name = "NMG D K2 Simulation V1.0",
          Anzeigename = SINCResources.Resources.GALRALIOSimulation1_0,
        },
      };
      return true;
    }

    /// <summary>
    /// Informiert den Benutzer über die Versionsnummer der implementierten Schnittstelle
    /// </summary>
    /// <param name="family">Familiengattung</param>
    /// <param name="version">Unterversionsnummer</param>
    /// <returns>True, wenn die Funktion störungsfrei abgearbeitet wurde</returns>
    public bool GetVersion(out byte family, out string version)
    {
      // This family code is one of the two that Initialisierung accepts. The version must contain
      // a dot, since Initialisierung splits it into major and minor parts.
      family = 38;
      version = "1.0";
      return true;
    }

    /// <summary>
    /// Zeigt einen Fehler im Meldungsfenster an und merkt ihn als letzten Fehler vor.
    /// </summary>
    /// <param name="fehlertext">Fehlertext</param>
    private void Fehler(string fehlertext)
    {
      // The error is both shown and recorded as the last error, and the shown text is also used as
      // the short text.
      Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, 40, fehlertext, Konstanten.tyFehler, Konstanten.btsOk, 0);
    }

    /// <summary>
    /// Gibt alle zur Initialisierung der Messanlage notwendigen Parameter zurück.
    /// Wird nach dem ersten Lesen der Messanlageversionen ausgeführt (In der Initliste aufzuführen !)
    /// </summary>
    /// <param name="parameterstruktur">Liste der Initialisierungsparameter</param>
    /// <returns>True bei Erfolg</returns>
    public bool LeseInitparameterstruktur(out Parameterstruktur parameterstruktur)
    {
      // The index starts at -1 and is incremented before each element, so the first element lands
      // at 0. The array size has to grow with every element added.
      int i = -1;
      parameterstruktur = new Parameterstruktur
      {
        Bedingungen = "",
        Elemente = new Strukturelement[1]
      };
      i++;
      parameterstruktur.Elemente[i].Name = "MovingAverage";
      parameterstruktur.Elemente[i].Anzeigename = SINCResources.Resources.MessanlageSINC_LeseInitparameterstruktur_MovingAverage;
      parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Integer;
      // The default of 1, which is also the minimum, means no smoothing in LeseMesswerte. The
      // upper limit is 1000 samples.
      parameterstruktur.Elemente[i].Default = "1";
      parameterstruktur.Elemente[i].Minimum = "1";
      parameterstruktur.Elemente[i].Maximum = "1000";
      parameterstruktur.Elemente[i].Section = SINCResources.Resources.Kommunikation;
      parameterstruktur.Elemente[i].Visible = "TRUE";
      return true;
    }

    /// <summary>
    /// Hilfsfunktion für die Anzeige des Wartenfensters GEOMON.
    /// (kapselt Aufruf der übergebenen Callback-Routine für Wartenfenster)
    /// </summary>
    /// <param name="aktion">Aktion des Wartenfensters</param>
    /// <param name="text">Text für die Anzeige</param>
    /// <param name="prozent">prozentualer Fortschritt</param>
    /// <returns>True, wenn bei der Anzeige des Wartenfensters in GEOMON kein Fehler aufgetreten ist, ansonsten False</returns>
    public bool Wartenfenster(int aktion, string text, double prozent)
    {
      // This needs the callback stored by DLLInit2, so it must not be called before DLLInit2.
      return _mywartenfensterCallback.Invoke(aktion, MessanlageGalralioK2Simulation.GleName, text, prozent);
    }

    /// <summary>
    /// Hilfsfunktion für Last_Error Information.
    /// (speichert die übergebenen Fehlerinformationen interner ab).
    /// </summary>
    /// <param name="funktionID">FunktionsID</param>
    /// <param name="fehlertext">Fehlertext</param>
    private void SetzeFehler(int funktionID, string fehlertext)
    {
      _letzteFunktionId = funktionID;
      _letzterFehlertext = fehlertext;
    }

    /// <summary>
    /// Hilfsfunktion ermittelt den Index einer übergebenen Messanlage.
    /// </summary>
    /// <param name="messanlagename">Evolutions-ID</param>
    /// <param name="aktuelleMessanlage">Index bei Erfolg, sonst min. 0</param>
    /// <returns>True, wenn nach gefundenem Index Messanlage bzw. Messwert-Id gültig</returns>
    private bool MessanlageversionToMessanlage(string messanlagename, out SincVersionen aktuelleMessanlage)
    {
      Messanlageversion[] messanlagen;
      UnterstuetzteMessanlagen(out messanlagen);
      int idx = 0;
      bool erfolg = false;
      while (!erfolg && idx < messanlagen.Length)
      {
        // The comparison is exact and case-sensitive, and the first match wins.
        erfolg = messanlagen[idx].Name == messanlagename;
        if (!erfolg) idx++;
      }

      // The position in the supported list becomes the SincVersionen value. So the order of
      // UnterstuetzteMessanlagen and the enum must match, and a miss falls back to
      // DefaultMessanlage with the result false.
      if (erfolg)
        aktuelleMessanlage = (SincVersionen)idx;
      else
        aktuelleMessanlage = MessanlageGalralioK2Simulation.DefaultMessanlage;
      return erfolg;
    }

    /// <summary>
    /// Anzeige des Meldungsfensters in GEOMON.
    /// </summary>
    /// <param name="aktion">Aktion: AnzeigenFehlersetzen, Anzeigen oder Fehlersetzen</param>
    /// <param name="funktionId">ID der Funktion, in der der Fehler aufgetreten ist</param>
    /// <param name="text">Fehlermeldung</param>
    /// <param name="typ">Meldungstyp: Knopf, Typ des Helpfiles (10=geomonhelp, 11=geomonerror)</param>
    /// <param name="buttons">Buttons: 0=OK, 1=ABORTRETRYIGNORE, 2=RETRYCANCEL, 3=YESNO, 4=YESNOCANCEL</param>
    /// <param name="helpCtx">SpeicherLoeschen-ID des Help-Files</param>
    /// <returns>1=OK, 2=ABORT, 3=RETRY, 4=IGNORE, 5=YES, 6=NO, 7=TRY</returns>
    public int Meldungsfenster(MeldungsfensterAktion aktion, int funktionId, string text, int typ, int buttons, int helpCtx)
    {
      return Meldungsfenster(aktion, funktionId, text, text, typ, buttons, helpCtx);
    }

    /// <summary>
    /// Anzeigen only shows the message, Fehlersetzen only records it as the last error, and
    /// AnzeigenFehlersetzen does both. The short text is what gets recorded, while the long text is
    /// what gets shown.
    /// </summary>
    public int Meldungsfenster(MeldungsfensterAktion aktion, int funktionId, string text, string kurztext, int typ, int buttons, int helpCtx)
    {
      int riRC = 0;
      if (aktion != MeldungsfensterAktion.Anzeigen) SetzeFehler(funktionId, kurztext);
      // In silent mode nothing is shown but the error is still recorded, and the result is 0
      // whenever no window is shown.
      if (!_stumm && aktion != MeldungsfensterAktion.Fehlersetzen) riRC = _mymeldungsfensterCallback.Invoke(MessanlageGalralioK2Simulation.GleName, text, typ, buttons, helpCtx);
      return riRC;
    }

    /// <summary>
    /// Wandelt einen COM-Port-Namen in die COM-Port-Nummer um
    /// </summary>
    /// <param name="comportName">COM-Port-Name</param>
    /// <returns>COM-Port-Nummer</returns>
    private string ComPortNameToComNo(string comportName)
    {
      // This collects every digit in order, ignoring everything else. For example, "COM12" gives
      // "12", and a name without digits gives "".
      string no = "";
      for (int c = 0; c < comportName.Length; c++)
        if (Char.IsDigit(comportName[c]))
          no += comportName[c];
      return no;
    }

    /// <summary>
    /// Ende der Datenübertragung und Schließen bzw. Freigabe der Ressourcen.
    /// </summary>
    /// <returns>True, wenn alle Ressourcen freigegeben sind</returns>
    public bool Done()
    {
      // This drops the communication object after closing it, so a second call finds null and only
      // returns true.
      if (_baseCommunication != null)
      {
        _baseCommunication.Open = false;
        _baseCommunication = null;
      }

      return true;
    }

    /// <summary>
    /// Initialisiert die Datenübertragung mit der Sonde.
    /// </summary>
    /// <param name="initparameter">Initialisierungsparameter</param>
    /// <param name="programmparameter">Programmparameter</param>
    /// <returns>True, wenn die Initialisierung erfolgreich war.</returns>
    public bool Initialisierung(DriverContainer initparameter, DriverContainer programmparameter)
    {
      try
      {
        // Progress moves through 0, 10, 45 and 50 percent, and the finally block sets 100.
        Wartenfenster(69, SINCResources.Resources.MessanlageSINC_Initialisierung_Verbindung_wird_aufgebaut___, 0);
        Wartenfenster(Konstanten.wfProzentSetzen, "", 10);
        // DLLInit1 and then DLLInit2 must have run first. Without a matching key every
        // Initialisierung fails here and changes nothing else.
        if (_authentification == false)
        {
          Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, SINCResources.Resources.MessanlageSINC_Initialisierung_Unbekannter_Fehler_, SINCResources.Resources.MessanlageSINC_Initialisierung_Unbekannter_Fehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
          return false;
        }
        // A copy is kept so that Finalisierung can hand the same values back to the caller.
        _saveInitParameter = new DriverContainer(initparameter);

        LeseInitparameterstruktur(out var initstruktur);

        _averageBuffers = new AverageBuffers();
        _averageCount = initparameter.GetInt32("MovingAverage", initstruktur);

        _magneticDeclinationX = initparameter.GetDouble("MagneticDeclinationX", initstruktur);
        _magneticDeclinationY = initparameter.GetDouble("MagneticDeclinationY", initstruktur);
        _magneticDeclinationZ = initparameter.GetDouble("MagneticDeclinationZ", initstruktur);
        // The magnetic values must reach the calculation before the first LeseMesswerte, because
        // RawValuesToEulerAngles uses them.
        _calculationSinc.SetMagnetValuesInLocation(_magneticDeclinationX, _magneticDeclinationY, _magneticDeclinationZ);

        _stumm = programmparameter.GetBoolean("Stumm", false);
        int aktionId = programmparameter.GetInt32("AktionID", 0);
        // GetVersion always succeeds with a fixed family code and "1.0". So the two checks that
        // follow pass as long as those constants, the accepted family codes and the name in
        // UnterstuetzteMessanlagen stay consistent.
        if (!GetVersion(out byte sincFamilienkennung, out _sincVersion))
        {
          Done();
          return false;
        }
        Wartenfenster(Konstanten.wfProzentSetzen, "", 45);
        if (sincFamilienkennung != 38 && sincFamilienkennung != 31)
        {
          Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, string.Format(SINCResources.Resources.MessanlageSINC_Initialisierung_Familiengattung__0__wird_vom_Treiber_nicht_unterstützt_,
            (object)sincFamilienkennung), string.Format(SINCResources.Resources.MessanlageSINC_Initialisierung_Familie__0__n_unterstützt, (object)sincFamilienkennung), Konstanten.tyFehler, Konstanten.btsOk, 0);
          Done();
          return false;
        }
        Wartenfenster(Konstanten.wfProzentSetzen, "", 50);

        // "1.0" splits into "1" and "0", giving "NMG D K2 Simulation V1.0". A version string
        // without a dot throws an index exception here, which the catch below reports as a
        // communication error.
        string[] splitString = this._sincVersion.Split('.');
        string name = "NMG D K2 Simulation V" + splitString[0] + "." + splitString[1];
        // The name built above has to match a Name in UnterstuetzteMessanlagen exactly, including
        // case and spaces.
        if (!MessanlageversionToMessanlage(name, out _aktuelleMessanlage))
        {
          Meldungsfenster(MessanlageGalralioK2Simulation.MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, string.Format(SINCResources.Resources.MessanlageSINC_Initialisierung_Die_Version___0___wird_vom_Treiber_nicht_unterstützt_, (object)name),
            string.Format(SINCResources.Resources.MessanlageSINC_Initialisierung__0__n_unterstützt, (object)name), Konstanten.tyFehler, Konstanten.btsOk, 0);
          Done();
          return false;
        }
      }
      catch (Exception ex)
      {
        Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, SINCResources.Resources.MessanlageSINC_Initialisierung_Kommunikationsfehler + ": " + ex.Message, SINCResources.Resources.MessanlageSINC_Initialisierung_Kommunikationsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
        return false;
      }
      finally
      {
        // This closes the wait window on every path, including the early returns and the exception
        // path.
        Wartenfenster(Konstanten.wfVerbergen, "", 100);
      }

      return true;
    }

    /// <summary>
    /// Gibt den Namen der aktuell eingestellten Messanlage zurück.
    /// </summary>
    /// <param name="messanlagename">Messanlagename</param>
    /// <returns>True wenn der Name gefunden wurde, ansonsten False</returns>
    public bool AktuelleMessanlagename(out string messanlagename)
    {
      messanlagename = GetAktMessanlagename();
      return true;
    }

    /// <summary>
    /// Freigabe aller Ressourcen.
    /// </summary>
    /// <param name="initparameter">Einzupsielende Initialisierungsparameter</param>
    /// <returns>True, wenn die Freigabe der Ressourcen erfolgreich war</returns>
    public bool Finalisierung(DriverContainer initparameter)
    {
      try
      {
        // This writes the saved initialisation values back into the caller's container. Any
        // exception returns false and skips Done.
        DriverContainer.DeepCopy(_saveInitParameter, initparameter);
        Done();
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Gibt den Namen der aktuell eingestellten Messanlage zurück.
    /// </summary>
    /// <returns></returns>
    private string GetAktMessanlagename()
    {
      Messanlageversion[] messanlagen;
      UnterstuetzteMessanlagen(out messanlagen);
      // _aktuelleMessanlage is used directly as an array index, so it must stay within the
      // supported list. With one entry, only the value that casts to 0 is valid.
      return messanlagen[(int)_aktuelleMessanlage].Name;
    }

    /// <summary>
    /// Gibt True zurück, wenn die angegebene Eigenschaft vorhanden ist.
    /// </summary>
    /// <param name="messanlagename">Messanlagename</param>
    /// <param name="eigenschaft">Eigenschaft</param>
    /// <param name="vorhanden">True, wenn die Eigenschaft vorhanden ist</param>
    /// <returns>True, wenn die Funktion fehlerfrei ausgeführt wurde</returns>
    public bool Eigenschaftvorhanden(string messanlagename, int eigenschaft, out bool vorhanden)
    {
      switch (eigenschaft)
      {
        // Only property egLeseMesswerteDirekt is reported as present. Every other number, known or not, reports
        // false, the device name is not consulted, and the call itself always succeeds.
        case Konstanten.egLeseZeit:
          vorhanden = false;
          break;
        case Konstanten.egSetzeZeit:
          vorhanden = false;
          break;
        case Konstanten.egParametersicherung:
          vorhanden = false;
          break;
        case Konstanten.egMessprojekteVorhanden:
          vorhanden = false;
          break;
        case Konstanten.egMeldungenVorhanden:
          vorhanden = false;
          break;
        case Konstanten.egLeseMesswerteDirekt:
          vorhanden = true;
          break;
        case Konstanten.egAutoLesenMoeglich:
          vorhanden = false;
          break;
        case Konstanten.egSchreibeMesswerte:
          vorhanden = false;
          break;
        case Konstanten.egLeseMesswerte:
          vorhanden = false;
          break;
        case Konstanten.egArchivziel:
          vorhanden = false;
          break;
        case Konstanten.egMWFehlerInMeldungen:
          vorhanden = false;
          break;
        case Konstanten.egAlarmeInMeldungen:
          vorhanden = false;
          break;
        case Konstanten.egLoescheMesswerte:
          vorhanden = false;
          break;

        default:
          vorhanden = false;
          break;
      }
      return true;
    }

    /// <summary>
    /// Initialisiert die Funktion (1. Schritt) und gibt das erste Quäntchen
    /// Authentifizierung zurück.
    /// </summary>
    /// <param name="programID">Schnittstelle, wird von GEOMON nicht übergeben</param>
    /// <param name="cryptNo">cryptNo für Authentifizierung an Treiber</param>
    /// <returns>True, wenn die Funktion störungsfrei abgearbeitet wurde</returns>
    public bool DLLInit1(int programID, out long cryptNo)
    {
      cryptNo = DriversHelp.GetCryptNo();
      _cryptNo = cryptNo;
      // The crypt number is generated and stored even when programID is rejected. Only IDs 0 to 3
      // return true.
      return programID switch
      {
        0 or 2 => true,
        3 => true,
        1 => true,
        _ => false
      };
    }

    /// <summary>
    /// Initialisiert die Funktion (2. Schritt) und benutzt dabei das
    /// restliche Quäntchen des Keys.
    /// Der Treiber prüft den zweiten Teil des Keys und im Erfolgsfall
    /// kann der Anwender die DLL nutzen (wenn er als GEOMON installiert ist.)
    /// </summary>
    /// <param name="treiberverzeichnis">Pfad zum Treiber</param>
    /// <param name="treiberdatenverzeichnis">Pfad zum Treiberdatenverzeichnis</param>
    /// <param name="debugtreiber">Debugging ein/aus</param>
    /// <param name="wartenfensterCallback">Callback für Wartenfenster</param>
    /// <param name="meldungsfensterCallback">Callback für Meldungsfenster</param>
    /// <param name="key">Key, zweites Quäntchen des Keys, mit dem der Treiber sich mit GEOMON authentifiziert</param>
    /// <returns>True, wenn der Key bewilligt wurde</returns>
    public bool DLLInit2(string treiberverzeichnis, string treiberdatenverzeichnis, bool debugtreiber, WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback, long key)
    {
      // Die Callback-Funktionen abarbeiten
      _mywartenfensterCallback = wartenfensterCallback;
      _mymeldungsfensterCallback = meldungsfensterCallback;

      // GEOMON kann den Treiber freigeben oder darf es nicht, aber der Treiber
      // kann auch entscheiden, GEOMON die Verwendung des Treibers sperren.
      _authentification = key == DriversHelp.KeyCoding(_cryptNo);

      return _authentification;
    }

    /// <summary>
    /// Gibt den letzten gesetzten Fehler und die dazugehörende Funktions-ID zurück.
    /// Über diese Funktion kann GEOMON das Protokoll schreiben, wenn der Parameter
    /// Protokoll gesetzt wurde.
    /// </summary>
    /// <param name="funktionID">FunktionsID (bzw. ParameterID) bei dem der letzte Fehler auftrat</param>
    /// <param name="fehlertext">Fehlertext</param>
    /// <returns>True, falls ein Fehler aufgetreten ist</returns>
    public bool LetzterFehler(out int funktionID, out string fehlertext)
    {
      // An empty text means no error is pending, and LoescheFehler restores that state.
      bool retVal = !string.IsNullOrEmpty(_letzterFehlertext);
      if (retVal)
      {
        funktionID = _letzteFunktionId;
        fehlertext = _letzterFehlertext;
        return retVal;
      }

      funktionID = 0;
      fehlertext = "";
      return retVal;
    }

    /// <summary>
    /// Löscht den internen Fehlerstand, d.h. kein Fehlerprotokoll wird von
    /// GEOMON erstellt.
    /// </summary>
    /// <returns>True, wenn die Funktion störungsfrei abgearbeitet wurde</returns>
    public bool LoescheFehler()
    {
      _letzterFehlertext = "";
      return true;
    }

    /// <summary>
    /// 'Sprachen, die vom Treiber in den Meldungen verwendet werden.
    /// </summary>
    /// <param name="sprachen"></param>
    /// <returns>True, wenn die Funktion störungsfrei abgearbeitet wurde</returns>
    public bool UnterstuetzteSprachen(out uint[] sprachen)
    {
      sprachen = new uint[2];
      sprachen[0] = 0x07;// Deutsch
      sprachen[1] = 0x09;// Englisch
      return true;
    }

    /// <summary>
    /// wird zur Einstellung der entsprechenden Sprachversion aufgerufen.
    /// </summary>
    /// <param name="sprache"></param>
    /// <returns></returns>
    public bool SetzeSprache(uint sprache)
    {
      return true;
    }

    /// <summary>
    /// Shared defaults are set first and each known identifier then overrides range, decimals,
    /// factor and unit. An unknown identifier gets category KTUnbekannterLiniensensor and keeps the defaults, with no
    /// unit set.
    /// </summary>
    private void FillKanalInfo(out Kanalinfo kanalInfo, string kennung)
    {
      kanalInfo = new Kanalinfo();
      kanalInfo.Messkanal = 1;
      kanalInfo.Offset = 0;
      kanalInfo.AnzeigeNachkommastellen = -1;
      kanalInfo.AnzeigeOffset = 0;
      kanalInfo.AnzeigeFaktor = 1;
      kanalInfo.Orientierung = 0;
      kanalInfo.Kennung = kennung;
      kanalInfo.AnzeigeName = kennung;
      switch (kennung)
      {
        case "aX":
          kanalInfo.Kategorie = Konstanten.KTaX;
          kanalInfo.Minimum = -100;
          kanalInfo.Maximum = 100;
          kanalInfo.Nachkommastellen = 1;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "mm/m";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "mm/m";
          break;

        case "aY":
          kanalInfo.Kategorie = Konstanten.KTaY;
          kanalInfo.Minimum = -100;
          kanalInfo.Maximum = 100;
          kanalInfo.Nachkommastellen = 1;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "mm/m";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "mm/m";
          break;

        case "aZ":
          kanalInfo.Kategorie = Konstanten.KTaZ;
          kanalInfo.Minimum = -100;
          kanalInfo.Maximum = 100;
          kanalInfo.Nachkommastellen = 1;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "mm/m";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "mm/m";
          break;

        case "mX":
          kanalInfo.Kategorie = Konstanten.KTmX;
          kanalInfo.Minimum = -1000;
          kanalInfo.Maximum = 1000;
          kanalInfo.Nachkommastellen = 1;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "µT";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "µT";
          break;

        case "mY":
          kanalInfo.Kategorie = Konstanten.KTmY;
          kanalInfo.Minimum = -1000;
          kanalInfo.Maximum = 1000;
          kanalInfo.Nachkommastellen = 1;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "µT";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "µT";
          break;

        case "mZ":
          kanalInfo.Kategorie = Konstanten.KTmZ;
          kanalInfo.Minimum = -1000;
          kanalInfo.Maximum = 1000;
          kanalInfo.Nachkommastellen = 1;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "µT";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "µT";
          break;

        case "Az":
          kanalInfo.Kategorie = Konstanten.KTAz;
          kanalInfo.Minimum = -180;
          kanalInfo.Maximum = 180;
          kanalInfo.Nachkommastellen = 1;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "Grad";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "°";
          break;

        case "El":
          kanalInfo.Kategorie = Konstanten.KTEl;
          kanalInfo.Minimum = -180;
          kanalInfo.Maximum = 180;
          kanalInfo.Nachkommastellen = 1;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "Grad";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "°";
          break;

        case "Ro":
          kanalInfo.Kategorie = Konstanten.KTRo;
          kanalInfo.Minimum = -180;
          kanalInfo.Maximum = 180;
          kanalInfo.Nachkommastellen = 1;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "Grad";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "°";
          break;

        case "A":
          kanalInfo.Kategorie = Konstanten.KTA;
          kanalInfo.Minimum = -1;
          kanalInfo.Maximum = 1;
          kanalInfo.Nachkommastellen = 4;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "sin";
          // The sine channels are stored with 4 decimals and displayed scaled by 10000 with none.
          // For example, 0.1234 is displayed as 1234.
          kanalInfo.AnzeigeNachkommastellen = 0;
          kanalInfo.AnzeigeFaktor = 10000;
          kanalInfo.AnzeigeEinheit = "1/10";
          break;

        case "B":
          kanalInfo.Kategorie = Konstanten.KTB;
          kanalInfo.Minimum = -1;
          kanalInfo.Maximum = 1;
          kanalInfo.Nachkommastellen = 4;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "sin";
          kanalInfo.AnzeigeNachkommastellen = 0;
          kanalInfo.AnzeigeFaktor = 10000;
          kanalInfo.AnzeigeEinheit = "1/10";
          break;

        case "H":
          kanalInfo.Kategorie = Konstanten.KTH;
          kanalInfo.Minimum = -1;
          kanalInfo.Maximum = 1;
          kanalInfo.Nachkommastellen = 4;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "sin";
          kanalInfo.AnzeigeNachkommastellen = 0;
          kanalInfo.AnzeigeFaktor = 10000;
          kanalInfo.AnzeigeEinheit = "1/10";
          break;

        case "T":
          kanalInfo.Kategorie = Konstanten.KTT;
          kanalInfo.Minimum = -50;
          kanalInfo.Maximum = 100;
          kanalInfo.Nachkommastellen = 1;
          // Temperature is the only entry with a storage factor other than 1.
          kanalInfo.Faktor = 0.1;
          kanalInfo.Einheit = "°C";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "°C";
          break;

        case "D":
          kanalInfo.Kategorie = Konstanten.KTD;
          kanalInfo.Minimum = 0;
          kanalInfo.Maximum = 360;
          kanalInfo.Nachkommastellen = 1;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "Grad";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "°";
          break;

        case "I":
          kanalInfo.Kategorie = Konstanten.KTI;
          kanalInfo.Minimum = -90;
          kanalInfo.Maximum = 90;
          kanalInfo.Nachkommastellen = 1;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "Grad";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "°";
          break;

        case "Q":
          kanalInfo.Kategorie = Konstanten.KTQ;
          kanalInfo.Minimum = 0;
          kanalInfo.Maximum = 100;
          kanalInfo.Nachkommastellen = 0;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "%";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "%";
          break;

        case "U":
          kanalInfo.Kategorie = Konstanten.KTU;
          kanalInfo.Minimum = -100;
          kanalInfo.Maximum = 100;
          kanalInfo.Nachkommastellen = 1;
          kanalInfo.Faktor = 1;
          kanalInfo.Einheit = "V";
          kanalInfo.AnzeigeNachkommastellen = 1;
          kanalInfo.AnzeigeFaktor = 1;
          kanalInfo.AnzeigeEinheit = "V";
          break;

        default:
          kanalInfo.Kategorie = Konstanten.KTUnbekannterLiniensensor;
          break;
      }
    }

    /// <summary>
    /// Diese Funktion gibt alle Infos über die Sonde zurück.
    /// </summary>
    /// <param name="sondeninfo">Informationen über die zum angefragten Kanal gehörende Sonde</param>
    /// <param name="kanalinfos"></param>
    /// <returns>True wenn die Infos zurückgegeben werden konnten, ansonsten False (z. B. wenn die Messanlage keine Infos liefert)</returns>
    public bool LeseInfos(out Sondeninfo sondeninfo, out Kanalinfo[] kanalinfos)
    {
      sondeninfo = new Sondeninfo
      {
        Orientierung = Orientierung.VertikalOderHorizontal,
        VertUmschlag180Grad = true,
        HorizUmschlag180Grad = false,
        HorizUmschlagAnschlussvert = true,
        HorizUmschlag90Gradlinks = false
      };

      // Orientierung is set to VertikalOderHorizontal just above, so the default here is always
      // Vertikal.
      sondeninfo.DefaultOrientierung = sondeninfo.Orientierung == Orientierung.VertikalOderHorizontal ? Orientierung.Vertikal : sondeninfo.Orientierung;
      sondeninfo.DefaultSchrittlaenge = 0.5;
      sondeninfo.DefaultHorizMessfolge = MPMessfolge.mf01u01;
      sondeninfo.DefaultVertMessfolge = MPMessfolge.mf10u10;
      // With HorizUmschlagAnschlussvert set to true this yields usAnschlussvert, and with
      // VertUmschlag180Grad set to true the next line yields us180Grad.
      sondeninfo.DefaultHorizUmschlagtyp = sondeninfo.HorizUmschlagAnschlussvert ? MPUmschlagtyp.usAnschlussvert : MPUmschlagtyp.usKeiner;
      sondeninfo.DefaultVertUmschlagtyp = sondeninfo.VertUmschlag180Grad ? MPUmschlagtyp.us180Grad : MPUmschlagtyp.usKeiner;
      int i = 0;
      // The array length is NumberOfSincChannels, so adding a channel below needs that constant
      // raised. Otherwise the next assignment throws.
      kanalinfos = new Kanalinfo[NumberOfSincChannels];
      FillKanalInfo(out Kanalinfo kanalInfoQ, "Q");
      // The Messkanal numbers override the default of 1 from FillKanalInfo and must equal the
      // SincMesskanaele values that LeseMesswerte switches on.
      kanalInfoQ.Messkanal = 7;
      kanalinfos[i++] = kanalInfoQ;
      FillKanalInfo(out Kanalinfo kanalinfoA, "A");
      kanalinfoA.Messkanal = 11;
      kanalinfos[i++] = kanalinfoA;
      FillKanalInfo(out Kanalinfo kanalInfoB, "B");
      kanalInfoB.Messkanal = 12;
      kanalinfos[i++] = kanalInfoB;
      FillKanalInfo(out Kanalinfo kanalInfoH, "H");
      kanalInfoH.Messkanal = 13;
      kanalinfos[i++] = kanalInfoH;
      FillKanalInfo(out Kanalinfo kanalInfoT, "T");
      kanalInfoT.Messkanal = 14;
      kanalinfos[i++] = kanalInfoT;
      FillKanalInfo(out Kanalinfo kanalInfoD, "D");
      kanalInfoD.Messkanal = 15;
      kanalinfos[i++] = kanalInfoD;
      FillKanalInfo(out Kanalinfo kanalInfoI, "I");
      kanalInfoI.Messkanal = 16;
      kanalinfos[i++] = kanalInfoI;
      FillKanalInfo(out Kanalinfo kanalInfoU, "U");
      kanalInfoU.Messkanal = 17;
      kanalinfos[i++] = kanalInfoU;

      return true;
    }

    /// <summary>
    /// Gibt alle Steuerelemente, die von der Funktion unterstützt werden zurück
    /// </summary>
    /// <param name="steuerelemente">Die unterstützten Steuerelemente</param>
    /// <returns>True wenn die Steuerelemente zurückgegeben werden konnten, ansonsten False</returns>
    public bool LeseSteuerelemente(out Steuerelement[] steuerelemente)
    {
      steuerelemente = null;
      return true;
    }

    /// <summary>
    /// Diese Funktion führt ein Steuerelement auf der Sonde aus.
    /// </summary>
    /// <param name="steuerelementId">Die ID des Steuerelementes</param>
    /// <param name="data">Die Daten für die Ausführung</param>
    /// <returns>True wenn die Ausführung Fehlerfrei durchgeführt wurde, ansonsten False</returns>
    public bool SteuerelementAusfuehren(int steuerelementId, string data)
    {
      return false;
    }

    /// <summary>
    /// Führt ein Steuerelement zur Ausgabe von Durchflusswerten aus
    /// </summary>
    /// <param name="busadresse">Busadresse</param>
    /// <param name="befehl">Befehl</param>
    /// <param name="paramInt1">Param1 vom Typ Int</param>
    /// <param name="paramInt2">Param2 vom Typ Int</param>
    /// <param name="paramDouble">Param vom Typ Double</param>
    /// <param name="paramStr">Param vom Typ String</param>
    /// <returns>True wenn die Funktion fehlerfrei durchgeführt wurde, ansonsten False</returns>
    public bool Befehl(int busadresse, int befehl, ref int paramInt1, ref int paramInt2, ref double paramDouble, ref string paramStr)
    {
      return false;
    }

    /// <summary>
    /// Gibt die angefragten Messwerte zurück.
    /// </summary>
    /// <param name="messkanaele">Array mit Messkanälen</param>
    /// <param name="parameter">Parameter-Container</param>
    /// <param name="callbackMv">Callback-Funktion</param>
    /// <param name="callbackMsg">Fehlermeldungen</param>
    /// <returns>True auch wenn nur ein teilweise fehlerfreier Abruf geschah</returns>
    public bool LeseMesswerte(int[] messkanaele, DriverContainer parameter, CallbackMesswerte callbackMv, CallbackMeldungen callbackMsg)
    {
      // Messwerte simulieren
      float[] messwert = new float[8];
      // The index layout is fixed: 0 to 2 are acceleration, 3 is temperature, 4 to 6 are magnetic
      // field and 7 is voltage. The smoothing buffers are keyed by this index and the channel
      // switch below reads it, so reordering it mixes values across calls.
      messwert[0] = RandomFloat(-1000, 1000); // Sensorbeschleunigung X-Achse in mG
      messwert[1] = RandomFloat(-1000, 1000); // Sensorbeschleunigung Y-Achse in mG
      messwert[2] = RandomFloat(-1000, 1000); // Sensorbeschleunigung Z-Achse in mG
      messwert[3] = RandomFloat(-50, 50); // Temperaturmesswert in Grad Celcius
      messwert[4] = RandomFloat(-100, 100); // Magnetfeldstärke X-Achse in µT
      messwert[5] = RandomFloat(-100, 100); // Magnetfeldstärke Y-Achse in µT
      messwert[6] = RandomFloat(-100, 100); // Magnetfeldstärke Z-Achse in µT
      messwert[7] = RandomFloat(12, 36); // Betriebsspannung in V


      // Messwerte Filtern
      // Der Glätttung-Filter hat meist den Effekt, daß die Kurve weicher wird und Spitzen gesenkt werden.
      // Je höher das GlaettungLevel, desto stärker wird der Glätttung-Filter angewendet
      // Bei zunehmender Glättung verzögert sich die Kurve um mehrere Werte.
      // Dabei aber werden senkrechte Stufen befreit - z.B. wenn Messgerät zwischen Aufrecht und geneigt hin und her wechselt.
      if (this._averageCount > 1)
      {
        for (int i = 0; i < messwert.Length; i++)
        {
          // The new sample has to go into buffer i before SmoothingValue is read, so the returned
          // value already includes the current reading. Each index keeps its own history across
          // calls.
          this._averageBuffers.NewValue(i, this._averageCount, messwert[i]);
          messwert[i] = (float)this._averageBuffers.SmoothingValue(i, this._averageCount, SmoothingType.FilterAverageVariance, 0.7);
        }
      }

      // Index 3 is skipped because it holds temperature. The acceleration values come from 0 to 2
      // and the magnetic values from 4 to 6, in that argument order.
      this._calculationSinc.RawValuesToEulerAngles(messwert[0], messwert[1], messwert[2],
                                                          messwert[4], messwert[5],
                                                          messwert[6],
                                                          out var lfSlopeX_YZrad,
                                                          out var lfSlopeY_XZrad,
                                                          out var lfAzimuthRad,
                                                          out var lfQ_Value,
                                                          out var lfInc1,
                                                          out var lfInc2);

      for (int i = 0; i < messkanaele.Length; i++)
      {
        int messkanal = messkanaele[i];
        // -1 ends the list of requested channels.
        if (messkanal == -1) break;

        // MesswertRec
        _messwertRec.Messzeit = DateTime.Now;
        _messwertRec.Kategorie = 0;
        _messwertRec.Messkanal = messkanal;
        switch ((SincMesskanaele)messkanal)
        {
          case SincMesskanaele.aXRaw:
            _messwertRec.Messwert = messwert[0];
            _messwertRec.Einheit = "mm/m";
            break;
          case SincMesskanaele.aYRaw:
            _messwertRec.Messwert = messwert[1];
            _messwertRec.Einheit = "mm/m";
            break;
          case SincMesskanaele.aZRaw:
            _messwertRec.Messwert = messwert[2];
            _messwertRec.Einheit = "mm/m";
            break;
          case SincMesskanaele.mXRaw:
            _messwertRec.Messwert = messwert[4];
            _messwertRec.Einheit = "µT";
            break;
          case SincMesskanaele.mYRaw:
            _messwertRec.Messwert = messwert[5];
            _messwertRec.Einheit = "µT";
            break;
          case SincMesskanaele.mZRaw:
            _messwertRec.Messwert = messwert[6];
            _messwertRec.Einheit = "µT";
            break;
          case SincMesskanaele.Q:
            // Negative quality results are reported as 0, which keeps Q inside its declared range
            // of 0 to 100.
            if(lfQ_Value < 0)
              _messwertRec.Messwert = 0;
            else
              _messwertRec.Messwert = lfQ_Value;
            _messwertRec.Einheit = "%";
            break;
          case SincMesskanaele.Azimuth:
            // This converts radians to degrees. For example, π/2 gives 90.
            _messwertRec.Messwert = lfAzimuthRad*180/Math.PI;
            _messwertRec.Einheit = "Grad";
            break;
          case SincMesskanaele.Elevation:
            _messwertRec.Messwert = lfSlopeX_YZrad * 180 /Math.PI;
            _messwertRec.Einheit = "Grad";
            break;
          case SincMesskanaele.Roll:
            _messwertRec.Messwert = lfSlopeY_XZrad*180/Math.PI;
            _messwertRec.Einheit = "Grad";
            break;
          case SincMesskanaele.A:
          case SincMesskanaele.B:
          case SincMesskanaele.D:
            // The inclination offset passed in is fixed at 0.
            const double tempNeigungDeg = 0;
            this._calculationSinc.CalcVerticalInclino(
              messwert[0],
              messwert[1],
              messwert[2],
              lfInc1,
              tempNeigungDeg,
              out var aSincRaw, 
              out var bSincRaw);

            // This inner switch is only reached for A, B and D. It picks which of the values
            // computed above each of them reports.
            switch ((SincMesskanaele)messkanal)
            {
              case SincMesskanaele.A:
                // Dividing by 1000 brings the simulated range of -1000 to 1000 onto the -1 to 1
                // range declared for A. For example, 250 gives 0.25, which is displayed as 2500
                // through AnzeigeFaktor 10000.
                _messwertRec.Messwert = messwert[2] / 1000;
                _messwertRec.Einheit = "sin";
                break;
              case SincMesskanaele.B:
                // B and H take the raw axis value with its sign inverted. For example, a Y value
                // of 400 gives B = -0.4.
                _messwertRec.Messwert = -messwert[1] / 1000;
                _messwertRec.Einheit = "sin";
                break;
              case SincMesskanaele.D:
                _messwertRec.Messwert = lfInc1 * 180 / Math.PI;
                // A single shift of 360 maps negative angles into the 0 to 360 range declared for
                // channel D. For example, -30° becomes 330°. It only covers results no lower than
                // -360°.
                if(_messwertRec.Messwert<0)
                  _messwertRec.Messwert = _messwertRec.Messwert + 360;
                _messwertRec.Einheit = "Grad";
                break;
            }

            break;
          case SincMesskanaele.H:
            _messwertRec.Messwert = -messwert[0] / 1000;
            _messwertRec.Einheit = "sin";
            break;
          case SincMesskanaele.Temperature:
            _messwertRec.Messwert = messwert[3];
            _messwertRec.Einheit = "°C";
            break;
          case SincMesskanaele.I:
            _messwertRec.Messwert = lfInc2 * 180 / Math.PI;
            _messwertRec.Einheit = "Grad";
            break;
          case SincMesskanaele.U:
            _messwertRec.Messwert = messwert[7];
            _messwertRec.Einheit = "V";
            break;
          // A channel number outside the enum still gets a record, with value 0 and an empty unit,
          // so every requested channel before the -1 terminator gets one.
          default:
            _messwertRec.Messwert = 0;
            _messwertRec.Einheit = "";
            break;
        }

        _messwertRec.Fehlerklasse = 0;
        // The raw-value fields are fixed for every channel, because the values here are simulated
        // rather than read from a device.
        _messwertRec.Urwertformat = MRecUrwertformat.Smallint;
        _messwertRec.Urwert = 0;
        _messwertRec.UrwertEingangstyp = Konstanten.etRS485PribeVia;

        // This pauses 5 ms per requested channel, so a request for the 8 channels listed in
        // LeseInfos takes at least about 40 ms. Because Messzeit is set before the pause,
        // consecutive channels carry timestamps a few milliseconds apart.
        Thread.Sleep(5);
        // Every requested channel is sent as its own record with MitMesswert set to true. The shared
        // _messwertRec is overwritten on the next pass, so whatever the callback needs from it has
        // to be taken during this call.
        callbackMv.Invoke(_messwertRec, MitMesswert: true);
      }

      return true;
    }

    /// <summary>
    /// The result lies in [minValue, maxValue) before the float cast. For example, 12 and 36 give a
    /// range of 24, so a draw of 0.5 yields 24.
    /// </summary>
    private static float RandomFloat(double minValue, double maxValue)
    {
      // The cast to float can round a value just below maxValue up to maxValue.
      var range = maxValue - minValue;
      return (float)(_rand.NextDouble() * range + minValue);
    }

    /// <summary>
    /// Schreiben von Bit- bzw. Registerparametern
    /// </summary>
    /// <param name="Arrayname">Name eines Parameterarrays</param>
    /// <param name="Index">Name des Parameterarrayindex</param>
    /// <param name="parameter">Parametername-Ganzzahl (Ergebnis des Schreibens)</param>
    /// <returns></returns>
    public bool SchreibeParameter(string Arrayname, string Index, DriverContainer parameter)
    {
      return false;
    }

    /// <summary>
    /// Löschen von Bit- bzw. Registerparametern
    /// </summary>
    /// <param name="Arrayname">Name eines Parameterarrays</param>
    /// <param name="Index">Name des Parameterarrayindex</param>
    /// <returns></returns>
    public bool LoescheParameter(string Arrayname, string Index)
    {
      return false;
    }

    /// <summary>
    /// Lesen von Bit- bzw. Registerparametern
    /// </summary>
    /// <param name="Arrayname">Name eines Parameterarrays</param>
    /// <param name="Parameterindizes">Liste mit Parameterindizes (getrennt durch Tabulatorzeichen)</param>
    /// <returns></returns>
    public bool LeseParameterindizes(string Arrayname, out string Parameterindizes)
    {
      Parameterindizes = null;
      return false;
    }

    /// <summary>
    /// Lesen von Bit- bzw. Registerparametern
    /// </summary>
    /// <param name="Arrayname">Name eines Parameterarrays</param>
    /// <param name="Index">Name des Parameterarrayindex</param>
    /// <param name="parameter">Parametername-Ganzzahl (Ergebnis des Lesens)</param>
    /// <returns></returns>
    public bool LeseParameter(string Arrayname, string Index, DriverContainer parameter)
    {
      return false;
    }

    /// <summary>
    /// Kopieren von Bit- bzw. Registerparametern
    /// </summary>
    /// <param name="Arrayname">Name eines Parameterarrays</param>
    /// <param name="Quellindex">Index der Quelle</param>
    /// <param name="Zielindizes">Indizes der Ziele, durch Tabulatorzeichen getrennt</param>
    /// <returns></returns>
    public bool KopiereParameter(string Arrayname, string Quellindex, string Zielindizes)
    {
      return false;
    }

    /// <summary>
    /// Prüft die übergebenen Parameter.
    /// </summary>
    /// <param name="messanlagename">Name der Messanlage</param>
    /// <param name="arrayname">Name des Arrays</param>
    /// <param name="index">Index des Arrays</param>
    /// <param name="parameter">Parametercontaioner mit den  zu prüfenden Parametern</param>
    /// <param name="testergebnis">Ergebnis des Tests</param>
    /// <param name="fehlerParameter">Falls ein Fehler in einem ParameterMemo auftritt wird der Memo-Name oder sein Index zurück geliefert</param>
    /// <returns></returns>
    public bool TesteParameter(string messanlagename, string arrayname, string index, DriverContainer parameter, out bool testergebnis, out string fehlerParameter)
    {
      testergebnis = false;
      fehlerParameter = null;
      return false;
    }

    /// <summary>
    /// Gibt die Parameterarrays der Messanlage zurück.
    /// </summary>
    /// <param name="messanlagename">Messanlagename</param>
    /// <param name="parameterarrays">Liste der Parameterarrays</param>
    /// <returns>True, wenn die Funktion fehlerfrei abgearbeitet wurde</returns>
    public bool LeseParameterarrays(string messanlagename, out Parameterarray[] parameterarrays)
    {
      parameterarrays = new Parameterarray[1];
      int i = 0;
      // The single array describes measuring points with indices 1 to 64.
      parameterarrays[i].Name = MeasuringPoints;
      parameterarrays[i].Anzeigename = "Messstellen";
      parameterarrays[i].Indexname = "MeasuringPointsNo";
      parameterarrays[i].Indexanzeigename = "Messstellennr.";
      parameterarrays[i].Indextyp = ParameterIndextyp.IntegerStatisch;
      parameterarrays[i].Minimum = 1;
      parameterarrays[i].Maximum = 64;
      parameterarrays[i].Minimumdefault = 1;
      parameterarrays[i].Maximumdefault = 64;
      parameterarrays[i].Messstellenarray = true;
      i++;

      return true;
    }

    /// <summary>
    /// Gibt die Struktur der Messanlagenparameter zurück.
    /// </summary>
    /// <param name="messanlagename">Messanlagename</param>
    /// <param name="arrayname">Name des Parameterarrays</param>
    /// <param name="parameterstruktur">Liste der Parametereigenschaften</param>
    /// <returns>True, wenn die Funktion fehlerfrei abgearbeitet wurde</returns>
    public bool LeseParameterstruktur(string messanlagename, string arrayname, out Parameterstruktur parameterstruktur)
    {
      parameterstruktur = new Parameterstruktur();
      parameterstruktur.Bedingungen = "";

      // Only Direktmessung has a structure, and it has no elements. Any other array name,
      // MeasuringPoints included, returns false.
      if (arrayname == Direktmessung)
      {
        parameterstruktur.Elemente = new Strukturelement[0];
        return true;
      }

      return false;
    }

    #endregion

    #region IDisposable Member

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// There is nothing to release here. The communication object is closed through Done.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }

    #endregion
  }
}
