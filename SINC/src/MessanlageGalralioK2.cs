/*
 * Drives the K2 probe through a fixed call order. DLLInit1 hands out a crypt number, and DLLInit2
 * stores the host callbacks and accepts only the key derived from that number. Initialisierung
 * refuses to run without that acceptance; it then opens a serial port or a Bluetooth LE stream,
 * wraps it in a GlBus protocol and a SincCommunication, and checks the probe's family and firmware
 * version. LeseMesswerte fetches the raw values, optionally smooths them, turns them into angles
 * and reports each requested channel through the callback. Every failure goes through Fehler,
 * which shows the message unless muted and closes the connection, as Finalisierung also does.
 */
using PribeVia;
using SELDANOR.Bluetooth;
using SELDANOR.Drivers;
using SELDANOR.SerialCommunication;
using System;
using System.Runtime.InteropServices;

namespace SINC
{
  ///<summary>
  /// Treiber der NMG-D-K2-Sonde: Kanäle und Berechnung wie MessanlageGalralioK2Simulation, die
  /// Rohwerte aber liest SincCommunication über den GlBus von der Sonde, seriell oder über
  /// Bluetooth LE. Die Zugangsparameter sind die von MessanlageSinc.
  ///</summary>
  public class MessanlageGalralioK2 : IVersion, IMessanlagen, IVerbindung, IInitialisierung, ISonde, IMesswerte
  {
    /// <summary>
    /// Title passed to the wait and message windows; TimeOut is handed unchanged to
    /// SincCommunication.
    /// </summary>
    private const string GleName = "NMG D K2";
    private const int TimeOut = 1200;

    /// <summary>
    /// Messkanal numbers, the same as in MessanlageGalralioK2Simulation.
    /// </summary>
    private enum SincMesskanaele { aXRaw = 1, aYRaw, aZRaw, mXRaw, mYRaw, mZRaw, Q, Azimuth, Elevation, Roll, A, B, H, Temperature, D, I, U }

    /// <summary>
    /// Initialisierung sets the magnetic declination on this same instance that LeseMesswerte later
    /// uses to turn raw values into angles.
    /// </summary>
    private readonly CalculationSINC _calculationSinc = new CalculationSINC();
    /// <summary>
    /// Keeps one history per raw-value index across LeseMesswerte calls, so smoothing spans
    /// successive reads.
    /// </summary>
    private readonly AverageBuffers _averageBuffers = new AverageBuffers();
    private readonly BluetoothManager _bluetoothManager = new BluetoothManager();
    private MeldungsfensterCallback _mymeldungsfensterCallback;
    private WartenfensterCallback _mywartenfensterCallback;
    /// <summary>
    /// Saved by DLLInit1 so that DLLInit2 can check the host's key against it.
    /// </summary>
    private long _cryptNo;
    /// <summary>
    /// Set only by DLLInit2; Initialisierung fails at once while it is false.
    /// </summary>
    private bool _authentification;
    /// <summary>
    /// Comes from the program parameter Stumm; when true, Fehler skips the message window but still
    /// closes the connection.
    /// </summary>
    private bool _stumm;
    /// <summary>
    /// Copy of the last init parameters, which Finalisierung passes to DeepCopy.
    /// </summary>
    private DriverContainer _saveInitParameter = new DriverContainer();
    private BaseCommunication _baseCommunication;
    private SincCommunication _sincCommunication;
    /// <summary>
    /// GlBus network number used both to build the protocol and in every request.
    /// </summary>
    private int _networkNo;
    private int _averageCount;
    /// <summary>
    /// Index into the UnterstuetzteMessanlagen list; it is kept in range so AktuelleMessanlagename
    /// can index with it.
    /// </summary>
    private int _aktuelleMessanlage;
    private MesswertRec _messwertRec;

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

    public bool Messanlagenfamilie(out Messanlagenfamilieninfo messanlagenfamilieninfo)
    {
      messanlagenfamilieninfo.Name = "NMG-D-K2";
      messanlagenfamilieninfo.Anzeigename = GleName;
      messanlagenfamilieninfo.Beschreibung = SINCResources.Resources.BelrenexGALRALIO_K2Sonde;
      messanlagenfamilieninfo.Hersteller = "Zalvivia Software GmbH";
      messanlagenfamilieninfo.Geraetebezeichnung = SINCResources.Resources.Sonde;
      return true;
    }

