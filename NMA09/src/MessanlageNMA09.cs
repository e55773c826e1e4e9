/*
 * Connects the host measuring program to an NMA9 device over a serial or USB-serial port and
 * exposes the device through the host's driver interfaces. The host first calls DLLInit1 and then
 * DLLInit2, which check the key and store the wait-box and message-box callbacks. Initialisierung
 * then reads the connection parameters, opens or borrows the port, layers the bus protocol over
 * it, and checks the device family and version. LeseMessprojekte reads the device's file headers
 * into the _content table, keyed by name, and returns them as project entries. SetzeMessprojekt
 * picks one entry by name, and LeseMesswerte streams its values, plus those of any merged
 * follow-on headers, to the host callback. Errors pass through Meldungsfenster, which records the
 * last error for LetzterFehler and shows a box unless Stumm is set; Finalisierung closes the
 * connection.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using SELDANOR.Drivers;
using SELDANOR.SerialCommunication;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using PribeVia;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Security.Principal;

namespace NMA09
{
    /// <summary>
    /// One instance serves one device connection. The port, protocol and communication objects
    /// built in Init live in fields until Done clears them. The header table filled by
    /// LeseMessprojekte stays valid for later LeseMesswerte calls on the same instance.
    /// </summary>
    public class MessanlageNMA09 : IVersion, IMessanlagen, IVerbindung, IEigenschaften, IInitialisierung, IFehler, IMesswertspeicher, IMenue, IMessprojekte, ISprachen
    {
        #region Properties, Fields

        /// <summary>
        /// Container built from the init parameters in Initialisierung before any value is read
        /// from them. Finalisierung passes it to DriverContainer.DeepCopy together with the
        /// caller's container.
        /// </summary>
        private DriverContainer _saveInitParameter;

        /// <summary>
        /// Selected device version. Initialisierung overwrites it from the version the device
        /// reports, and GetAktMessanlagename uses its numeric value as an index into the
        /// UnterstuetzteMessanlagen array.
        /// </summary>
        private NMA9Versionen _aktuelleMessanlage = NMA9Versionen.V3_0;

        /// <summary>
        /// Chooses what Meldungsfenster does: AnzeigenFehlersetzen records the error and shows the
        /// box, Anzeigen only shows it, and Fehlersetzen only records it.
        /// </summary>
        public enum MeldungsfensterAktion
        {
            AnzeigenFehlersetzen = 0,
            Anzeigen = 1,
            Fehlersetzen = 2
        }

        /// <summary>
        /// Name des Treibers im Programm
        /// </summary>
        private const string GLEName = "NMA 9";

        /// <summary>
        /// Id für Aktion "Statuslesen"
        /// </summary>
        private const int CMA_akStatuslesen = 10;

        /// <summary>
        /// Antwortzeit PribeVia
        /// </summary>
        private const int TimeOut = 1000;

        /// <summary>
        /// vorgegebene Messanlageversion(e), kann mit Sondenlyseabfragung überschrieben werden
        /// </summary>
        private const NMA9Versionen DefaultMessanlage = NMA9Versionen.V3_0;

        private const string cMeasuringPoints = "MeasuringPoints";
        private const string cDirektmessung = "Direktmessung";

        /// <summary>
        /// delegate, um im Treiber eine Messagebox anzuzeigen (von aussen übergeben)
        /// </summary>
        private MeldungsfensterCallback _mymeldungsfensterCallback;

        /// <summary>
        /// delegate, um im Treiber eine Warte-Anzeige anzeigen (von aussen übergeben)
        /// </summary>
        private WartenfensterCallback _mywartenfensterCallback;

        /// <summary>
        /// Id der Funktion, in der der letzte Fehler (LetzterFehler) aufgetreten ist
        /// </summary>
        private int _letzteFunktionId;

        /// <summary>
        /// Text des letzten Fehlers (LetzterFehler)
        /// </summary>
        private string _letzterFehlertext;

        /// <summary>
        /// Treiber- und Programmverzeichnis (von aussen übergeben)
        /// </summary>
        private string _treiberdatenverzeichnis;

        /// <summary>
        /// hervorgehende Fehlermeldungen unterdrücken
        /// </summary>
        private bool _stumm;

        /// <summary>
        /// übergebener Schlüssel, wird zum Prüfen benötigt (von aussen übergeben)
        /// </summary>
        private long _cryptNo;

        /// <summary>
        /// Schlüssel ist korrekt
        /// </summary>
        private bool _authentification;

        /// <summary>
        /// Verbindungsparamter
        /// </summary>
        private Interface _interface;

        /// <summary>
        /// COM port number that Init uses to build the port name. It is read from the InterfaceNo
        /// parameter and, for USB, replaced by the number AutoDetectUSBComNr finds.
        /// </summary>
        private int _interfaceNo;
        /// <summary>
        /// Baud rate from the Baudrate parameter. Init converts it to unsigned, so a negative value
        /// throws there and ends in the Init connection error.
        /// </summary>
        private int _baudrate;

        /// <summary>
        /// Bus network number passed to the protocol and to every device call; Initialisierung sets
        /// it to 0 before Init builds the protocol.
        /// </summary>
        public int NetworkNo;

        /// <summary>
        /// PribeVia
        /// </summary>
        private PribeVia.GlBusProtocole _protocol;

        /// <summary>
        /// Kommunikationsklasse NMA09
        /// </summary>
        private NMA09Communication _NMA09Communication;

        /// <summary>
        /// Version des Messregler NMA09 zurück
        /// </summary>
        private string _NMA09Version;

        /// <summary>
        /// derzeitiger Projektname
        /// </summary>
        private string _aktProjektName;

        /// <summary>
        /// derzeitiger Messpegelname
        /// </summary>
        private string _aktMesspegelName;

        /// <summary>
        /// derzeitiger Messprojektname
        /// </summary>
        public string AktMessprojektname { get; set; }

        /// <summary>
        /// alle übertragenen Datenköpfe von NMA09 WebUSB
        /// </summary>
        private readonly Hashtable _content = new Hashtable();

        /// <summary>
        /// Dekodierte Werte
        /// </summary>
        private MesswertRec _messwertRec;
        /// <summary>
        /// Host callback that LeseMesswerte stores before reading starts. Both
        /// CallbackNMA09Messwerte overloads forward every value to it, so they only work once
        /// LeseMesswerte has set it.
        /// </summary>
        private CallbackMesswerte _callbackMesswerte;

        #endregion

        #region private Methoden

        /// <summary>
        /// behält Wert von LetzterFehler
        /// </summary>
        /// <param name="FunktionId">wird Anwender im Esa-Messprogramm unter "LetzterFehler" angezeigt</param>
        /// <param name="Fehlertext">wird Anwender im Esa-Messprogramm unter "LetzterFehler" angezeigt</param>
        private void SetzeFehler(int FunktionId, string Fehlertext)
        {
            // Both values stay until the next call. LoescheFehler empties only the text, and
            // LetzterFehler treats an empty text as no error.
            _letzteFunktionId = FunktionId;
            _letzterFehlertext = Fehlertext;
        }

        /// <summary>
        /// Messanlageversion ermitteln
        /// </summary>
        private bool MessanlageversionToMessanlage(string messanlagename, out NMA9Versionen aktuelleMessanlage)
        {
            // Walks the supported list in order and stops at the first entry whose Name equals the
            // given name exactly. UnterstuetzteMessanlagen fills slot n with the version whose
            // enum value is n, so the found index casts straight back to the enum: 'NMA9 V2.0'
            // stops at slot (int)V2_0 and yields V2_0.
            UnterstuetzteMessanlagen(out Messanlageversion[] messanlagen);
            var i = 0;
            bool match = false;
            while (!match && i < messanlagen.Length)
            {
                match = messanlagen[i].Name == messanlagename;
                if (!match) i++;
            }

            // On no match the out value falls back to DefaultMessanlage but false is returned, so
            // callers must check the result, not the out value.
            if (match) aktuelleMessanlage = (NMA9Versionen)i;
            else aktuelleMessanlage = DefaultMessanlage;
            return match;
        }

        /// <summary>
        /// Kapselt delegate, wartenfesterCallback und nimmt für den Aufruf den Namen des Treibers mit 
        /// </summary>
        /// <param name="Aktion">Anzuzeigende Wartebox</param>
        /// <param name="Text">Text im Wartefenster</param>
        /// <param name="Prozent">Fortschrittsbalken in Wartefenster</param>
        public bool Wartenfenster(int Aktion, string Text, double Prozent)
        {
            // Invokes the host's wait-box delegate stored by DLLInit2; calling this before
            // DLLInit2 invokes a null delegate and throws. The delegate's return value is passed
            // through unchanged.
            return _mywartenfensterCallback(Aktion, GLEName, Text, Prozent);
        }

        /// <summary>
        /// Kapselt delegate, meldungsfensterCallback, nimmt für den Aufruf den Namen des Treibers
        /// und setzt den letzten Fehlertext. 
        /// Parameter wie bei meldungsfensterCallback plus ""Kurztext""
        /// </summary>
        public int Meldungsfenster(MeldungsfensterAktion Aktion, int FunktionId, string Text, int Typ, int Buttons, int HelpCtx)
        {
            // Uses the full text also as the short text, so the same string is shown and stored as
            // the last error.
            return Meldungsfenster(Aktion, FunktionId, Text, Text, Typ, Buttons, HelpCtx);
        }

        /// <summary>
        /// Kapselt delegate, meldungsfensterCallback, nimmt für den Aufruf den Namen des Treibers
        /// und setzt den letzten Fehlertext
        /// </summary>
        /// <param name="Aktion">Anzuzeigende Meldungsart</param>
        /// <param name="FunktionId">wird Anwender im Esa-Messprogramm unter "LetzterFehler" angezeigt</param>
        /// <param name="Text">MessageBox (Fenster-Text)</param>
        /// <param name="Kurztext">wird Anwender im Esa-Messprogramm unter "LetzterFehler" angezeigt</param>
        /// <param name="Typ">MessageBox (Fenster-Typ)</param>
        /// <param name="Buttons">MessageBox (Buttons)</param>
        /// <param name="HelpCtx">MessageBox (HelpCtx)</param>
        public int Meldungsfenster(MeldungsfensterAktion Aktion, int FunktionId, string Text, string Kurztext, int Typ, int Buttons, int HelpCtx)
        {
            // erg stays 0 whenever no box is shown, which is what callers get back in silent mode
            // or for Fehlersetzen.
            var erg = 0;
            // Every action except Anzeigen records the error. Stumm does not affect recording, so
            // a silent run still fills LetzterFehler.
            if (Aktion != MeldungsfensterAktion.Anzeigen)
                SetzeFehler(FunktionId, Kurztext);
            // The box appears only when Stumm is off and the action is not Fehlersetzen.
            if (!_stumm && (Aktion != MeldungsfensterAktion.Fehlersetzen))
                erg = _mymeldungsfensterCallback(GLEName, Text, Typ, Buttons, HelpCtx);
            return erg;
        }

        /// <summary>
        /// Ticks in Datum umrechnen
        /// </summary>
        private DateTime TicksToDateTime(long Ticks, int TimeBase)
        {
            // A tick count of 0 maps to default(DateTime). This matches DateTimeToTicks, which
            // turns a default DateTime back into 0.
            if (Ticks == 0)
            {
                return new DateTime();
            }
            // Ticks count units of 1/TimeBase second from a fixed epoch: with TimeBase 100, Ticks
            // 150 give the epoch plus 1.5 seconds. A TimeBase of 0 makes the division infinite,
            // and AddSeconds throws.
            DateTime dt = new DateTime(2006, 1, 1);
            dt = dt.AddSeconds(Convert.ToDouble(Ticks) / TimeBase);
            return dt;
        }

        private long BytesToTicks(byte b4, byte b3, byte b2, byte b1, byte b0)
        {
            // Builds a 40-bit big-endian number with b4 most significant: bytes 0,0,0,1,2 give 256
            // + 2 = 258. Each byte is widened to long before shifting, so the 32-bit shift of b4
            // does not wrap.
            long x = (((Convert.ToInt64(b4) << 32) + (Convert.ToInt64(b3) << 24)) + (Convert.ToInt64(b2) << 16)) + (Convert.ToInt64(b1) << 8) + b0;
            return x;
        }

        /// <summary>
        /// Combines BytesToTicks and TicksToDateTime, so five zero bytes yield default(DateTime)
        /// rather than the epoch.
        /// </summary>
        private DateTime BytesToDateTime(byte b4, byte b3, byte b2, byte b1, byte b0, int TimeBase)
        {
            long x = BytesToTicks(b4, b3, b2, b1, b0);
            return TicksToDateTime(x, TimeBase);
        }

        private long DateTimeToTicks(DateTime dt, int TimeBase)
        {
            // Inverse of TicksToDateTime: seconds since the epoch times TimeBase, so 1.5 s with
            // TimeBase 100 gives 150. Convert.ToInt64 rounds to the nearest integer, and dates
            // before the epoch give negative counts.
            if (dt.Ticks == 0) return 0;
            TimeSpan ts = dt.Subtract(new DateTime(2006, 1, 1));
            return Convert.ToInt64(ts.TotalMilliseconds / 1000.0 * TimeBase);
        }

        /// <summary>
        /// Messanlagename ermitteln
        /// </summary>
        private string GetAktMessanlagename()
        {
            // Relies on _aktuelleMessanlage being one of the enum values used as slots in
            // UnterstuetzteMessanlagen. An index outside the three-slot array throws
            // IndexOutOfRangeException.
            UnterstuetzteMessanlagen(out Messanlageversion[] messanlagen);
            return messanlagen[(int)_aktuelleMessanlage].Name;
        }

        #endregion

        #region IVersion

        /// <summary>
        /// Versionsnummer dieser Schnittstelle
        /// </summary>
        /// <param name="SchnittstellenId">Id dieser Schnittstelle (=IVersion)</param>
        /// <param name="SchnittstellenHauptversion">Version dieser Schnittstelle</param>
        /// <param name="SchnnittstellenUnterversion">Revision dieser Schnittstelle</param>
        /// <param name="DLLHauptversion">Version der DLL (dlg.dll)</param>
        /// <param name="DLLUnterversion">Revision der DLL (dlg.dll)</param>
        /// <param name="DLLVersionsdatum">Erstellungsdatum der DLL (dlg.dll)</param>
        public bool DLL_Version_Belrenex(out DLL_SchnittstelleID SchnittstelleId, out int SchnittstelleHauptversion, out int SchnittstelleUnterversion, out int DLLHauptversion, out int DLLUnterversion, out DateTime DLLVersionsdatum)
        {
            // Returns fixed values: the interface version comes from Konstanten, while the DLL
            // version numbers and date are literals in this method.
            SchnittstelleId = DLL_SchnittstelleID.Messanlage;
            SchnittstelleHauptversion = Konstanten.Schnittstellehauptversion;
            SchnittstelleUnterversion = Konstanten.Schnittstelleunterversion;
            DLLHauptversion = 4;
            DLLUnterversion = 3;
            DLLVersionsdatum = new DateTime(2021, 10, 4);

            return true;
        }

        #endregion

        #region IMessanlage

        /// <summary>
        /// Unterstützte oder getestete Messanlagenversionen
        /// </summary>
        /// <param name="messanlageversionen">Messanlageversionen</param>
        public bool UnterstuetzteMessanlagen(out Messanlageversion[] messanlageversionen)
        {
            // Builds a fresh three-slot array on each call, each slot indexed by its enum value,
            // with Name and Anzeigename equal. MessanlageversionToMessanlage compares against
            // Name, so these strings must keep the 'NMA9 Vmajor.minor' form that Initialisierung
            // builds from the device version.
            messanlageversionen = new Messanlageversion[3];
            messanlageversionen[(int)NMA9Versionen.V1_0].Name = "NMA9 V1.0";
            messanlageversionen[(int)NMA9Versionen.V1_0].Anzeigename = "NMA9 V1.0";
            messanlageversionen[(int)NMA9Versionen.V2_0].Name = "NMA9 V2.0";
            messanlageversionen[(int)NMA9Versionen.V2_0].Anzeigename = "NMA9 V2.0";
            messanlageversionen[(int)NMA9Versionen.V3_0].Name = "NMA9 V3.0";
            messanlageversionen[(int)NMA9Versionen.V3_0].Anzeigename = "NMA9 V3.0";
            return true;
        }

        /// <summary>
        /// Eigenschaften der Messgerätefamilie dazugehöriger Messanlagen (Versionen)
        /// </summary>
        /// <param name="messanlagenfamilieninfo">Messgerätefamilie, Messgerät, Hersteller, Beschreibung</param>
        public bool Messanlagenfamilie(out Messanlagenfamilieninfo messanlagenfamilieninfo)
        {
            // Fixed family data; the description and device label are resource strings, the other
            // fields are literals.
            messanlagenfamilieninfo.Name = "NMA9";
            messanlagenfamilieninfo.Anzeigename = "NMA9";
            messanlagenfamilieninfo.Beschreibung = Resources.MessanlageNMA09_Messanlagenfamilie_Messgerät_für_Neigungssonden__HPG_und_MGN;
            messanlagenfamilieninfo.Hersteller = "Zalvivia Software GmbH";
            messanlagenfamilieninfo.Geraetebezeichnung = Resources.MessanlageNMA09_Messanlagenfamilie_Messgerät;
            return true;
        }

        #endregion

        #region private Hilfsfunktionen

        /// <summary>
        /// Version und Familiegenart des Messreglers abfragen
        /// </summary>
        /// <param name="family">Familiengattung des Messregelr</param>
        /// <param name="version">Version des Messreglers</param>
        public bool GetVersion(out byte family, out string version)
        {
            // The outs get defaults first so they are defined even when the device call throws
            // before assigning them.
            family = 0;
            version = "";
            try
            {
                GlBusError GlBusErrorNr = (GlBusError)_NMA09Communication.GetVersion(NetworkNo, out family, out version);
                // Only BcbUError and BcbERROR count as failure; every other code, including ones
                // not listed here, falls through to return true.
                switch (GlBusErrorNr)
                {
                    case GlBusError.BcbUError:
                        Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, 0, Resources.MessanlageNMA09_GetVersion_Kommunikationsfehler_beim_Verbindungsaufbau, Resources.MessanlageNMA09_GetVersion_Kommunikationsfhl_, Konstanten.tyFehler, Konstanten.btsOk, 0);
                        return false;
                    case GlBusError.BcbERROR:
                        Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, 0, Resources.MessanlageNMA09_GetVersion_Kommunikationsfehler_beim_Verbindungsaufbau, Resources.MessanlageNMA09_GetVersion_Kommunikationsfhl_, Konstanten.tyFehler, Konstanten.btsOk, 0);
                        return false;
                }
            }
            catch
            {
                // An exception, such as the NullReferenceException from a null _NMA09Communication
                // when Init has not run, is reported the same way as a bus error.
                Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, 0, Resources.MessanlageNMA09_GetVersion_Kommunikationsfehler_beim_Verbindungsaufbau, Resources.MessanlageNMA09_GetVersion_Kommunikationsfhl_, Konstanten.tyFehler, Konstanten.btsOk, 0);
                return false;
            }
            return true;
        }

        private void Fehler(string Fehlertext)
        {
            // Shortcut used by AutoDetectUSBComNr: reports the text as an Initialisierung error
            // with an OK button.
            Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, Fehlertext, Konstanten.tyFehler, Konstanten.btsOk, 0);
        }

        private string ComPortNameToComNo(string ComportName)
        {
            // Keeps every digit in order and drops everything else, so 'COM12' gives '12'. A name
            // without digits gives an empty string, which the callers treat as no port.
            string s = "";
            for (int i = 0; i < ComportName.Length; i++)
                if (Char.IsDigit(ComportName, i))
                    s += ComportName[i];
            return s;
        }

        /// <summary>
        /// Finds the COM number of a USB serial adapter in two registry steps. First it collects
        /// the ports under HARDWARE\DEVICEMAP\SERIALCOMM whose value name starts with \Device\VCP.
        /// Then it keeps those FTDIBUS device entries whose PortName also appears in that list.
        /// Each failure point passes its own number, 1 to 12, into the error text. ComNo is both
        /// input and output: it keeps its value only when it is among several matches.
        /// </summary>
        private bool AutoDetectUSBComNr(ref int ComNo)
        {
            RegistryKey rk;

            try
            {
                rk = Registry.LocalMachine;
                rk = rk.OpenSubKey(@"HARDWARE");
                if (rk == null)
                {
                    Fehler(string.Format(Resources.ErrorUSBNMA9Notfound, 1));
                    return false;
                }
                rk = rk.OpenSubKey(@"DEVICEMAP");
                if (rk == null)
                {
                    Fehler(string.Format(Resources.ErrorUSBNMA9Notfound, 2));
                    return false;
                }
                rk = rk.OpenSubKey(@"SERIALCOMM");
                if (rk == null)
                {
                    Fehler(string.Format(Resources.ErrorUSBNMA9Notfound, 3));
                    return false;
                }

                ArrayList alLokal = new ArrayList();
                // The value name identifies the device and the value data holds the port name,
                // which is reduced here to its digits.
                foreach (string sVal in rk.GetValueNames())
                {
                    if (sVal.StartsWith(@"\Device\VCP"))
                    {
                        string s = ComPortNameToComNo(rk.GetValue(sVal).ToString());
                        if (s != "")
                            alLokal.Add(s);
                    }
                }
                if (alLokal.Count == 0)
                {
                    Fehler(string.Format(Resources.ErrorUSBNMA9Notfound, 4));
                    return false;
                }

                rk = Registry.LocalMachine;
                rk = rk.OpenSubKey(@"SYSTEM");
                if (rk == null)
                {
                    Fehler(string.Format(Resources.ErrorUSBNMA9Notfound, 5));
                    return false;
                }
                rk = rk.OpenSubKey(@"CurrentControlSet");
                if (rk == null)
                {
                    Fehler(string.Format(Resources.ErrorUSBNMA9Notfound, 6));
                    return false;
                }
                rk = rk.OpenSubKey(@"Enum");
                if (rk == null)
                {
                    Fehler(string.Format(Resources.ErrorUSBNMA9Notfound, 7));
                    return false;
                }
                rk = rk.OpenSubKey(@"FTDIBUS");
                if (rk == null)
                {
                    Fehler(string.Format(Resources.ErrorUSBNMA9Notfound, 8));
                    return false;
                }

                ArrayList alFTDIBUS = new ArrayList();
                // Each FTDIBUS device is looked up under its instance key '0000'. Devices without
                // that key or without Device Parameters are skipped silently. A missing PortName
                // value makes ToString throw, which the outer catch reports as code 12.
                foreach (string skey in rk.GetSubKeyNames())
                {
                    RegistryKey rk2 = rk.OpenSubKey(skey);
                    if (rk2 != null)
                    {
                        rk2 = rk2.OpenSubKey(@"0000");
                        if (rk2 != null)
                        {
                            RegistryKey rkParam = rk2.OpenSubKey(@"Device Parameters", false);
                            if (rkParam != null)
                            {
                                string s = ComPortNameToComNo(rkParam.GetValue("PortName").ToString());
                                // A port counts only if it appears in both lists, so an FTDIBUS
                                // entry without a matching SERIALCOMM value is ignored.
                                if (s != "" && alLokal.IndexOf(s) >= 0)
                                    alFTDIBUS.Add(s);
                            }
                        }
                    }                   
                }
                if (alFTDIBUS.Count == 0)
                {
                    Fehler(string.Format(Resources.ErrorUSBNMA9Notfound, 9));
                    return false;
                }
                // With exactly one match, that port is taken regardless of the configured ComNo.
                if (alFTDIBUS.Count == 1)
                {
                    try
                    {
                        ComNo = Convert.ToInt32(alFTDIBUS[0].ToString());
                        return true;
                    }
                    catch
                    {
                        Fehler(string.Format(Resources.ErrorUSBNMA9Notfound, 10));
                        return false;
                    }
                }
                // With several matches the configured port wins if it is one of them. For matches
                // 3 and 7, ComNo 7 stays 7, while ComNo 5 is replaced by the first match found.
                if (alFTDIBUS.IndexOf(ComNo.ToString()) >= 0)
                    return true;

                try
                {
                    ComNo = Convert.ToInt32(alFTDIBUS[0].ToString());
                    return true;
                }
                catch
                {
                    Fehler(string.Format(Resources.ErrorUSBNMA9Notfound, 11));
                    return false;
                }
                }
            catch
            {
                Fehler(string.Format(Resources.ErrorUSBNMA9Notfound, 12));
                return false;
            }
        }

        /// <summary>
        /// USB-Verbindung aufbauen
        /// </summary>
        public bool Init()
        {
            // Either opens its own serial port or reuses the shared one, then layers the bus
            // protocol and NMA09Communication over it. The protocol objects hold the port, so they
            // are rebuilt on each Init.
            try
            {
                // The wait-box wrapper lets the serial port report progress through Wartenfenster
                // and thus through the host callback.
                SELDANOR.SerialCommunication.IWaitBox waitBox = new DriverWaitBox(Wartenfenster);
                if (_sharedComPort == null)
                {
                    // Own port: baud rate from the parameters, RTS disabled and no CTS handshake.
                    SELDANOR.SerialCommunication.SerialComPort com = new SELDANOR.SerialCommunication.SerialComPort(waitBox)
                    {
                        Baudrate = Convert.ToUInt32(_baudrate),
                        RTSControl = RTSControl.Disable,
                        CTSHandshake = false
                    };
                    // The port name is only set on Windows; on other platforms no name is assigned
                    // here.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        com.ComPortName = $"COM{_interfaceNo}";

                    // An open failure shows the port's own error message to the user but stores
                    // the generic communication short text as the last error.
                    if (!com.OpenCommunication(out string errMsg))
                    {
                        Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, errMsg, Resources.MessanlageNMA09_GetVersion_Kommunikationsfhl_, Konstanten.tyFehler, Konstanten.btsOk, 0);
                        return false;
                    }
                    // _comPort is assigned only after a successful open, so Done never tries to
                    // close a port that failed to open.
                    _comPort = com;
                }
                else
                    _comPort = _sharedComPort;
                
                // NetworkNo must already be set at this point; Initialisierung sets it to 0 just
                // before calling Init.
                _protocol = new GlBusProtocole(_comPort, CommMode.MasterToSlave, NetworkNo);
                _NMA09Communication = new NMA09Communication(_protocol);
            }
            catch
            {
                Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, Resources.MessanlageNMA09_Init_Es_konnte_keine_Verbindung_aufgebaut_werden_, Resources.MessanlageNMA09_Init_Verbindungsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// USB-Verbindung abbauen
        /// </summary>
        public bool Done()
        {
            // Clears the protocol objects only when a port exists, and closes the port only if
            // this instance opened it, so a shared port stays open. Repeated calls are harmless.
            if (_comPort != null)
            {
                _NMA09Communication = null;
                _protocol = null;
                if (_sharedComPort == null)
                {
                    _comPort.Open = false;
                    _comPort = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Port handed in by the caller of Initialisierung; non-null means this instance borrows
        /// the port and must not close it.
        /// </summary>
        private SELDANOR.SerialCommunication.BaseCommunication? _sharedComPort = null;
        /// <summary>
        /// Port actually in use, either opened by Init or equal to _sharedComPort.
        /// </summary>
        private SELDANOR.SerialCommunication.BaseCommunication _comPort = null;

        /// <summary>
        /// schnittstellen.GetPribeviaPort('usb', messanlagen['NMA09 V3.0' / Version].GlBusVer)
        /// verbindung zum Messregler aufbauen
        /// </summary>
        /// <param name="initparameter">Initialisierungsparameter</param>
        /// <param name="programmparameter">Programmparameter</param>
        public bool Initialisierung(DriverContainer initparameter, DriverContainer programmparameter)
            => Initialisierung(null, initparameter, programmparameter);

        /// <summary>
        /// schnittstellen.GetPribeviaPort('usb', messanlagen['NMA09 V3.0' / Version].GlBusVer)
        /// verbindung zum Messregler aufbauen
        /// </summary>
        /// <param name="sharedComPort">gemeinsam genutzte COM-Schnittstelle, wenn nicht null, ist <see cref="Interface"/>
        /// auf 'Seriell' und <see cref="InterfaceNo"/> auf den belegten Port gesetzt</param>
        /// <param name="initparameter">Initialisierungsparameter</param>
        /// <param name="programmparameter">Programmparameter</param>
        public bool Initialisierung(SELDANOR.SerialCommunication.BaseCommunication? sharedComPort, DriverContainer initparameter, DriverContainer programmparameter)
        {
            // Steps run in a fixed order: authentication check, parameter reading, USB port
            // detection, opening the connection, then reading and checking the device family and
            // version. The family and version checks call Done before returning false. The finally
            // hides the wait box on every path.
            try
            {
                Wartenfenster(69, Resources.MessanlageNMA09_Initialisierung_Verbindung_wird_aufgebaut___, 0);
                try
                {
                    // DLLInit2 sets _authentification; without a matching key the connection is
                    // refused with a generic unknown-error message.
                    if (!_authentification)
                    {
                        Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, Resources.MessanlageNMA09_Initialisierung_Unbekannter_Fehler_, Resources.MessanlageNMA09_Initialisierung_Unbekannter_Fehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
                        return false;
                    }

                    // Stored before Init, which decides from it whether to open its own port.
                    _sharedComPort = sharedComPort;

                    // Built from the passed container before any value is read from it;
                    // Finalisierung uses it later.
                    _saveInitParameter = new DriverContainer(initparameter);
                    // The structure is passed to each Get call, so the names read here must match
                    // the element names in LeseInitparameterstruktur.
                    LeseInitparameterstruktur(out Parameterstruktur pars);
                    _interfaceNo = initparameter.GetInt32("InterfaceNo", pars);
                    // Only the exact string 'asUSB' selects USB; any other string means serial.
                    if (initparameter.GetString("Interface", pars) == "asUSB")
                        _interface = Interface.USB;
                    else
                        _interface = Interface.Serial;

                    // For USB the detected port number replaces the configured InterfaceNo. If
                    // detection fails, the error is already reported and no connection is tried.
                    if (_interface == Interface.USB)
                        if (!AutoDetectUSBComNr(ref _interfaceNo))
                            return false;

                    _baudrate = initparameter.GetInt32("Baudrate", pars);

                    NetworkNo = 0;
                                 
                    // Read before Init so that Stumm already suppresses boxes raised while
                    // connecting.
                    _stumm = programmparameter.GetBoolean("Stumm", false);
                    programmparameter.GetInt32("AktionID", 0);

                    if (!Init())
                        return false;

                    if (!GetVersion(out byte family, out _NMA09Version))
                    {
                        Done();
                        return false;
                    }

                    // Only family 3 is accepted; any other family closes the connection again.
                    if (family != 3)
                    {
                        Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung,
                            string.Format(Resources.MessanlageNMA09_Initialisierung_Familiengattung__0__wird_vom_Treiber_nicht_unterstützt_,
                            family),
                            string.Format(Resources.MessanlageNMA09_Initialisierung_Familie__0__n_unterstützt, family), Konstanten.tyFehler, Konstanten.btsOk, 0);
                        Done();
                        return false;
                    }

                    // Only the first two dot-separated parts are used: '2.0.5' becomes 'NMA9 V2.0'
                    // and matches the V2.0 entry, while '3.1.2' becomes 'NMA9 V3.1', which is not
                    // listed and is rejected. A version string without a dot makes v[1] throw, and
                    // the outer catch reports that as a communication error.
                    string[] v = _NMA09Version.Split('.');
                    string sVersion = "NMA9 V" + v[0] + "." + v[1];

                    // On success _aktuelleMessanlage holds the detected version; on failure it is
                    // set to DefaultMessanlage before the connection is closed.
                    if (!MessanlageversionToMessanlage(sVersion, out _aktuelleMessanlage))
                    {
                        Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung,
                            string.Format(Resources.MessanlageNMA09_Initialisierung_Die_Version___0___wird_vom_Treiber_nicht_unterstützt_,
                            sVersion),
                            string.Format(Resources.MessanlageNMA09_Initialisierung__0__n_unterstützt, sVersion), Konstanten.tyFehler, Konstanten.btsOk, 0);
                        Done();
                        return false;
                    }
                }
                finally
                {
                    // Hides the wait box opened at the start, on success and on every early
                    // return.
                    Wartenfenster(Konstanten.wfVerbergen, "", 0);
                }
            }
            catch (Exception)
            {
                // Any exception from the steps above ends here with the generic communication
                // error.
                Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, Resources.MessanlageNMA09_Initialisierung_Kommunikationsfehler, Resources.MessanlageNMA09_Initialisierung_Kommunikationsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gibt den derzeit konfigurierten Messanlage zurück
        /// </summary>
        /// <param name="messanlagename">
        /// derzeit konfigurierter Messanlage (referenziert im Esa-Hauptmenue unter "lngMessanlagen")
        /// </param>
        public bool AktuelleMessanlagename(out string messanlagename)
        {
            // Reports the version detected in Initialisierung, or the default version if no
            // connection was made yet.
            messanlagename = GetAktMessanlagename();
            return true;
        }

        /// <summary>
        /// beendet die verwendete Schnittstelle
        /// </summary>
        /// <param name="initparameter">respektive <see cref="DriverContainer.GetBoolean"/></param>
        public bool Finalisierung(DriverContainer initparameter)
        {
            // Hands the saved init container to DeepCopy and then closes the connection. Any
            // exception gives false without a message box.
            try
            {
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
        /// Der Parameter Bedingungen müssen mit '#' an den Anfang beginnen. Mit ' | ' können Bedingungen 
        /// verknüpft werden; '#' kann weggelassen werden, wenn die Bedingung mit '|' verknüpft wird.
        /// Bsp.: #Interface=Seriell#Baudrate<19200
        /// </summary>
        public bool LeseInitparameterstruktur(out Parameterstruktur parameterstruktur)
        {
            // Describes the three init parameters to the host. Initialisierung reads them back by
            // the same names, so renaming an element here breaks reading there.
            int n = 0;
            parameterstruktur = new Parameterstruktur
            {
                Bedingungen = "", // '#' only for enable groups (Sektions)
                Elemente = new Strukturelement[3]
            };
            parameterstruktur.Elemente[n].Name = "Interface";
            parameterstruktur.Elemente[n].Anzeigename = Resources.MessanlageNMA09_LeseInitparameterstruktur_Anschluss;
            parameterstruktur.Elemente[n].Typ = Strukturelementtyp.Enum;
            parameterstruktur.Elemente[n].Default = "asSerial";
            // 'asUSB' is the value Initialisierung checks for; the display names come from a
            // resource list in the same ';'-separated order.
            parameterstruktur.Elemente[n].Elementnamen = "asUSB;asSerial";
            parameterstruktur.Elemente[n].Elementanzeigenamen = Resources.MessanlageNMA09_LeseInitparameterstruktur_AnschlussItems;
            parameterstruktur.Elemente[n].Section = Resources.MessanlageNMA09_LeseInitparameterstruktur_Kommunikation;
            n++;
            parameterstruktur.Elemente[n].Name = "InterfaceNo";
            parameterstruktur.Elemente[n].Anzeigename = Resources.MessanlageNMA09_LeseInitparameterstruktur_Schnittstelle;
            parameterstruktur.Elemente[n].Typ = Strukturelementtyp.Integer;
            parameterstruktur.Elemente[n].Default = "1";
            // Allowed COM numbers are 1 to 32; for USB the value is replaced by auto-detection,
            // which applies no such limit.
            parameterstruktur.Elemente[n].Minimum = "1";
            parameterstruktur.Elemente[n].Maximum = "32";
            parameterstruktur.Elemente[n].Section = Resources.MessanlageNMA09_LeseInitparameterstruktur_Kommunikation;
            // Shown only for a serial connection, using the condition syntax described above.
            parameterstruktur.Elemente[n].Visible = "#Interface=\"asSerial\"";
            n++;
            parameterstruktur.Elemente[n].Name = "Baudrate";
            parameterstruktur.Elemente[n].Anzeigename = Resources.MessanlageNMA09_LeseInitparameterstruktur_Baudrate;
            parameterstruktur.Elemente[n].Typ = Strukturelementtyp.Enum;
            parameterstruktur.Elemente[n].Default = "38400";
            // Only 9600 and 38400 can be chosen; Initialisierung reads the selection with
            // GetInt32.
            parameterstruktur.Elemente[n].Elementnamen = "9600;38400";
            parameterstruktur.Elemente[n].Elementanzeigenamen = "9600;38400";
            parameterstruktur.Elemente[n].Section = Resources.MessanlageNMA09_LeseInitparameterstruktur_Kommunikation;
            parameterstruktur.Elemente[n].Visible = "TRUE";
            n++;
            return true;
        }

        #endregion

        #region IEigenschaften

        /// <summary>
        /// unterstützte Messungen auf Sonde anzeigen
        /// </summary>
        public bool Eigenschaftvorhanden(string messanlagename, int eigenschaft, out bool vorhanden)
        {
            // Only the properties for measuring projects, automatic reading, reading values and
            // deleting values report true. Every other known or unknown property reports false,
            // and the method itself always succeeds.
            switch (eigenschaft)
            {
                case Konstanten.egLeseZeit: vorhanden = false; break;
                case Konstanten.egSetzeZeit: vorhanden = false; break;
                case Konstanten.egParametersicherung: vorhanden = false; break;
                case Konstanten.egMessprojekteVorhanden: vorhanden = true; break;
                case Konstanten.egMeldungenVorhanden: vorhanden = false; break;
                case Konstanten.egLeseMesswerteDirekt: vorhanden = false; break;
                case Konstanten.egAutoLesenMoeglich: vorhanden = true; break;
                case Konstanten.egSchreibeMesswerte: vorhanden = false; break;
                case Konstanten.egLeseMesswerte: vorhanden = true; break;
                case Konstanten.egArchivziel: vorhanden = false; break;
                case Konstanten.egMWFehlerInMeldungen: vorhanden = false; break;
                case Konstanten.egAlarmeInMeldungen: vorhanden = false; break;
                case Konstanten.egLoescheMesswerte: vorhanden = true; break;
                case Konstanten.egSchreibeMeldungen: vorhanden = false; break;

                default: vorhanden = false; break;
            }

            return true;
        }

        #endregion

        #region IInitialisierung

        public bool DLLInit1(int programID, out long cryptNo)
        {
            // The generated number is kept for DLLInit2, which checks the host's key against
            // KeyCoding of it, so DLLInit1 must run first.
            cryptNo = DriversHelp.GetCryptNo();
            _cryptNo = cryptNo;
            // Program IDs 0 to 3 are accepted; any other ID returns false, although cryptNo has
            // already been set.
            switch (programID)
            {
                case 0: break;
                case 2: break;
                case 3: break;
                default: return programID == 1;
            }
            return true;
        }

        /// <summary>
        /// Stores the directory and the callbacks that Wartenfenster and Meldungsfenster need; they
        /// are stored even when the key check fails.
        /// </summary>
        public bool DLLInit2(string treiberverzeichnis, string treiberdatenverzeichnis, bool debugtreiber,
		   WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback, long key)
        {
            _treiberdatenverzeichnis = treiberdatenverzeichnis;
            _mywartenfensterCallback = wartenfensterCallback;
            _mymeldungsfensterCallback = meldungsfensterCallback;
            // The result gates Initialisierung, which refuses to connect while it is false.
            _authentification = key == DriversHelp.KeyCoding(_cryptNo);
            return _authentification;
        }

        #endregion

        #region IFehler

        /// <summary>
        /// Wert von 'FunktionId' und 'Fehlertext' werden auf einen vorher gesetzen Fehler zurückgesetzt 
        /// (siehe <see cref="LoescheFehler"/>).
        /// </summary>
        /// <param name="funktionID">Fehler ausgelöst in Funktion ID</param>
        /// <param name="fehlertext">Fehlerbeschreibung</param>
        public bool LetzterFehler(out int funktionID, out string fehlertext)
        {
            // Only the text decides whether an error exists, so a set function ID without text
            // counts as no error. In that case both outputs are reset to 0 and an empty string.
            var letzterFehlerAufgetreten = !string.IsNullOrEmpty(_letzterFehlertext);
            if (letzterFehlerAufgetreten)
            {
                funktionID = _letzteFunktionId;
                fehlertext = _letzterFehlertext;
                return letzterFehlerAufgetreten;
            }            
            funktionID = 0;
            fehlertext = "";
            return letzterFehlerAufgetreten;
        }

        /// <summary>
        /// 'FunktionId' und 'Fehlertext' zurücksetzen (siehe <see cref="LetzterFehler"/>)
        /// </summary>
        public bool LoescheFehler()
        {
            // Only the text is cleared; the old function ID stays, but LetzterFehler no longer
            // reports it.
            _letzterFehlertext = "";
            return true;
        }

        #endregion
		
		#region IMessprojekte
		
		/// <summary>
		/// Messprojekte aller Messgeräte auslesen
		/// </summary>
		/// <param name="measurements">gibt die aus der Messanlage ausgelesenen Messprojekte (Sondenname und Messzeit)
		///	 als String-Array zurück umd von esaESLOG zu verarbeiten</param>
		public bool LeseMessprojekte(out Messprojekt[] measurements)
		{
			// measurements stays null on every failure. It also stays null when the device holds
			// no complete measurements, which still returns true.
			measurements = null;
			try
			{
				StateData stateData;
				stateData = new StateData();
				Wartenfenster(Konstanten.wfAnzeigenText, Resources.MessanlageNMA09_LeseMessprojekte_Lese_Messprojekte___, 0);
				try
				{
					// The device status gives the number of complete measurements. The incomplete
					// count and free memory are read as well, but only the complete count is used
					// below.
					var glError = (GlBusError)_NMA09Communication.StatusLesen(NetworkNo, out stateData.MeasurementCountComplete, out stateData.MeasurementCountIncomplete, out stateData.FreeMemory);
					switch (glError)
					{
						case GlBusError.BcbUError:
							Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktLeseMessprojekte, Resources.MessanlageNMA09_LeseMessprojekte_Kommunikationsfehler_, Resources.MessanlageNMA09_Initialisierung_Kommunikationsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
							return false;
						case GlBusError.BcbERROR:
							Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktLeseMessprojekte, Resources.MessanlageNMA09_LeseMessprojekte_Kommunikationsfehler_, Resources.MessanlageNMA09_Initialisierung_Kommunikationsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
							return false;
						default:
							if (stateData.MeasurementCountComplete == 0)
							{
								return true;
							}
							// One slot per complete measurement. Merged MGN follow-ons leave their
							// slot with an empty name, so the compaction below drops them.
							var messprojekte = new Messprojekt[stateData.MeasurementCountComplete];
							// The header table is rebuilt on every call, so names chosen with
							// SetzeMessprojekt refer to the latest read.
							_content.Clear();
							for (var i = 0; i < stateData.MeasurementCountComplete; i++)
							{
								// Headers are numbered from 1 on the device, hence i + 1.
								glError = (GlBusError)_NMA09Communication.LeseDateiheader(NetworkNo, i + 1, out Dateiheader header);
								switch (glError)
								{
									case GlBusError.BcbUError:
										Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktLeseMessprojekte, Resources.MessanlageNMA09_LeseMessprojekte_Kommunikationsfehler_, Resources.MessanlageNMA09_Initialisierung_Kommunikationsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
										return false;
									case GlBusError.BcbERROR:
										Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktLeseMessprojekte, Resources.MessanlageNMA09_LeseMessprojekte_Kommunikationsfehler_, Resources.MessanlageNMA09_Initialisierung_Kommunikationsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
										return false;
									default:
										break;
								}
								// index is the slot that receives this header's data; it differs
								// from i only for an MGN header merged into an earlier one.
								int index = i;
								var dateiheaderMitSelbemNamen = (Dateiheader)_content[header.Name];
								if (dateiheaderMitSelbemNamen == null)
								{ // Name existiert noch nicht
									_content.Add(header.Name, header);
								}
								else if (header.Sondentyp is Sondentyp.MGN)
								{ // MGN besteht aus beliebig vielen Messungen
									// A repeated MGN name is not a new project. The header is
									// attached as successor to the first header with that name,
									// its own name is blanked, and its counts go to the slot
									// derived from the first header's Index.
									header.Name = "";
									dateiheaderMitSelbemNamen.AddSuccessor(header);
									index = dateiheaderMitSelbemNamen.Index - 1;
								}
								else
								{
									// Any other repeated name gets the first free suffix: three
									// headers named 'P' become 'P', 'P#1' and 'P#2'. The renamed
									// key is the name the host later passes to SetzeMessprojekt.
									string neuername;
									int nr = 1;
									do
									{
										neuername = header.Name + "#" + nr.ToString();
										dateiheaderMitSelbemNamen = (Dateiheader)_content[neuername];
										nr++;
									} while (dateiheaderMitSelbemNamen != null);
									header.Name = neuername;
									_content.Add(header.Name, header);
								}

								// MGN projects are data-logger projects. Each header contributes
								// two values per channel (Length << 1), so 3 channels give 6.
								if (header.Sondentyp == Sondentyp.MGN)
								{
									if (header.Name != "")
									{
										messprojekte[index].Datentyp = MPDatentyp.Datalogger;
										messprojekte[index].AnzahlUebertragen = -1;
										messprojekte[index].MessprojektStatus = MPMessprojektStatus.msUnbekannt;
										messprojekte[index].Zeit = header.Messzeit;
										messprojekte[index].Name = header.Name;
										messprojekte[index].Anzahl = (header.Channels.Length) << 1;
									}
									else
									{
										// A successor adds its values and moves the time to its
										// own, so a first header with 3 channels and one successor
										// with 2 give 6 + 4 = 10. The successor's own slot i is
										// then blanked so it is dropped.
										messprojekte[index].Anzahl += (header.Channels.Length) << 1;
										messprojekte[index].Zeit = header.Messzeit;
										// Bedingung für mehrere Messungen in einem MGN                                  
										messprojekte[i].Name = "";
									}
								}
								else
								{
									// Line measurements report both counts as unknown (-1).
									messprojekte[index].Anzahl = -1;
									messprojekte[index].AnzahlUebertragen = -1;
									switch (header.Sondentyp)
									{
										// HPG probes never get a reversal measurement.
										case Sondentyp.HPGmm:
										case Sondentyp.HPGcm:
											messprojekte[index].Datentyp = MPDatentyp.LinienmessprogrammHPG;
											messprojekte[index].Umschlagmessung = false;
											messprojekte[index].Umschlagtyp = MPUmschlagtyp.usKeiner;
											break;
										// The probe type sets the orientation: NMG variants are
										// vertical and NMGH variants horizontal, whether digital
										// or analog.
										case Sondentyp.NMGDigital:
										case Sondentyp.NMGAnalog:
										case Sondentyp.NMGHDigital:
										case Sondentyp.NMGHAnalog:
											messprojekte[index].Datentyp = MPDatentyp.Linienmessprogramm;
											switch (header.Sondentyp)
											{
												case Sondentyp.NMGDigital:
												case Sondentyp.NMGAnalog:
													messprojekte[index].MesspegelOrientierung = Orientierung.Vertikal;
													break;
												case Sondentyp.NMGHDigital:
												case Sondentyp.NMGHAnalog:
													messprojekte[index].MesspegelOrientierung = Orientierung.Horizontal;
													break;
												default:
													break;
											}
											// Only the sequences mf10u10, mf01u01 and mf0110u0110
											// mark a reversal measurement. Vertical probes then
											// get the 180-degree type and horizontal ones the
											// connection-based type. The sequences mf01u10 and
											// mf10u01 count as no reversal.
											switch (header.Messfolge)
											{
												case Messfolge.mf10u10:
												case Messfolge.mf01u01:
												case Messfolge.mf0110u0110:
													messprojekte[index].Umschlagmessung = true;
													switch (messprojekte[index].MesspegelOrientierung)
													{
														case Orientierung.Vertikal:
															messprojekte[index].Umschlagtyp = messprojekte[index].Umschlagmessung ? MPUmschlagtyp.us180Grad : MPUmschlagtyp.usKeiner;
															break;
														case Orientierung.Horizontal:
															messprojekte[index].Umschlagtyp = messprojekte[index].Umschlagmessung ? MPUmschlagtyp.usAnschlussvert : MPUmschlagtyp.usKeiner;
															break;
														default:
															break;
													}
													break;
												default:
													messprojekte[index].Umschlagmessung = false;
													messprojekte[index].Umschlagtyp = MPUmschlagtyp.usKeiner;
													break;
											}
											break;
										default:
											break;
									}
									// The device sequence maps one to one onto the host enum; an
									// unknown sequence leaves the slot's default value.
									switch (header.Messfolge)
									{
										case Messfolge.mf01:
											messprojekte[index].Messfolge = MPMessfolge.mf01;
											break;
										case Messfolge.mf10:
											messprojekte[index].Messfolge = MPMessfolge.mf10;
											break;
										case Messfolge.mf01u01:
											messprojekte[index].Messfolge = MPMessfolge.mf01u01;
											break;
										case Messfolge.mf01u10:
											messprojekte[index].Messfolge = MPMessfolge.mf01u10;
											break;
										case Messfolge.mf10u10:
											messprojekte[index].Messfolge = MPMessfolge.mf10u10;
											break;
										case Messfolge.mf10u01:
											messprojekte[index].Messfolge = MPMessfolge.mf10u01;
											break;
										case Messfolge.mf0110u0110:
											messprojekte[index].Messfolge = MPMessfolge.mf0110u0110;
											break;
										default:
											break;
									}
									// Depth becomes the measured length and the probe length
									// becomes the step; the zero measurement is always set at the
									// start.
									messprojekte[index].Messlaenge = header.Tiefe;
									messprojekte[index].Nullmessung = MPNullmessung.nmBeginn;
									messprojekte[index].Schrittlaenge = header.Sondenlaenge;
									messprojekte[index].MessprojektStatus = MPMessprojektStatus.msUnbekannt;
									messprojekte[index].Name = header.Name;
									messprojekte[index].Zeit = header.Messzeit;
								}
							} // for
							{
								// Two passes: the first counts slots with a non-empty name, the
								// second copies them in order. The result can therefore be shorter
								// than the device's measurement count.
								int j, n;

								n = 0;
								for (j = 0; j < messprojekte.Length; j++)
									if (messprojekte[j].Name != "")
										n++;

								measurements = new Messprojekt[n];
								n = 0;
								for (j = 0; j < messprojekte.Length; j++)
									if (messprojekte[j].Name != "")
									{
										measurements[n] = messprojekte[j];
										n++;
									}
							}
							return true;
					}
				}
				finally
				{
					// Hides the wait box on every path, including the early returns inside the
					// loop.
					Wartenfenster(Konstanten.wfVerbergen, "", 0);
				}
			}
			catch
			{
				// Exceptions, for example from a connection that was never set up, show the same
				// communication error as a bus failure.
				Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktLeseMessprojekte, Resources.MessanlageNMA09_LeseMessprojekte_Kommunikationsfehler_, Resources.MessanlageNMA09_Initialisierung_Kommunikationsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
				return false;
			}
		}

        /// <summary>
        /// Kanalfelder, Adressen setzen; 
        /// vor dem Leseaufruf muss der Messwertdatentyp gesetzt sein
        /// </summary>
        public bool SetzeMessprojekt(string projektname, string messpegelname, string messprojektname)
		{
			// Only stores the names. AktMessprojektname must equal a key produced by the last
			// LeseMessprojekte call, including any '#n' suffix, because LeseMesswerte looks it up
			// in the header table.
			this._aktProjektName = projektname;
			this._aktMesspegelName = messpegelname;
			this.AktMessprojektname = messprojektname;
			return true;
		}
		
		/// <summary>
		/// Schreiben von Messwerten wird nicht unterstützt
		/// </summary>
		public bool SchreibeMesswerte(long anzahl, CallbackSchreibeMesswerte callback)
		{
			return false;
		}
		
		/// <summary>
		/// Anzahl Messwerte
		/// </summary>
		/// <param name="anzahlUebertragen">derzeit selektierte Messwerte</param>
		/// <param name="anzahl">gesamten Messwerte von dem eingestellten Start an</param>
		public bool LeseAnzahlMesswerte(out long anzahlUebertragen, out long anzahl)
		{
			// Both counts are reported as -1, and the call still succeeds.
			anzahlUebertragen = -1;
			anzahl = -1;
			return true;
		}
		
		/// <summary>
		/// Löschen von Messwerten wird nicht unterstützt
		/// </summary>
		public bool LoescheMesswerte(long anzahl) {
			return false;
		}
		
		/// <summary>
		/// fragt nach, ob die Übertragung wirklich abgebrochen werden soll
		/// </summary>
		/// <param name="prozent"> Fortschrittsbalken der WaitBox wird auf diesen Wert gesetzt </param>
		public bool LeseMesswerteWaitBox(double prozent)
		{
			// Returns true to let the transfer continue and false only after the user confirms the
			// cancel. When the wait-box call returns false, no question is asked.
			bool ret = Wartenfenster(136, "", prozent);
			if (ret)
			{
				// Only answer btJa from the message box confirms the cancel. Any other answer shows
				// the wait box again with action wfAbbruchZuruecksetzen and the transfer goes on.
				ret = Konstanten.btJa == Meldungsfenster(MeldungsfensterAktion.Anzeigen, Konstanten.fktLeseMesswerte, Resources.MessanlageNMA09_LeseMesswerteWaitBox_Wirklich_abbrechen_, Konstanten.tyBestaetigung, Konstanten.btsJaNeinAbbruch, 0);
				if (!ret)
					Wartenfenster(Konstanten.wfAbbruchZuruecksetzen, "", 0);
			}
			return !ret;
		}
		
		public void CallbackNMA09Messwerte(DateTime messzeit, int messkanal, int messungtyp, double tiefe, double messwert, int kategorie, string einheit)
		{
			// Unlike the three-argument overload, each value gets a fresh record with time,
			// channel, measurement type, depth, category and unit, and an empty status.
			var messwertContainer = new MesswertRec
			{
				Messzeit = messzeit,
				Messkanal = messkanal,
				Messungtyp = messungtyp,
				Tiefe = tiefe,
				Messwert = messwert,
				Kategorie = kategorie,
				Einheit = einheit,
				Status = ""
			};
			_callbackMesswerte(messwertContainer, true);
		}

		/// <summary>
		/// Messwerte an transVar.esaESLOg übertragen
		/// </summary>
		/// <param name="start">erste Messung, wird im WebUSB nicht genutzt</param>
		/// <param name="anzahl">anzahl Messungen, wird im WebUSB nicht genutzt</param>
		bool IMesswertspeicher.LeseMesswerte(long start, long anzahl, CallbackMesswerte callbackMesswerte)
		{
			// ret stays true unless an exception occurs; errors reported by
			// LeseMesswerteVonDateiheader return false directly.
			bool ret = true;
			Wartenfenster(69, string.Format(Resources.MessanlageNMA09_LeseMesswerte_Messprojekt__0__wird_übertragen___ , AktMessprojektname), 0);
			try
			{
				Dateiheader dateiheader;
				// Looks up the header that LeseMessprojekte stored under the name set by
				// SetzeMessprojekt.
				dateiheader = (Dateiheader)_content[AktMessprojektname];
				// Set before any read, since both value callbacks forward through it.
				_callbackMesswerte = callbackMesswerte;
				if (!LeseMesswerteVonDateiheader(dateiheader))
					return false;
				// Plain projects have no successors. For a merged MGN project, the first header is
				// read, then each entry of Successors in order, stopping at the first failure.
				if (dateiheader.Successors == null)
					return true;
				foreach (Dateiheader item in dateiheader.Successors)
				{
					if (!LeseMesswerteVonDateiheader(item))
						return false;
				}
			}
			catch
			{
				Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktLeseMesswerte, Resources.MessanlageNMA09_LeseMessprojekte_Kommunikationsfehler_, Resources.MessanlageNMA09_Initialisierung_Kommunikationsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
				ret = false;
			}
			finally
			{
				// Hides the wait box also after the early returns above.
				Wartenfenster(Konstanten.wfVerbergen, "", 0);
			}
			return ret;
		}

		public void CallbackNMA09Messwerte(DateTime messzeit, uint Urwert, double Messwert)
        {
			// Reuses the single _messwertRec field and overwrites only time, raw value and value;
			// every other field keeps whatever it held before.
			_messwertRec.Messzeit = messzeit;
			_messwertRec.Urwert = Urwert;
			_messwertRec.Messwert = Messwert;
			_callbackMesswerte(_messwertRec, true);
		}

		/// <summary>
		/// Messdaten zum Dateiheader einlesen
		/// </summary>
		private bool LeseMesswerteVonDateiheader(Dateiheader dateiheader)
		{
			// The communication layer receives CallbackNMA09Messwerte as its value callback for
			// this header.
			GlBusError glError = (GlBusError)_NMA09Communication.LeseMesswerte(NetworkNo, dateiheader, CallbackNMA09Messwerte);
			switch (glError)
			{
				case GlBusError.BcbUError:
					Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktLeseMesswerte, Resources.MessanlageNMA09_LeseMessprojekte_Kommunikationsfehler_, Resources.MessanlageNMA09_Initialisierung_Kommunikationsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
					return false;
				case GlBusError.BcbERROR:
					Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktLeseMesswerte, Resources.MessanlageNMA09_LeseMessprojekte_Kommunikationsfehler_, Resources.MessanlageNMA09_Initialisierung_Kommunikationsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
					return false;
				// A broken connection is treated as a user cancel: the error is recorded without a
				// message box.
				case GlBusError.BreakConnection:
					SetzeFehler(Konstanten.fktLeseMesswerte, Resources.MessanlageNMA09_LeseMesswerteVonDateiheader_Benutzerabbruch);
					return false;
				default:
					break;
			}
			return true;
		}
		#endregion

		#region IMenue

		/// <summary>
		/// fester Messregler-Befehl 'Statuslesen'
		/// </summary>
		public bool Statuslesen()
		{
			// Does not contact the device; it only reports success.
			return true;
		}

		/// <summary>
		/// 'Statuslesen' ausführen
		/// </summary>
		public bool AktionAusfuehren(int aktionID)
		{
			// Any ID other than CMA_akStatuslesen returns false.
			return (aktionID == CMA_akStatuslesen && Statuslesen());
		}

		/// <summary>
		/// 'Statuslesen' in angezeigtes Messprog-Menü aufnehmen
		/// </summary>
		public bool LeseMenue(out Menue[] menue)
		{
			// A single menu entry, always visible and usable without a connection, which matches
			// Statuslesen not using the connection.
			menue = new Menue[1];
			menue[0].AktionID = CMA_akStatuslesen;
			menue[0].Name = Resources.MessanlageNMA09_LeseMenue_Status_lesen;
			menue[0].Sichtbar = MenueSichtbar.Immer;
			menue[0].Modus = MenueModus.OhneVerbindung;
			return true;
		}

		#endregion

		#region ISprachen

		/// <summary>
		/// Setzen der Sprache
		/// </summary>
		/// <param name="Sprache">LocalID im Hex-Format</param>
		public bool SetzeSprache(uint Sprache)
		{
			try
			{
				// The number is taken as a locale ID. An unknown ID makes CultureInfo throw, and
				// the method returns false with the culture unchanged. Only the calling thread's
				// UI culture changes.
				Thread.CurrentThread.CurrentUICulture = new CultureInfo((int)Sprache, false);
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// unterstützte Sprachen
		/// </summary>
		/// <param name="Sprachen">LocalIDs im Hex-Format</param>
		public bool UnterstuetzteSprachen(out uint[] Sprachen)
		{
			Sprachen = new uint[2];
			Sprachen[0] = 0x07; // Deutsch
			Sprachen[1] = 0x09; // Englisch
			return true;
		}

		#endregion
	}
}
