/*
 * Drives a SINC probe over a serial bus link for a host measuring program, and reports the
 * driver's identity, init parameters, channel layout and live readings through the host's driver
 * interfaces. The host calls DLLInit1 and then DLLInit2, which checks the key and stores the wait
 * and message callbacks. It then calls Initialisierung, which reads the parameters, opens the
 * serial port, stacks the bus protocol and SincCommunication on it, and checks the device family
 * and firmware version. LeseMesswerte reads raw values, optionally smooths them, derives angles
 * with CalculationSINC and passes each requested channel to the host callback. Errors go through
 * Meldungsfenster, which records the last error for LetzterFehler. Finalisierung restores the
 * saved parameters and closes the link via Done.
 */
namespace SINC
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using SELDANOR.Drivers;
    using SELDANOR.SerialCommunication;
    using PribeVia;
    using SINCResources;

    /// <summary>
    /// MeßanlageBelrenex kapselt den Zugriff auf die Messanlage
    /// </summary>
    public class MessanlageSinc : IVersion, IMessanlagen, IVerbindung, IEigenschaften, IInitialisierung, IFehler, ISonde, IMesswerte, ISprachen, IParameters, IDisposable
    {
        /// <summary>
        /// Identifikation von Messwerten
        /// </summary>
        private enum SincMesskanaele
        {
            /// <summary>
            /// The numeric values are the Messkanal numbers that LeseInfos assigns, in the same
            /// order, so LeseMesswerte can cast a requested channel number straight to this enum; a
            /// number outside 1..17 falls to the default case there.
            /// </summary>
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
            /// <summary>
            /// Channel 14 is advertised by LeseInfos under the identifier T, and LeseMesswerte
            /// reads it from raw index 3.
            /// </summary>
            Temperature = 14,
            D = 15,
            I = 16,
            /// <summary>
            /// U is the last channel, and its value equals NumberOfSincChannels, which LeseInfos
            /// uses as its Messkanal.
            /// </summary>
            U = 17,
        }

        /// <summary>
        /// Name des aktuellen Messprojekts
        /// </summary>
        public string AktMessprojektname { get; set; }

        /// <summary>
        /// Aktion des Meldungsfensters
        /// </summary>
        public enum MeldungsfensterAktion
        {
            /// <summary>
            /// anzeigen
            /// </summary>
            AnzeigenFehlersetzen = 0,

            /// <summary>
            /// nur anzeigen
            /// </summary>
            Anzeigen = 1,

            /// <summary>
            /// Fehler setzen ohne Meldung
            /// </summary>
            Fehlersetzen = 2
        }

        /// <summary>
        /// Bus address of the probe. It starts at 1, is replaced by the NetworkNo init parameter in
        /// Initialisierung, and is then passed to the protocol and to every SincCommunication call.
        /// </summary>
        private int _networkNo = 1;

        /// <summary>
        /// Receives the local magnetic field values in Initialisierung; LeseMesswerte relies on
        /// that having happened before it derives angles.
        /// </summary>
        private readonly CalculationSINC _calculationSinc = new CalculationSINC();

        #region IVersion

        /// <summary>
        /// DLL_Version_Belrenex
        /// </summary>
        public bool DLL_Version_Belrenex(out DLL_SchnittstelleID schnittstelleId, out int schnittstelleHauptversion, out int schnittstelleUnterversion, out int dllHauptversion, out int dllUnterversion, out DateTime dllVersionsdatum)
        {
            // Reports this driver as a measuring-system interface, using the shared interface
            // version from Konstanten and the driver's own version numbers; the call cannot fail.
            schnittstelleId = DLL_SchnittstelleID.Messanlage;
            schnittstelleHauptversion = Konstanten.Schnittstellehauptversion;
            schnittstelleUnterversion = Konstanten.Schnittstelleunterversion;
            dllHauptversion = 2;
            dllUnterversion = 0;
            dllVersionsdatum = new DateTime(2024, 5, 15);
            return true;
        }

        #endregion // IVersion

        #region IMessanlagen

        /// <summary>
        /// Serves as family name and display name, and as the caption passed to the wait and
        /// message callbacks.
        /// </summary>
        private const string GleName = "SINC";

        // Zeiten (TimeOut in ms)
        private const int TimeOut = 1200;

        /// <summary>
        /// MessanlageFamilie
        /// </summary>
        public bool Messanlagenfamilie(out Messanlagenfamilieninfo messanlagenfamilieninfo)
        {
            // Every field comes from fixed texts or resources, so the call always returns true.
            messanlagenfamilieninfo.Name = GleName;
            messanlagenfamilieninfo.Anzeigename = GleName;
            messanlagenfamilieninfo.Beschreibung = Resources.BelrenexSINCSonde;
            messanlagenfamilieninfo.Hersteller = "Zalvivia Software GmbH";
            messanlagenfamilieninfo.Geraetebezeichnung = Resources.Sonde;
            return true;
        }

        /// <summary>
        /// UnterstuetzteMessanlagen
        /// </summary>
        public bool UnterstuetzteMessanlagen(out Messanlageversion[] messanlageversionen)
        {
            // The array order matters: MessanlageversionToMessanlage turns the position of a
            // matching name into a SincVersionen value, and GetAktMessanlagename indexes this
            // array by that value, so SincVersionen must be numbered in this same order.
            messanlageversionen = new Messanlageversion[3];
            messanlageversionen[0].Name = @"SINC V1.0";
            messanlageversionen[0].Anzeigename = Resources.SINC1_0;
            messanlageversionen[1].Name = @"SINC V1.1";
            messanlageversionen[1].Anzeigename = Resources.SINC1_1;
            messanlageversionen[2].Name = @"SINC V2.0";
            messanlageversionen[2].Anzeigename = Resources.SINC2_0;
            return true;
        }

        #endregion // IMessanlagen

        #region IVerbindung

        /// <summary>
        /// Baud rate taken from the init parameters and applied to the serial port in
        /// Initialisierung.
        /// </summary>
        private int _baudrate;
        /// <summary>
        /// The three link layers built in Initialisierung are the serial port, the bus protocol on
        /// top of it, and SincCommunication on top of the protocol; Done clears all three.
        /// </summary>
        private BaseCommunication _baseCommunication;
        private GlBusProtocole _protocol;
        private SincCommunication _sincCommunication;
        /// <summary>
        /// Firmware version text in the form major.middle.minor. GetVersion fills it during
        /// Initialisierung, which then splits it to pick the device version.
        /// </summary>
        private string _sincVersion;

        /// <summary>
        /// Liest Familie und Firmwareversion der Messanlage
        /// </summary>
        public bool GetVersion(out byte family, out string version)
        {
            // Familie und Gattung
            family = 0;
            // The out values are preset, so callers see family 0 and an empty version whenever the
            // method returns false.
            version = "";

            // Exception falls die Kommunikation fehlschlägt
            try
            {
                // Needs the _sincCommunication created by Initialisierung; a call before that
                // throws and ends in the catch block below.
                int ret = _sincCommunication.GetVersion(_networkNo, out family, out byte vMajor, out byte vMiddle, out byte vMinor);

                // Return codes 1 and 2 count as communication failures; every other code counts as
                // success and its three version bytes are used.
                switch (ret)
                {
                    case 1: //Timeout
                        Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, 0, Resources.MessanlageSINC_GetVersion_Kommunikationsfehler_beim_Verbindungsaufbau, Resources.MessanlageSINC_GetVersion_Kommunikationsfhl_, Konstanten.tyFehler, Konstanten.btsOk, 0);
                        return false;
                    case 2:
                        Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, 0, Resources.MessanlageSINC_GetVersion_Kommunikationsfehler_beim_Verbindungsaufbau, Resources.MessanlageSINC_GetVersion_Kommunikationsfhl_, Konstanten.tyFehler, Konstanten.btsOk, 0);
                        return false;
                    default:
                        // For example, bytes 2, 0 and 5 give 2.0.5, which Initialisierung maps to
                        // SINC V2.0.
                        version = $"{vMajor}.{vMiddle}.{vMinor}";
                        break;
                }

                return true;
            }
            catch
            {
                // Any exception from the link is reported the same way as a failed reply, so
                // callers only see false plus the recorded error.
                Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, 0, Resources.MessanlageSINC_GetVersion_Kommunikationsfehler_beim_Verbindungsaufbau, Resources.MessanlageSINC_GetVersion_Kommunikationsfhl_, Konstanten.tyFehler, Konstanten.btsOk, 0);
                return false;
            }
        }
        /// <summary>
        /// Reports a message with function id 40 through the six-argument Meldungsfenster, so the
        /// same text is both shown and stored as the last error.
        /// </summary>
        private void Fehler(string fehlertext)
        {
            Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, 40, fehlertext, Konstanten.tyFehler, Konstanten.btsOk, 0);
            return;
        }

        #endregion // IVerbindung

        #region IEigenschaften

        /// <summary>
        /// Eigenschaftvorhanden
        /// </summary>
        public bool Eigenschaftvorhanden(string messanlagename, int eigenschaft, out bool vorhanden)
        {
            // Only property egLeseMesswerteDirekt is reported as present, for every messanlagename.
            vorhanden = eigenschaft == Konstanten.egLeseMesswerteDirekt;
            return true;
        }

        #endregion // IEigenschaften

        #region IInitialisierung

        /// <summary>
        /// Fallback used when no supported name matches. MessanlageversionToMessanlage still
        /// returns false in that case, so Initialisierung stops instead of continuing with this
        /// value.
        /// </summary>
        private const SincVersionen DefaultMessanlage = SincVersionen.Sincv1;

        /// <summary>
        /// Copy of the init parameters taken at the start of Initialisierung; Finalisierung copies
        /// it back into the caller's container.
        /// </summary>
        private DriverContainer _saveInitParameter;

        /// <summary>
        /// LeseInitparameterstruktur
        /// </summary>
        public bool LeseInitparameterstruktur(out Parameterstruktur parameterstruktur)
        {
            // i starts at -1 and each block increments it first, so the eleven blocks fill indices
            // 0 to 10. Adding a block requires enlarging the array on the next line, or the write
            // throws IndexOutOfRangeException.
            int i = -1;
            parameterstruktur = new Parameterstruktur { Bedingungen = "", Elemente = new Strukturelement[11] };

            i++;
            parameterstruktur.Elemente[i].Name = @"Interface";
            parameterstruktur.Elemente[i].Anzeigename = Resources.MessanlageSINC_LeseInitparameterstruktur_Anschluss;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Enum;
            // asSerial is the only choice offered, so the interface always resolves to the serial
            // port.
            parameterstruktur.Elemente[i].Default = "asSerial";
            parameterstruktur.Elemente[i].Elementnamen = @"asSerial";
            parameterstruktur.Elemente[i].Elementanzeigenamen = Resources.MessanlageSINC_LeseInitparameterstruktur_AnschlussItems;
            parameterstruktur.Elemente[i].Section = Resources.Kommunikation;

            i++;
            parameterstruktur.Elemente[i].Name = @"Schnittstelle";
            parameterstruktur.Elemente[i].Anzeigename = Resources.MessanlageSINC_LeseInitparameterstruktur_Schnittstelle;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Integer;
            // Port number 1..256, which Initialisierung turns into a name such as COM3 on Windows.
            parameterstruktur.Elemente[i].Default = "1";
            parameterstruktur.Elemente[i].Minimum = "1";
            parameterstruktur.Elemente[i].Maximum = "256";
            parameterstruktur.Elemente[i].Section = Resources.Kommunikation;
            // Shown only while Interface equals asSerial.
            parameterstruktur.Elemente[i].Visible = "#Interface=\"asSerial\"";

            i++;
            parameterstruktur.Elemente[i].Name = @"Verbindungstyp";
            parameterstruktur.Elemente[i].Anzeigename = Resources.ConnectionType;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Enum;
            parameterstruktur.Elemente[i].Section = Resources.Kommunikation;
            parameterstruktur.Elemente[i].Default = "Bluetooth";
            parameterstruktur.Elemente[i].Elementnamen = "Comport;Bluetooth";
            parameterstruktur.Elemente[i].Elementanzeigenamen = Resources.Comport+";"+Resources.Bluetooth;

            i++;
            parameterstruktur.Elemente[i].Name = @"BluetoothAddresse";
            parameterstruktur.Elemente[i].Anzeigename = Resources.BluetoothAddress;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.String;
            parameterstruktur.Elemente[i].Visible = "";
            parameterstruktur.Elemente[i].Section = Resources.Kommunikation;

            i++;
            parameterstruktur.Elemente[i].Name = @"BluetoothTrommel";
            parameterstruktur.Elemente[i].Anzeigename = Resources.BluetoothTrommel;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.String;
            parameterstruktur.Elemente[i].Visible = "";
            parameterstruktur.Elemente[i].Section = Resources.Kommunikation;

            i++;
            parameterstruktur.Elemente[i].Name = @"Baudrate";
            parameterstruktur.Elemente[i].Anzeigename = Resources.MessanlageSINC_LeseInitparameterstruktur_Baudrate;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Enum;
            // Initialisierung reads the chosen entry as an integer and converts it to the port's
            // unsigned baud rate.
            parameterstruktur.Elemente[i].Default = "38400";
            parameterstruktur.Elemente[i].Elementnamen = @"1200;9600;38400";
            parameterstruktur.Elemente[i].Elementanzeigenamen = @"1200;9600;38400";
            parameterstruktur.Elemente[i].Section = Resources.Kommunikation;
            parameterstruktur.Elemente[i].Visible = "TRUE";

            i++;
            parameterstruktur.Elemente[i].Name = @"NetworkNo";
            parameterstruktur.Elemente[i].Anzeigename = Resources.MessanlageSINC_LeseInitparameterstruktur_NetworkNo;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Integer;
            parameterstruktur.Elemente[i].Default = "1";
            // Bus address 0..255, default 1, stored in _networkNo and passed to the protocol.
            parameterstruktur.Elemente[i].Minimum = "0";
            parameterstruktur.Elemente[i].Maximum = "255";
            parameterstruktur.Elemente[i].Section = Resources.Kommunikation;
            parameterstruktur.Elemente[i].Visible = "TRUE";

            i++;
            parameterstruktur.Elemente[i].Name = @"MovingAverage";
            parameterstruktur.Elemente[i].Anzeigename = Resources.MessanlageSINC_LeseInitparameterstruktur_MovingAverage;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Integer;
            // Window length for the moving average in LeseMesswerte. A value of 1 turns smoothing
            // off, because averaging only runs above 1.
            parameterstruktur.Elemente[i].Default = "20";
            parameterstruktur.Elemente[i].Minimum = "1";
            parameterstruktur.Elemente[i].Maximum = "1000";
            parameterstruktur.Elemente[i].Section = Resources.Kommunikation;
            parameterstruktur.Elemente[i].Visible = "TRUE";

            i++;
            parameterstruktur.Elemente[i].Name = "MagneticDeclinationX";
            parameterstruktur.Elemente[i].Anzeigename = Resources.MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationX;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Float;
            // The three MagneticDeclination values describe the field at the measuring location
            // and are passed to CalculationSINC together in Initialisierung; each allows
            // -1000..1000 with four decimals.
            parameterstruktur.Elemente[i].Default = "20,6541";
            parameterstruktur.Elemente[i].Minimum = "-1000";
            parameterstruktur.Elemente[i].Maximum = "1000";
            parameterstruktur.Elemente[i].Nachkommastellen = "4";
            parameterstruktur.Elemente[i].Section = Resources.MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationAtMeasurementLocation;
            parameterstruktur.Elemente[i].Visible = "TRUE";

            i++;
            parameterstruktur.Elemente[i].Name = "MagneticDeclinationY";
            parameterstruktur.Elemente[i].Anzeigename = Resources.MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationY;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Float;
            parameterstruktur.Elemente[i].Default = "1,1555";
            parameterstruktur.Elemente[i].Minimum = "-1000";
            parameterstruktur.Elemente[i].Maximum = "1000";
            parameterstruktur.Elemente[i].Nachkommastellen = "4";
            parameterstruktur.Elemente[i].Section = Resources.MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationAtMeasurementLocation;
            parameterstruktur.Elemente[i].Visible = "TRUE";

            i++;
            parameterstruktur.Elemente[i].Name = "MagneticDeclinationZ";
            parameterstruktur.Elemente[i].Anzeigename = Resources.MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationZ;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Float;
            parameterstruktur.Elemente[i].Default = "-44,0811";
            parameterstruktur.Elemente[i].Minimum = "-1000";
            parameterstruktur.Elemente[i].Maximum = "1000";
            parameterstruktur.Elemente[i].Nachkommastellen = "4";
            parameterstruktur.Elemente[i].Section = Resources.MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationAtMeasurementLocation;
            parameterstruktur.Elemente[i].Visible = "TRUE";

            return true;
        }

        /// <summary>
        /// Wartenfenster
        /// </summary>
        public bool Wartenfenster(int aktion, string text, double prozent)
        {
            // Forwards to the host callback stored by DLLInit2 and adds this driver's name. Before
            // DLLInit2 the callback is null, so the call throws NullReferenceException.
            return _mywartenfensterCallback(aktion, GleName, text, prozent);
        }
        /// <summary>
        /// Keeps only the latest error: each call overwrites the previous id and text, and
        /// LetzterFehler returns whatever was written last.
        /// </summary>
        private void SetzeFehler(int funktionId, string fehlertext)
        {
            _letzteFunktionId = funktionId;
            _letzterFehlertext = fehlertext;
        }
        /// <summary>
        /// Maps a name such as SINC V1.1 to its version. It returns false together with the default
        /// version when the name is not in UnterstuetzteMessanlagen.
        /// </summary>
        private bool MessanlageversionToMessanlage(string messanlagename, out SincVersionen aktuelleMessanlage)
        {
            // Searches the supported names linearly; the position of the first exact,
            // case-sensitive match becomes the version.
            UnterstuetzteMessanlagen(out var versionen);
            var index = 0;
            var gefunden = false;
            while (!gefunden && (index < versionen.Length))
            {
                gefunden = versionen[index].Name == messanlagename;
                if (!gefunden)
                {
                    index++;
                }
            }
            if (gefunden)
            {
                // The cast relies on SincVersionen numbering matching the array order; for
                // example, SINC V1.1 at index 1 gives (SincVersionen)1.
                aktuelleMessanlage = (SincVersionen)index;
            }
            else
            {
                // The default only ensures the out value is defined; callers act on the false
                // return.
                aktuelleMessanlage = DefaultMessanlage;
            }
            return gefunden;
        }
        /// <summary>
        /// Meldungsfenster
        /// </summary>
        public int Meldungsfenster(MeldungsfensterAktion aktion, int funktionId, string text, int typ, int buttons, int helpCtx)
        {
            // Uses the full text as the short text as well, so the recorded error equals what is
            // shown.
            return Meldungsfenster(aktion, funktionId, text, text, typ, buttons, helpCtx);
        }

        /// <summary>
        /// Meldungsfenster
        /// </summary>
        public int Meldungsfenster(MeldungsfensterAktion aktion, int funktionId, string text, string kurztext, int typ, int buttons, int helpCtx)
        {
            var ret = 0;
            // Anzeigen only shows, Fehlersetzen only records, and AnzeigenFehlersetzen does both.
            if (aktion != MeldungsfensterAktion.Anzeigen)
            {
                SetzeFehler(funktionId, kurztext);
            }
            // Silent mode, set from the Stumm program parameter, suppresses every dialog but still
            // records errors; when no dialog is shown the result stays 0.
            if (!_stumm && (aktion != MeldungsfensterAktion.Fehlersetzen))
            {
                ret = _mymeldungsfensterCallback(GleName, text, typ, buttons, helpCtx);
            }
            return ret;
        }
        string ComPortNameToComNo(string comportName)
        {
            // Keeps only the digit characters, in their order: COM12 gives 12, and COM1x2 also
            // gives 12. A null name throws on Length.
            var digits = "";
            for (int i = 0; i < comportName.Length; i++)
            {
                if (Char.IsDigit(comportName[i]))
                {
                    digits = digits + comportName[i];
                }
            }
            return digits;
        }
        /// <summary>
        /// Tears down the link built by Initialisierung. The upper layers are dropped first, and
        /// then the port is closed by setting Open to false.
        /// </summary>
        public bool Done()
        {
            // Because the teardown is guarded on the port, a second call, or a call after setup
            // failed before the port existed, does nothing.
            if (_baseCommunication != null)
            {
                _sincCommunication = null;
                _protocol = null;
                _baseCommunication.Open = false;
                _baseCommunication = null;
            }
            return true;
        }

        // aktuelle Einstellungen
        private SincVersionen _aktuelleMessanlage;
        /// <summary>
        /// Read from the Stumm program parameter; when true, Meldungsfenster shows no dialogs.
        /// </summary>
        private bool _stumm;
        /// <summary>
        /// Per-index value history for smoothing. A new buffer is created on every Initialisierung,
        /// so earlier history is dropped.
        /// </summary>
        private AverageBuffers _averageBuffers;
        /// <summary>
        /// Moving-average window taken from the MovingAverage parameter.
        /// </summary>
        private int _averageCount;
        private double _magneticDeclinationX;
        private double _magneticDeclinationY;
        private double _magneticDeclinationZ;

        /// <summary>
        /// Connects to the probe. It checks authentication, reads the parameters, opens the port,
        /// builds the protocol and SincCommunication, then checks family and version. Failures
        /// after the link is built call Done and return false. Progress moves through 10, 30, 40,
        /// 45 and 50 percent, and the wait window is hidden in finally.
        /// </summary>
        public bool Initialisierung(DriverContainer initparameter, DriverContainer programmparameter)
        {
            try
            {
                // Opens the wait window with the connecting text at 0 percent, before any other
                // step.
                Wartenfenster(69, Resources.MessanlageSINC_Initialisierung_Verbindung_wird_aufgebaut___, 0.0);
                Wartenfenster(Konstanten.wfProzentSetzen, "", 10.0);
                // Without a matching key from DLLInit2, the connection is refused before any
                // parameter is read.
                if (!_authentification)
                {
                    Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, Resources.MessanlageSINC_Initialisierung_Unbekannter_Fehler_, Resources.MessanlageSINC_Initialisierung_Unbekannter_Fehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
                    return false;
                }
                // Taken before any value is read, so that Finalisierung can restore exactly these
                // values.
                _saveInitParameter = new DriverContainer(initparameter);
                Parameterstruktur ps;
                // The structure supplies defaults and ranges for the typed getters below.
                LeseInitparameterstruktur(out ps);
                var kuerzelIndex = 0;
                _baudrate = initparameter.GetInt32("Baudrate", ps);
                _networkNo = initparameter.GetInt32("NetworkNo", ps);
                _averageBuffers = new AverageBuffers();
                _averageCount = initparameter.GetInt32("MovingAverage", ps);
                _magneticDeclinationX = initparameter.GetDouble("MagneticDeclinationX", ps);
                _magneticDeclinationY = initparameter.GetDouble("MagneticDeclinationY", ps);
                _magneticDeclinationZ = initparameter.GetDouble("MagneticDeclinationZ", ps);
                // Must run before the first LeseMesswerte, because the angle calculation uses
                // these field values.
                _calculationSinc.SetMagnetValuesInLocation(_magneticDeclinationX, _magneticDeclinationY, _magneticDeclinationZ);
                _stumm = programmparameter.GetBoolean("Stumm", false);
                programmparameter.GetInt32("AktionID", 0);
                try
                {
                    IWaitBox waitBox = new DriverWaitBox(Wartenfenster);
                    // kuerzelIndex is set to 0 above, so the serial-port branch is the one that
                    // runs.
                    switch (kuerzelIndex)
                    {
                        case 0: // serial Port
                            initparameter.GetInt32IfExists("Schnittstelle", out var schnittstelle);
                            SerialComPort c = new SerialComPort(waitBox);
                            c.Baudrate = Convert.ToUInt32(_baudrate);
                            // RTS is held disabled and CTS handshaking is off, so data flow
                            // depends on no control lines.
                            c.RTSControl = RTSControl.Disable;
                            c.CTSHandshake = false;

                            // The port name is assigned only on Windows; on other platforms no
                            // name is set here.
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                            {
                                c.ComPortName = $"COM{schnittstelle}";
                            }
                            _baseCommunication = c;
                            Wartenfenster(Konstanten.wfProzentSetzen, "", 30.0);
                            // On failure, ka carries the error text that is shown; on success, ka
                            // is not used.
                            if (!_baseCommunication.OpenCommunication(out var ka))
                            {
                                Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, ka, Resources.MessanlageSINC_GetVersion_Kommunikationsfhl_, Konstanten.tyFehler, Konstanten.btsOk, 0);
                                return false;
                            }
                            Wartenfenster(Konstanten.wfProzentSetzen, "", 40.0);
                            // Master-to-slave mode addressed to _networkNo, so requests go to that
                            // one bus address.
                            _protocol = new GlBusProtocole(_baseCommunication, PribeVia.CommMode.MasterToSlave, _networkNo);
                            break;
                    }
                    // Created with the 1200 ms TimeOut constant; GetVersion and LeseMesswerte use
                    // this object.
                    _sincCommunication = new SincCommunication(_protocol, TimeOut);
                }
                catch (Exception ex)
                {
                    // Exceptions while building the link are shown with their message appended
                    // after the fixed text.
                    Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, Resources.MessanlageSINC_Init_Es_konnte_keine_Verbindung_aufgebaut_werden_ + @" " + ex.Message, Resources.MessanlageSINC_Init_Verbindungsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
                    return false;
                }
                // GetVersion has already reported the error, so only the link is closed here.
                if (!GetVersion(out var family, out _sincVersion))
                {
                    Done();
                    return false;
                }
                Wartenfenster(Konstanten.wfProzentSetzen, "", 45.0);
                // Test ob Familiengattung unterstützt wird
                if (family != 38 && family != 31)
                {
                    // Only families 38 and 31 are accepted. Any other value is inserted into both
                    // texts, and the link is then closed.
                    Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, string.Format(Resources.MessanlageSINC_Initialisierung_Familiengattung__0__wird_vom_Treiber_nicht_unterstützt_, family), string.Format(Resources.MessanlageSINC_Initialisierung_Familie__0__n_unterstützt, family), Konstanten.tyFehler, Konstanten.btsOk, 0);
                    Done();
                    return false;
                }
                Wartenfenster(Konstanten.wfProzentSetzen, "", 50.0);
                // Splitting 2.0.5 gives 2, 0 and 5. Only the first two parts form the name, so the
                // minor part never affects matching.
                var farray = _sincVersion.Split(new[] { '.' });
                // Test ob Messanlagenversion unterstützt wird
                var messanlagename = "SINC V" + farray[0] + "." + farray[1];
                if (!MessanlageversionToMessanlage(messanlagename, out _aktuelleMessanlage))
                {
                    // For example, firmware 1.2.0 gives SINC V1.2, which is not in the supported
                    // list, so the connection is closed.
                    Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, string.Format(Resources.MessanlageSINC_Initialisierung_Die_Version___0___wird_vom_Treiber_nicht_unterstützt_, messanlagename), string.Format(Resources.MessanlageSINC_Initialisierung__0__n_unterstützt, messanlagename), Konstanten.tyFehler, Konstanten.btsOk, 0);
                    Done();
                    return false;
                }
                // On success the port stays open and the device version stays in
                // _aktuelleMessanlage for AktuelleMessanlagename.
                return true;
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are reported as a communication error with their message,
                // and then fall through to the final return false.
                Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, Resources.MessanlageSINC_Initialisierung_Kommunikationsfehler + @": " + ex.Message, Resources.MessanlageSINC_Initialisierung_Kommunikationsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
            }
            finally
            {
                // Runs on every return path, including the early returns, and hides the wait
                // window.
                Wartenfenster(Konstanten.wfVerbergen, "", 100.0);
            }
            return false;
        }

        /// <summary>
        /// AktuelleMessanlagename
        /// </summary>
        public bool AktuelleMessanlagename(out string messanlagename)
        {
            // Meaningful only after Initialisierung has set _aktuelleMessanlage. Before that the
            // field holds its zero value, and the first supported name is returned.
            messanlagename = GetAktMessanlagename();
            return true;
        }

        /// <summary>
        /// Finalisierung
        /// </summary>
        public bool Finalisierung(DriverContainer initparameter)
        {
            // Keine Änderungen an den Parametern
            try
            {
                // Overwrites the caller's container with the copy taken in Initialisierung, so any
                // change made since then is undone.
                DriverContainer.DeepCopy(_saveInitParameter, initparameter);
                // Closing happens after the copy, and is skipped if the copy throws.
                Done();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Indexes the supported list by the current version, relying on the same ordering as
        /// MessanlageversionToMessanlage.
        /// </summary>
        private string GetAktMessanlagename()
        {
            UnterstuetzteMessanlagen(out var versionen);
            return versionen[(int)_aktuelleMessanlage].Name;
        }


        /// <summary>
        /// DLLInit1
        /// </summary>
        public bool DLLInit1(int programID, out long cryptNo)
        {
            // The number is stored for DLLInit2, which checks the host's key against a coding of
            // it.
            cryptNo = DriversHelp.GetCryptNo();
            _cryptNo = cryptNo;
            // Accepts program ids 0 to 3, with 0, 2 and 3 handled directly and 1 through the
            // default comparison; every other id gives false.
            switch (programID)
            {
                case 0:
                case 2:
                case 3:
                    return true;

                default:
                    return programID == 1;
            }
        }
        /// <summary>
        /// Number handed out by DLLInit1 and needed by DLLInit2.
        /// </summary>
        private long _cryptNo;
        /// <summary>
        /// Set by DLLInit2; Initialisierung refuses to connect while it is false.
        /// </summary>
        private bool _authentification;

        /// <summary>
        /// DLLInit2
        /// </summary>
        public bool DLLInit2(string treiberverzeichnis, string treiberdatenverzeichnis, bool debugtreiber, WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback, long key)
        {
            // The callbacks must be stored before Initialisierung, whose first step calls
            // Wartenfenster.
            _mywartenfensterCallback = wartenfensterCallback;
            _mymeldungsfensterCallback = meldungsfensterCallback;
            // Only the key derived from the number issued by DLLInit1 passes, so DLLInit1 must run
            // first. The callbacks are stored even when the key does not match.
            _authentification = key == DriversHelp.KeyCoding(_cryptNo);

            return _authentification;
        }

        #endregion // IInitialisierung

        #region IFehler

        /// <summary>
        /// Host callbacks from DLLInit2, used by Meldungsfenster and Wartenfenster.
        /// </summary>
        private MeldungsfensterCallback _mymeldungsfensterCallback;
        private WartenfensterCallback _mywartenfensterCallback;
        /// <summary>
        /// Last error id and text, written by SetzeFehler and read by LetzterFehler.
        /// </summary>
        private int _letzteFunktionId;
        private string _letzterFehlertext;

        /// <summary>
        /// LetzterFehler
        /// </summary>
        public bool LetzterFehler(out int funktionID, out string fehlertext)
        {
            // An empty or null text means there is no error, whatever id is stored.
            var ret = !string.IsNullOrEmpty(_letzterFehlertext);
            if (ret)
            {
                funktionID = _letzteFunktionId;
                fehlertext = _letzterFehlertext;
                return ret;
            }
            funktionID = 0;
            fehlertext = "";
            return ret;
        }

        /// <summary>
        /// LoescheFehler
        /// </summary>
        /// <returns></returns>
        public bool LoescheFehler()
        {
            // Only the text is cleared. The id stays, but it is no longer returned, because
            // LetzterFehler checks the text.
            _letzterFehlertext = "";
            return true;
        }

        #endregion // IFehler

        #region ISprachen
       
        /// <summary>
        /// ISprachen UnterstuetzteSprachen
        /// </summary>
        public bool UnterstuetzteSprachen(out uint[] sprachen)
        {
            sprachen = new uint[2];
            sprachen[0] = 7; // Englisch
            sprachen[1] = 9; // Deutsch
            return true;
        }

        /// <summary>
        /// setzt Sprache
        /// </summary>
        public bool SetzeSprache(uint sprache)
        {
            // Every language id is accepted and no state changes.
            return true;
        }

        #endregion // ISprachen

        #region ISonde
        /// <summary>
        /// Number of channels reported by LeseInfos; it is also the Messkanal number of the last
        /// channel, U.
        /// </summary>
        private const int NumberOfSincChannels = 17;

        private void FillKanalInfo(out Kanalinfo kanalInfo, string kennung)
        {
            // Defaults are set first, and each case only overrides what differs. An unknown
            // identifier keeps them, gets Kategorie KTUnbekannterLiniensensor and has no range set. The caller
            // overwrites Messkanal afterwards.
            kanalInfo = new Kanalinfo();
            kanalInfo.Messkanal = 1;
            kanalInfo.Offset = 0.0;
            // -1 leaves the display decimals unset for an unknown identifier; every known
            // identifier sets its own value.
            kanalInfo.AnzeigeNachkommastellen = -1;
            kanalInfo.AnzeigeOffset = 0.0;
            kanalInfo.AnzeigeFaktor = 1;
            kanalInfo.Orientierung = Orientierung.VertikalOderHorizontal;
            kanalInfo.Kennung = kennung;
            kanalInfo.AnzeigeName = kennung;
            switch (kennung)
            {
                case "aX":
                    kanalInfo.Kategorie = Konstanten.KTaX;
                    kanalInfo.Minimum = -100.0;
                    kanalInfo.Maximum = 100.0;
                    kanalInfo.Nachkommastellen = 1;
                    kanalInfo.Faktor = 1.0;
                    kanalInfo.Einheit = @"mm/m";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"mm/m";
                    break;
                case "aY":
                    kanalInfo.Kategorie = Konstanten.KTaY;
                    kanalInfo.Minimum = -100.0;
                    kanalInfo.Maximum = 100.0;
                    kanalInfo.Nachkommastellen = 1;
                    kanalInfo.Faktor = 1.0;
                    kanalInfo.Einheit = @"mm/m";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"mm/m";
                    break;
                case "aZ":
                    kanalInfo.Kategorie = Konstanten.KTaZ;
                    kanalInfo.Minimum = -100.0;
                    kanalInfo.Maximum = 100.0;
                    kanalInfo.Nachkommastellen = 1;
                    kanalInfo.Faktor = 1;
                    kanalInfo.Einheit = @"mm/m";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"mm/m";
                    break;
                case "mX":
                    kanalInfo.Kategorie = Konstanten.KTmX;
                    kanalInfo.Minimum = -1000.0;
                    kanalInfo.Maximum = 1000.0;
                    kanalInfo.Nachkommastellen = 1;
                    kanalInfo.Faktor = 1;
                    kanalInfo.Einheit = @"µT";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"µT";
                    break;
                case "mY":
                    kanalInfo.Kategorie = Konstanten.KTmY;
                    kanalInfo.Minimum = -1000.0;
                    kanalInfo.Maximum = 1000.0;
                    kanalInfo.Nachkommastellen = 1;
                    kanalInfo.Faktor = 1.0;
                    kanalInfo.Einheit = @"µT";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"µT";
                    break;
                case "mZ":
                    kanalInfo.Kategorie = Konstanten.KTmZ;
                    kanalInfo.Minimum = -1000.0;
                    kanalInfo.Maximum = 1000.0;
                    kanalInfo.Nachkommastellen = 1;
                    kanalInfo.Faktor = 1.0;
                    kanalInfo.Einheit = @"µT";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"µT";
                    break;
                case "Az":
                    kanalInfo.Kategorie = Konstanten.KTAz;
                    kanalInfo.Minimum = -180;
                    kanalInfo.Maximum = 180;
                    kanalInfo.Nachkommastellen = 1;
                    kanalInfo.Faktor = 1.0;
                    kanalInfo.Einheit = @"Grad";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"°";
                    break;
                case "El":
                    kanalInfo.Kategorie = Konstanten.KTEl;
                    kanalInfo.Minimum = -180;
                    kanalInfo.Maximum = 180;
                    kanalInfo.Nachkommastellen = 1;
                    kanalInfo.Faktor = 1.0;
                    kanalInfo.Einheit = @"Grad";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"°";
                    break;
                case "Ro":
                    kanalInfo.Kategorie = Konstanten.KTRo;
                    kanalInfo.Minimum = -180;
                    kanalInfo.Maximum = 180;
                    kanalInfo.Nachkommastellen = 1;
                    kanalInfo.Faktor = 1.0;
                    kanalInfo.Einheit = @"Grad";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"°";
                    break;
                case "A":
                    kanalInfo.Kategorie = Konstanten.KTA;
                    kanalInfo.Minimum = -1.0;
                    kanalInfo.Maximum = 1.0;
                    kanalInfo.Nachkommastellen = 4;
                    kanalInfo.Faktor = 1;
                    kanalInfo.Einheit = @"sin";
                    kanalInfo.AnzeigeNachkommastellen = 0;
                    // A, B and H are in sin with four decimals and are shown multiplied by 10000
                    // with no decimals, so 0.0123 is displayed as 123.
                    kanalInfo.AnzeigeFaktor = 10000;
                    kanalInfo.AnzeigeEinheit = @"1/10";
                    break;
                case "B":
                    kanalInfo.Kategorie = Konstanten.KTB;
                    kanalInfo.Minimum = -1.0;
                    kanalInfo.Maximum = 1.0;
                    kanalInfo.Nachkommastellen = 4;
                    kanalInfo.Faktor = 1.0;
                    kanalInfo.Einheit = @"sin";
                    kanalInfo.AnzeigeNachkommastellen = 0;
                    kanalInfo.AnzeigeFaktor = 10000;
                    kanalInfo.AnzeigeEinheit = @"1/10";
                    break;
                case "H":
                    kanalInfo.Kategorie = Konstanten.KTH;
                    kanalInfo.Minimum = -1.0;
                    kanalInfo.Maximum = 1.0;
                    kanalInfo.Nachkommastellen = 4;
                    kanalInfo.Faktor = 1.0;
                    kanalInfo.Einheit = @"sin";
                    kanalInfo.AnzeigeNachkommastellen = 0;
                    kanalInfo.AnzeigeFaktor = 10000;
                    kanalInfo.AnzeigeEinheit = @"1/10";
                    break;
                case "T":
                    kanalInfo.Kategorie = Konstanten.KTT;
                    kanalInfo.Minimum = -50.0;
                    kanalInfo.Maximum = 100.0;
                    kanalInfo.Nachkommastellen = 1;
                    // T is the only channel with a Faktor other than 1.
                    kanalInfo.Faktor = 0.1;
                    kanalInfo.Einheit = @"°C";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"°C";
                    break;
                case "D":
                    kanalInfo.Kategorie = Konstanten.KTD;
                    kanalInfo.Minimum = 0.0;
                    // D spans 0..360 because LeseMesswerte wraps negative values by adding 360.
                    kanalInfo.Maximum = 360.0;
                    kanalInfo.Nachkommastellen = 1;
                    kanalInfo.Faktor = 1.0;
                    kanalInfo.Einheit = @"Grad";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"°";
                    break;
                case "I":
                    kanalInfo.Kategorie = Konstanten.KTI;
                    kanalInfo.Minimum = -90.0;
                    kanalInfo.Maximum = 90.0;
                    kanalInfo.Nachkommastellen = 1;
                    kanalInfo.Faktor = 1.0;
                    kanalInfo.Einheit = @"Grad";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"°";
                    break;
                case "Q":
                    kanalInfo.Kategorie = Konstanten.KTQ;
                    kanalInfo.Minimum = 0;
                    kanalInfo.Maximum = 100;
                    kanalInfo.Nachkommastellen = 0;
                    kanalInfo.Faktor = 1.0;
                    kanalInfo.Einheit = @"%";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"%";
                    break;
                case "U":
                    kanalInfo.Kategorie = Konstanten.KTU;
                    kanalInfo.Minimum = -100;
                    kanalInfo.Maximum = 100;
                    kanalInfo.Nachkommastellen = 1;
                    kanalInfo.Faktor = 1.0;
                    kanalInfo.Einheit = @"V";
                    kanalInfo.AnzeigeNachkommastellen = 1;
                    kanalInfo.AnzeigeFaktor = 1;
                    kanalInfo.AnzeigeEinheit = @"V";
                    break;
                default:
                    kanalInfo.Kategorie = Konstanten.KTUnbekannterLiniensensor;
                    break;
            }
        }

        /// <summary>
        /// LeseInfos
        /// </summary>
        public bool LeseInfos(out Sondeninfo sondeninfo, out Kanalinfo[] kanalinfos)
        {
            // The probe flags allow a 180-degree turn vertically and a connector-vertical turn
            // horizontally; the default turn types below follow from them.
            sondeninfo = new Sondeninfo
            {
                Orientierung = Orientierung.VertikalOderHorizontal,
                VertUmschlag180Grad = true,
                HorizUmschlag180Grad = false,
                HorizUmschlagAnschlussvert = true,
                HorizUmschlag90Gradlinks = false,
            };
            // Orientierung is always VertikalOderHorizontal here, so the default orientation is
            // always Vertikal.
            sondeninfo.DefaultOrientierung = (sondeninfo.Orientierung == Orientierung.VertikalOderHorizontal) ? Orientierung.Vertikal : sondeninfo.Orientierung;
            sondeninfo.DefaultSchrittlaenge = 0.5;
            sondeninfo.DefaultHorizMessfolge = MPMessfolge.mf01u01;
            sondeninfo.DefaultVertMessfolge = MPMessfolge.mf10u10;
            // With the flags set above, the horizontal default is usAnschlussvert and the vertical
            // default is us180Grad.
            sondeninfo.DefaultHorizUmschlagtyp = sondeninfo.HorizUmschlagAnschlussvert ? MPUmschlagtyp.usAnschlussvert : MPUmschlagtyp.usKeiner;
            sondeninfo.DefaultVertUmschlagtyp = sondeninfo.VertUmschlag180Grad ? MPUmschlagtyp.us180Grad : MPUmschlagtyp.usKeiner;

            // Seventeen entries, one per SincMesskanaele value, filled in enum order so that entry
            // k holds Messkanal k+1.
            kanalinfos = new Kanalinfo[NumberOfSincChannels];
            var kanalIndex = 0;
            //a_X
            FillKanalInfo(out var kanalInfo, "aX");
            // FillKanalInfo sets Messkanal to 1, and each entry overwrites it with its own channel
            // number.
            kanalInfo.Messkanal = 1;
            kanalinfos[kanalIndex++] = kanalInfo;
            //a_Y
            FillKanalInfo(out var kanalInfo_2, "aY");
            kanalInfo_2.Messkanal = 2;
            kanalinfos[kanalIndex++] = kanalInfo_2;
            // a_Z
            FillKanalInfo(out var kanalInfo_3, "aZ");
            kanalInfo_3.Messkanal = 3;
            kanalinfos[kanalIndex++] = kanalInfo_3;
            // m_X
            FillKanalInfo(out var kanalInfo_4, "mX");
            kanalInfo_4.Messkanal = 4;
            kanalinfos[kanalIndex++] = kanalInfo_4;
            // m_Y
            FillKanalInfo(out var kanalInfo_5, "mY");
            kanalInfo_5.Messkanal = 5;
            kanalinfos[kanalIndex++] = kanalInfo_5;
            // m_Z
            FillKanalInfo(out var kanalInfo_6, "mZ");
            kanalInfo_6.Messkanal = 6;
            kanalinfos[kanalIndex++] = kanalInfo_6;
            // Q
            FillKanalInfo(out var kanalInfo_7, "Q");
            kanalInfo_7.Messkanal = 7;
            kanalinfos[kanalIndex++] = kanalInfo_7;
            // Az
            FillKanalInfo(out var kanalInfo_8, "Az");
            kanalInfo_8.Messkanal = 8;
            kanalinfos[kanalIndex++] = kanalInfo_8;
            // El
            FillKanalInfo(out var kanalInfo_9, "El");
            kanalInfo_9.Messkanal = 9;
            kanalinfos[kanalIndex++] = kanalInfo_9;
            // Ro
            FillKanalInfo(out var kanalInfo_10, "Ro");
            kanalInfo_10.Messkanal = 10;
            kanalinfos[kanalIndex++] = kanalInfo_10;
            // A
            FillKanalInfo(out var kanalInfo_11, "A");
            kanalInfo_11.Messkanal = 11;
            kanalinfos[kanalIndex++] = kanalInfo_11;
            // B
            FillKanalInfo(out var kanalInfo_12, "B");
            kanalInfo_12.Messkanal = 12;
            kanalinfos[kanalIndex++] = kanalInfo_12;
            // H
            FillKanalInfo(out var kanalInfo_13, "H");
            kanalInfo_13.Messkanal = 13;
            kanalinfos[kanalIndex++] = kanalInfo_13;
            // T
            FillKanalInfo(out var kanalInfo_14, "T");
            // T is the identifier for SincMesskanaele.Temperature, channel 14.
            kanalInfo_14.Messkanal = 14;
            kanalinfos[kanalIndex++] = kanalInfo_14;
            // D
            FillKanalInfo(out var kanalInfo_15, "D");
            kanalInfo_15.Messkanal = 15;
            kanalinfos[kanalIndex++] = kanalInfo_15;
            // I
            FillKanalInfo(out var kanalInfo_16, "I");
            kanalInfo_16.Messkanal = 16;
            kanalinfos[kanalIndex++] = kanalInfo_16;
            // U_Autarkie
            FillKanalInfo(out var kanalInfo_17, "U");
            // NumberOfSincChannels equals 17, the value of SincMesskanaele.U.
            kanalInfo_17.Messkanal = NumberOfSincChannels;
            kanalinfos[kanalIndex++] = kanalInfo_17;
            return true;
        }

        /// <summary>
        /// LeseSteuerelemente
        /// </summary>
        public bool LeseSteuerelemente(out Steuerelement[] steuerelemente)
        {
            // There are no control elements: the out array is null while the call still reports
            // success.
            steuerelemente = null;
            return true;
        }

        /// <summary>
        /// SteuerelementAusfuehren
        /// </summary>
        public bool SteuerelementAusfuehren(int steuerelementId, string data)
        {
            // No control element can be executed; the call always reports failure.
            return false;
        }

        /// <summary>
        /// Befehl
        /// </summary>
        public bool Befehl(int busadresse, int befehl, ref int paramInt1, ref int paramInt2, ref double paramDouble, ref string paramStr)
        {
            // No bus command is handled, and the ref arguments are left as they are.
            return false;
        }
        private readonly Hashtable _content = new Hashtable();
        /// <summary>
        /// The value 255 is passed unchanged on every read; no code in this class changes it.
        /// </summary>
        private int _channelMask = 255;
        /// <summary>
        /// A single record is reused for every value, and each varying field is rewritten before
        /// every callback.
        /// </summary>
        private MesswertRec _messwertRec;

        /// <summary>
        /// LeseMesswerte
        /// </summary>
        public bool LeseMesswerte(int[] messkanaele, DriverContainer parameter, CallbackMesswerte callbackMv, CallbackMeldungen callbackMsg)
        {
            // Needs a successful Initialisierung, because _sincCommunication is null before it.
            // The code below reads indices 0 to 7, so a reply with fewer than eight values throws
            // IndexOutOfRangeException.
            _sincCommunication.LeseMesswerte(_networkNo, _channelMask,out float[] rawValues, out bool[] statusBits);
            // A null array counts as a failed read, and no callback is made.
            if (rawValues == null)
            {
                return false;
            }
            // Averageing
            if (_averageCount > 1)
            {
                // Each raw index has its own history. The smoothed value replaces the raw one
                // before any angle is derived, so every channel, temperature and voltage included,
                // reports smoothed data.
                for (int i = 0; i < rawValues.Length; i++)
                {
                    // new value
                    _averageBuffers.NewValue(i, _averageCount, rawValues[i]);
                    // smoothing
                    rawValues[i] = (float)_averageBuffers.SmoothingValue(i, _averageCount, SmoothingType.FilterAverageVariance, 0.7);
                }
            }
            // Only the three acceleration values (indices 0..2) and the three magnetic values
            // (4..6) feed the angles; index 3 is skipped. The results are in radians and are
            // computed once per call, whichever channels are requested.
            _calculationSinc.RawValuesToEulerAngles(rawValues[0], rawValues[1], rawValues[2], rawValues[4], rawValues[5], rawValues[6],
                out double elevation, out double roll, out double azimuth, out double q_badness, out double apparentInclination, out double apparentAzimuth);
            for (var i = 0; i < messkanaele.Length; i++)
            {
                var messKanalNummer = messkanaele[i];
                // -1 ends the list of requested channels.
                if (messKanalNummer == -1) break;

                // Each record gets its own timestamp, so the channels of one call differ by the 5
                // ms pauses below.
                _messwertRec.Messzeit = DateTime.Now;
                _messwertRec.Kategorie = 0;
                _messwertRec.Messkanal = messKanalNummer;
                // Channel numbers outside 1..17 reach the default case and report 0 with no unit.
                switch ((SincMesskanaele)messKanalNummer)
                {
                    case SincMesskanaele.aXRaw:
                        // Acceleration channels pass the smoothed raw value unchanged.
                        _messwertRec.Messwert = rawValues[0];
                        _messwertRec.Einheit = @"mm/m";
                        break;
                    case SincMesskanaele.aYRaw:
                        _messwertRec.Messwert = rawValues[1];
                        _messwertRec.Einheit = @"mm/m";
                        break;
                    case SincMesskanaele.aZRaw:
                        _messwertRec.Messwert = rawValues[2];
                        _messwertRec.Einheit = @"mm/m";
                        break;
                    case SincMesskanaele.mXRaw:
                        // The magnetic channels read indices 4 to 6, one above their channel
                        // numbers, because index 3 holds the temperature.
                        _messwertRec.Messwert = rawValues[4];
                        _messwertRec.Einheit = @"µT";
                        break;
                    case SincMesskanaele.mYRaw:
                        _messwertRec.Messwert = rawValues[5];
                        _messwertRec.Einheit = @"µT";
                        break;
                    case SincMesskanaele.mZRaw:
                        _messwertRec.Messwert = rawValues[6];
                        _messwertRec.Einheit = @"µT";
                        break;
                    case SincMesskanaele.Q:
                        // Negative quality values are reported as 0; for example, -0.2 gives 0.0,
                        // while 3.5 passes unchanged.
                        if (q_badness < 0)
                        {
                            _messwertRec.Messwert = 0.0;
                        }
                        else
                        {
                            _messwertRec.Messwert = q_badness;
                        }
                        _messwertRec.Einheit = @"%";
                        break;
                    case SincMesskanaele.Azimuth:
                        // Converts radians to degrees; for example, 1.5708 rad gives about 90.0.
                        _messwertRec.Messwert = azimuth * 180.0 / Math.PI;
                        _messwertRec.Einheit = @"Grad";
                        break;
                    case SincMesskanaele.Elevation:
                        _messwertRec.Messwert = elevation * 180.0 / Math.PI;
                        _messwertRec.Einheit = @"Grad";
                        break;
                    case SincMesskanaele.Roll:
                        _messwertRec.Messwert = roll * 180.0 / Math.PI;
                        _messwertRec.Einheit = @"Grad";
                        break;

                    // berechnete Werte
                    case SincMesskanaele.A:
                    case SincMesskanaele.B:
                    case SincMesskanaele.D:
                        // The second angle argument is always 0 here, and the first is the
                        // apparent azimuth from the Euler step.
                        double inlinox = 0;
                        // A and B share one CalcVerticalInclino call, and the inner switch picks
                        // the matching result.
                        _calculationSinc.CalcVerticalInclino(rawValues[0], rawValues[1], rawValues[2],
                            apparentAzimuth, inlinox,
                            out double parallel, out double azymuth);
                        switch ((SincMesskanaele)messKanalNummer)
                        {
                            case SincMesskanaele.A:
                                // Divided by 1000 to give sin; for example, 12.3 becomes 0.0123,
                                // which the channel info displays as 123.
                                _messwertRec.Messwert = parallel / 1000.0;
                                _messwertRec.Einheit = @"sin";
                                break;
                            case SincMesskanaele.B:
                                _messwertRec.Messwert = azymuth / 1000.0;
                                _messwertRec.Einheit = @"sin";
                                break;
                            case SincMesskanaele.D:
                                // Wrapped into 0..360; for example, -0.5236 rad gives -30.0, which
                                // becomes 330.0.
                                _messwertRec.Messwert = apparentAzimuth * 180.0 / Math.PI;
                                if (_messwertRec.Messwert < 0.0)
                                {
                                    _messwertRec.Messwert = _messwertRec.Messwert + 360.0;
                                }
                                _messwertRec.Einheit = @"Grad";
                                break;
                        }
                        break;
                    case SincMesskanaele.H:
                        // H uses only the acceleration values; for example, a transverse value of
                        // 250 gives 0.25 sin.
                        _calculationSinc.CalcHorizontalInclino(rawValues[0], rawValues[1], rawValues[2], out double transverse);
                        _messwertRec.Messwert = transverse / 1000.0;
                        _messwertRec.Einheit = @"sin";
                        break;
                    case SincMesskanaele.Temperature:
                        // Index 3 is taken as it is, after smoothing.
                        _messwertRec.Messwert = rawValues[3];
                        _messwertRec.Einheit = @"°C";
                        break;
                    case SincMesskanaele.I:
                        // The apparent inclination from the Euler step, in degrees; for example,
                        // 0.7854 rad gives about 45.0.
                        _messwertRec.Messwert = apparentInclination * 180.0 / Math.PI;
                        _messwertRec.Einheit = @"Grad";
                        break;

                    // Autarkiespannung
                    case SincMesskanaele.U:
                        // Index 7 is the last raw value used and carries the voltage.
                        _messwertRec.Messwert = rawValues[7];
                        _messwertRec.Einheit = @"V";
                        break;

                    default:
                        _messwertRec.Messwert = 0;
                        _messwertRec.Einheit = "";
                        break;
                }
                // No error class and no raw value are attached, and every record is marked with
                // the RS485 input type from Konstanten.
                _messwertRec.Fehlerklasse = 0;
                _messwertRec.Urwertformat = MRecUrwertformat.Single;
                _messwertRec.Urwert = 0;
                _messwertRec.UrwertEingangstyp = Konstanten.etRS485PribeVia;
                // A 5 ms pause before each callback, so requesting all 17 channels adds about 85
                // ms per call.
                System.Threading.Thread.Sleep(5);
                callbackMv(_messwertRec, true);
            }
            // Reports success even when no channel was requested or the list started with -1.
            return true;
        }

        #endregion // ISonde

        #region IMesswerte

        #endregion // IMesswerte

        #region IParameters

        /// <summary>
        /// Returns false without using its arguments; the parameter operations down to
        /// TesteParameter all report failure in the same way.
        /// </summary>
        public bool SchreibeParameter(string Arrayname, string Index, DriverContainer parameter)
        {
            return false;
        }

        public bool LoescheParameter(string Arrayname, string Index)
        {
            return false;
        }

        public bool LeseParameterindizes(string Arrayname, out string Parameterindizes)
        {
            // The out string is set to null because the call fails.
            Parameterindizes = null;
            return false;
        }

        public bool LeseParameter(string Arrayname, string Index, DriverContainer parameter)
        {
            return false;
        }

        public bool KopiereParameter(string Arrayname, string Quellindex, string Zielindizes)
        {
            return false;
        }

        public bool TesteParameter(string messanlagename, string arrayname, string index, DriverContainer parameter,
            out bool testergebnis, out string fehlerParameter)
        {
            // Both out values are set to failure values before returning false.
            testergebnis = false;
            fehlerParameter = null;
            return false;
        }

        /// <summary>
        /// Array names used by the parameter methods: MeasuringPoints is the one array offered, and
        /// Direktmessung is the one name LeseParameterstruktur accepts.
        /// </summary>
        private const string MeasuringPoints = "MeasuringPoints";
        private const string Direktmessung = "Direktmessung";

        public bool LeseParameterarrays(string messanlagename, out Parameterarray[] parameterarrays)
        {
            // Offers one array of measuring points with static integer indices 1 to 64, whose
            // defaults cover the whole range.
            parameterarrays = new Parameterarray[1];
            var index = 0;
            parameterarrays[index].Name = MeasuringPoints;
            parameterarrays[index].Anzeigename = @"Messstellen";
            parameterarrays[index].Indexname = "MeasuringPointsNo";
            parameterarrays[index].Indexanzeigename = @"Messstellennr.";
            parameterarrays[index].Indextyp = ParameterIndextyp.IntegerStatisch;
            parameterarrays[index].Minimum = 1;
            parameterarrays[index].Maximum = 64;
            parameterarrays[index].Minimumdefault = 1;
            parameterarrays[index].Maximumdefault = 64;
            parameterarrays[index].Messstellenarray = true;
            return true;
        }

        public bool LeseParameterstruktur(string messanlagename, string arrayname, out Parameterstruktur parameterstruktur)
        {
            parameterstruktur = new Parameterstruktur
            {
                Bedingungen = "",
            };
            // Direktmessung yields an empty element list; any other name, MeasuringPoints
            // included, fails.
            if (arrayname == Direktmessung)
            {
                parameterstruktur.Elemente = new Strukturelement[0];
                return true;
            }
            return false;
        }

        #endregion // IParameters


#region IDisposable

        /// <summary>
        /// Implement IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios. 
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// If disposing equals false, the method has been called by the
        /// runtime from inside the finalizer and you should not reference
        /// other objects. Only unmanaged resources can be disposed.
        /// </summary>
        protected virtual void Dispose(
            // ReSharper disable once InconsistentNaming
            bool disposing)
        {
            // Only the reference to SincCommunication is dropped; the port is closed by Done,
            // which Finalisierung calls.
            if (disposing)
            {
                _sincCommunication = null;
            }
        }

#endregion // IDisposable
    }
}