    /// <summary>
    /// The names are built in Initialisierung from the firmware version the probe reports.
    /// </summary>
    public bool UnterstuetzteMessanlagen(out Messanlageversion[] messanlageversionen)
    {
      messanlageversionen =
      [
        new Messanlageversion { Name = "NMG D K2 V1.0", Anzeigename = SINCResources.Resources.GALRALIO1_0 },
        new Messanlageversion { Name = "NMG D K2 V1.1", Anzeigename = SINCResources.Resources.GALRALIO1_1 },
        new Messanlageversion { Name = "NMG D K2 V2.0", Anzeigename = SINCResources.Resources.GALRALIO2_0 },
      ];
      return true;
    }

    public bool LeseInitparameterstruktur(out Parameterstruktur parameterstruktur)
    {
      return new MessanlageSinc().LeseInitparameterstruktur(out parameterstruktur);
    }

    private bool Wartenfenster(int aktion, string text, double prozent)
    {
      // Needs the callback stored by DLLInit2, so DLLInit2 must run before anything that shows the
      // wait window.
      return _mywartenfensterCallback(aktion, GleName, text, prozent);
    }

    private bool Fehler(string text)
    {
      // Returns false so callers can write return Fehler(...), and the connection is closed on
      // every error path.
      if (!_stumm) _mymeldungsfensterCallback(GleName, text, Konstanten.tyFehler, Konstanten.btsOk, 0);
      Done();
      return false;
    }

    public bool Initialisierung(DriverContainer initparameter, DriverContainer programmparameter)
    {
      try
      {
        Wartenfenster(69, SINCResources.Resources.MessanlageSINC_Initialisierung_Verbindung_wird_aufgebaut___, 0);
        _stumm = programmparameter.GetBoolean("Stumm", false);
        if (!_authentification)
          return Fehler(SINCResources.Resources.MessanlageSINC_Initialisierung_Unbekannter_Fehler_);
        // The copy is taken before any connection step, so Finalisierung has the parameters even
        // if a later step fails.
        _saveInitParameter = new DriverContainer(initparameter);
        LeseInitparameterstruktur(out var initstruktur);
        uint baudrate = Convert.ToUInt32(initparameter.GetInt32("Baudrate", initstruktur));
        _networkNo = initparameter.GetInt32("NetworkNo", initstruktur);
        _averageCount = initparameter.GetInt32("MovingAverage", initstruktur);
        _calculationSinc.SetMagnetValuesInLocation(initparameter.GetDouble("MagneticDeclinationX", initstruktur),
          initparameter.GetDouble("MagneticDeclinationY", initstruktur), initparameter.GetDouble("MagneticDeclinationZ", initstruktur));

        string fehlertext;
        GlBusProtocole protocol;
        // The index follows Elementnamen of Verbindungstyp: 0 is Comport, 1 is Bluetooth.
        if (initparameter.GetEnumIdx("Verbindungstyp", initstruktur) == 0)
        {
          var serialComPort = new SerialComPort(new DriverWaitBox(Wartenfenster)) { Baudrate = baudrate, RTSControl = RTSControl.Disable, CTSHandshake = false };
          // The port name is only set on Windows; elsewhere SerialComPort keeps its default name.
          if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            serialComPort.ComPortName = $"COM{initparameter.GetInt32("Schnittstelle", initstruktur)}";
          _baseCommunication = serialComPort;
          if (!_baseCommunication.OpenCommunication(out fehlertext))
            return Fehler(fehlertext);
          protocol = new GlBusProtocole(_baseCommunication, CommMode.MasterToSlave, _networkNo);
        }
        else
        {
          var btStream = new BluetoothStream(_bluetoothManager, initparameter.GetString("BluetoothAddresse", initstruktur), BluetoothVariants.LE);
          _baseCommunication = btStream;
          if (!_baseCommunication.OpenCommunication(out fehlertext))
            return Fehler(fehlertext);
          // Over Bluetooth the protocol works on the stream and is given the baud rate directly;
          // over serial it takes the port object itself.
          protocol = new GlBusProtocole(btStream.IoStream, baudrate, CommMode.MasterToSlave, _networkNo);
        }
        _sincCommunication = new SincCommunication(protocol, TimeOut);
        Wartenfenster(Konstanten.wfProzentSetzen, "", 40);

        // A nonzero result means the request failed; the fourth version byte is not used.
        if (_sincCommunication.GetVersion(_networkNo, out byte family, out byte vMajor, out byte vMiddle, out _) != 0)
          return Fehler(SINCResources.Resources.MessanlageSINC_GetVersion_Kommunikationsfehler_beim_Verbindungsaufbau);
        // The same family codes as MessanlageSinc and the K2 simulation.
        if (family != 38 && family != 31)
          return Fehler(string.Format(SINCResources.Resources.MessanlageSINC_Initialisierung_Familiengattung__0__wird_vom_Treiber_nicht_unterstützt_, family));
        // For example, vMajor 1 and vMiddle 1 give "NMG D K2 V1.1", which FindIndex finds at index
        // 1; version 3.0 would give -1.
        string name = $"NMG D K2 V{vMajor}.{vMiddle}";
        UnterstuetzteMessanlagen(out var versionen);
        _aktuelleMessanlage = Array.FindIndex(versionen, v => v.Name == name);
        if (_aktuelleMessanlage < 0)
        {
          // Reset before failing so that a later AktuelleMessanlagename never indexes with -1.
          _aktuelleMessanlage = 0;
          return Fehler(string.Format(SINCResources.Resources.MessanlageSINC_Initialisierung_Die_Version___0___wird_vom_Treiber_nicht_unterstützt_, name));
        }
        return true;
      }
      catch (Exception ex)
      {
        // Any exception, including one from opening the port, ends in Fehler with its message
        // appended.
        return Fehler(SINCResources.Resources.MessanlageSINC_Initialisierung_Kommunikationsfehler + ": " + ex.Message);
      }
      finally
      {
        // Runs on every exit path, success or failure, so the wait window is always hidden.
        Wartenfenster(Konstanten.wfVerbergen, "", 100);
      }
    }

    public bool AktuelleMessanlagename(out string messanlagename)
    {
      UnterstuetzteMessanlagen(out var versionen);
      // Before any successful Initialisierung the index is 0, so the first name is returned.
      messanlagename = versionen[_aktuelleMessanlage].Name;
      return true;
    }

    private void Done()
    {
      // The guard makes Done do nothing when no connection is open, so Fehler and Finalisierung
      // can both call it.
      if (_baseCommunication != null)
      {
        _sincCommunication = null;
        _baseCommunication.Open = false;
        _baseCommunication = null;
      }
    }

    public bool Finalisierung(DriverContainer initparameter)
    {
      DriverContainer.DeepCopy(_saveInitParameter, initparameter);
      Done();
      return true;
    }

    public bool DLLInit1(int programID, out long cryptNo)
    {
      cryptNo = DriversHelp.GetCryptNo();
      _cryptNo = cryptNo;
      // The crypt number is stored whatever the program ID, but only IDs 0 to 3 report success.
      return programID is >= 0 and <= 3;
    }

    public bool DLLInit2(string treiberverzeichnis, string treiberdatenverzeichnis, bool debugtreiber, WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback, long key)
    {
      _mywartenfensterCallback = wartenfensterCallback;
      _mymeldungsfensterCallback = meldungsfensterCallback;
      // Compares the host's key with the coding of the number from DLLInit1, so DLLInit1 must come
      // first.
      _authentification = key == DriversHelp.KeyCoding(_cryptNo);
      return _authentification;
    }

    public bool LeseInfos(out Sondeninfo sondeninfo, out Kanalinfo[] kanalinfos)
    {
      // Borrows the simulation's probe and channel info, so both drivers describe the same
      // channels.
      return new MessanlageGalralioK2Simulation().LeseInfos(out sondeninfo, out kanalinfos);
    }

    public bool LeseSteuerelemente(out Steuerelement[] steuerelemente)
    {
      // The probe offers no control elements, so SteuerelementAusfuehren and Befehl below both
      // return false.
      steuerelemente = null;
      return true;
    }

    public bool SteuerelementAusfuehren(int steuerelementId, string data)
    {
      return false;
    }

    public bool Befehl(int busadresse, int befehl, ref int paramInt1, ref int paramInt2, ref double paramDouble, ref string paramStr)
    {
      return false;
    }

    /// <summary>
    /// Reads all eight raw values (0 to 2 acceleration, 3 temperature, 4 to 6 magnetic field, 7
    /// voltage) and reports each requested channel as the K2 simulation does.
    /// </summary>
    public bool LeseMesswerte(int[] messkanaele, DriverContainer parameter, CallbackMesswerte callbackMv, CallbackMeldungen callbackMsg)
    {
      // 0xFF is passed as given and the second output is discarded; a missing or short array makes
      // the read return false without calling the callback.
      _sincCommunication.LeseMesswerte(_networkNo, 0xFF, out float[] messwert, out _);
      if (messwert == null || messwert.Length < 8)
        return false;
      // Each value is replaced by its smoothed value, so the angles below are computed from
      // smoothed data. A count of 0 or 1 skips smoothing.
      if (_averageCount > 1)
      {
        for (int i = 0; i < messwert.Length; i++)
        {
          _averageBuffers.NewValue(i, _averageCount, messwert[i]);
          messwert[i] = (float)_averageBuffers.SmoothingValue(i, _averageCount, SmoothingType.FilterAverageVariance, 0.7);
        }
      }
      // Only indices 0 to 2 and 4 to 6 feed the angles; temperature (3) and voltage (7) are
      // reported directly.
      _calculationSinc.RawValuesToEulerAngles(messwert[0], messwert[1], messwert[2], messwert[4], messwert[5], messwert[6],
        out var elevation, out var roll, out var azimuth, out var q, out var inc1, out var inc2);

      foreach (int messkanal in messkanaele)
      {
        // -1 ends the list of requested channels.
        if (messkanal == -1) break;
        // Each channel gets its own timestamp, taken as it is reported.
        _messwertRec.Messzeit = DateTime.Now;
        _messwertRec.Messkanal = messkanal;
        // Inc1 is converted from radians to degrees; channel D folds negative angles into 0 to
        // 360, for example -10° becomes 350°.
        double d = inc1 * 180 / Math.PI;
        (_messwertRec.Messwert, _messwertRec.Einheit) = (SincMesskanaele)messkanal switch
        {
          SincMesskanaele.aXRaw or SincMesskanaele.aYRaw or SincMesskanaele.aZRaw => (messwert[messkanal - 1], "mm/m"),
          SincMesskanaele.mXRaw or SincMesskanaele.mYRaw or SincMesskanaele.mZRaw => (messwert[messkanal], "µT"),
          SincMesskanaele.Q => (q < 0 ? 0 : q, "%"),
          SincMesskanaele.Azimuth => (azimuth * 180 / Math.PI, "Grad"),
          SincMesskanaele.Elevation => (elevation * 180 / Math.PI, "Grad"),
          SincMesskanaele.Roll => (roll * 180 / Math.PI, "Grad"),
          SincMesskanaele.A => (messwert[2] / 1000.0, "sin"),
          SincMesskanaele.B => (-messwert[1] / 1000.0, "sin"),
          SincMesskanaele.H => (-messwert[0] / 1000.0, "sin"),
          SincMesskanaele.Temperature => (messwert[3], "°C"),
          SincMesskanaele.D => (d < 0 ? d + 360 : d, "Grad"),
          SincMesskanaele.I => (inc2 * 180 / Math.PI, "Grad"),
          SincMesskanaele.U => (messwert[7], "V"),
          _ => (0, ""),
        };
        // Error class 0 marks a good value; there is no raw value, so Urwert stays 0.
        _messwertRec.Fehlerklasse = 0;
        _messwertRec.Urwertformat = MRecUrwertformat.Single;
        _messwertRec.Urwert = 0;
        _messwertRec.UrwertEingangstyp = Konstanten.etRS485PribeVia;
        // Called once per requested channel, reusing the same record; its result is not checked.
        callbackMv(_messwertRec, true);
      }
      return true;
    }
  }
}
