/*
 * Connects a host program's driver interfaces to a digital probe. The host authenticates through
 * DLLInit1 and DLLInit2, which store a key number and the wait-window and message callbacks. It
 * then calls Initialisierung, which reads the connection settings described by
 * LeseInitparameterstruktur, opens a serial or Bluetooth link through DSCommunication, attaches
 * the bus protocol and asks the probe for its controller information. LeseInfos and LeseMesswerte
 * work on that DSCommunication object and its ControllerInfo, so they need a successful
 * Initialisierung first. Errors pass through SimpleMeldungsfensterCallback, which records the last
 * function ID and short text for LetzterFehler.
 */
using GALRALIX.Resources;
using BRADENO.BusinessObjects;
using Ninject;
using SELDANOR.Bluetooth;
using SELDANOR.Drivers;
using SELDANOR.SerialCommunication;
using System;
using System.Resources;
using System.Runtime.InteropServices;

namespace GALRALIX.Logic {
    /// <summary>
    /// One instance holds the state of a single connection: callbacks, authentication result, saved
    /// init parameters and the communication object are all instance fields, so the order of calls
    /// on the same instance matters. Most parameter, menu and control interfaces are answered with
    /// fixed lists or false.
    /// </summary>
    public class MessanlageDS : IVersion, IMessanlagen, IVerbindung, IEigenschaften, IMenue, IInitialisierung, IFehler, ISonde, IMesswerte, IParameters, ISprachen, IDisposable {
        private const String MessanlageName = "DS";

        /// <summary>
        /// Caption passed as the first argument to both host callbacks, so every wait and message
        /// window carries this display name.
        /// </summary>
        private String MessanlageAnzeigename = DSResources.NMGDHPG;

        /// <summary>
        /// Name of the only parameter array reported by LeseParameterarrays, used there as both
        /// name and display name.
        /// </summary>
        private const String cMeasuringPoints = "Messstellen";
        /// <summary>
        /// The only array name for which LeseParameterstruktur returns a structure, and that
        /// structure is empty.
        /// </summary>
        private const String cDirektmessung = "Direktmessung";

        /// <summary>
        /// NetworkNumber and Repeats go to each GlBusProtocole built in Initialisierung; TimeOut
        /// goes to SetBelrenexProtocol together with the protocol.
        /// </summary>
        private const int NetworkNumber = 1;
        private const int Repeats = 3;
        private const int TimeOut = 1000;
        private const int CMA_akSondentest = 10;

        private MeldungsfensterCallback mymeldungsfensterCallback;
        private WartenfensterCallback mywartenfensterCallback;

        /// <summary>
        /// Starts as an empty container, so Finalisierung has something to copy even if
        /// Initialisierung never reached its copy step; each initialisation replaces it.
        /// </summary>
        private DriverContainer SaveInitParameter = new DriverContainer();

        /// <summary>
        /// Written by SetzeFehler. LetzterFehler treats a null or empty text as no error, so the
        /// function ID alone means nothing.
        /// </summary>
        private int LetzteFunktionID;
        private String LetzterFehlertext;

        /// <summary>
        /// Index into the array built by UnterstuetzteMessanlagen, which has one entry, so only 0
        /// is valid.
        /// </summary>
        private int AktuelleMessanlageIdx;

        private String Treiberdatenverzeichnis;

        private Boolean Stumm;
        /// <summary>
        /// Set only by DLLInit2; Initialisierung refuses to connect while it is false.
        /// </summary>
        private Boolean Authentification;  
        /// <summary>
        /// Number obtained in DLLInit1 and checked against the key passed to DLLInit2.
        /// </summary>
        private Int64 CryptNo;
        /// <summary>
        /// Index of the Verbindungstyp enum: 0 is the first element name, Comport, and 1 is
        /// Bluetooth, matching LeseInitparameterstruktur.
        /// </summary>
        private int _verbindungsTyp;

        /// <summary>
        /// Created anew by each Initialisierung for the chosen link; null before that and again
        /// after Dispose. LeseInfos and LeseMesswerte use it without a null check.
        /// </summary>
        private DSCommunication _dsCommunication;

        #region Default engineering settings

        [DllImport("msvcrt.dll")]
        private static extern int _controlfp(int IN_New, int IN_Mask);
        private const int _MCW_EW = 0x0008001F;
        private const int _EM_INVALID = 0x00000010;

        #endregion Default engineering settings

        #region private methods

        /// <summary>
        /// Stores both values together; SimpleMeldungsfensterCallback calls it for every action
        /// other than Anzeigen.
        /// </summary>
        private void SetzeFehler(int funktionId, String fehlertext) {
            LetzteFunktionID = funktionId;
            LetzterFehlertext = fehlertext;
        }

        /// <summary>
        /// Forwards to the host's wait-window callback with the display name added and returns the
        /// host's answer. The delegate is set only by DLLInit2; before that it is null and the call
        /// throws.
        /// </summary>
        public bool SimpleWartenfensterCallback(int aktion, String text, double prozent) {
            return mywartenfensterCallback(aktion, MessanlageAnzeigename, text, prozent);
        }

        /// <summary>
        /// Short form that uses the full text as the short text recorded for LetzterFehler as well.
        /// </summary>
        public int SimpleMeldungsfensterCallback(MeldungsfensterAktion Aktion, int FunktionID, String Text, int Typ, int Buttons, int HelpCtx) {
            return SimpleMeldungsfensterCallback(Aktion, FunktionID, Text, Text, Typ, Buttons, HelpCtx);
        }

        /// <summary>
        /// The action decides two separate things: any action but Anzeigen records the error, and
        /// any action but Fehlersetzen shows the message, so AnzeigenFehlersetzen does both. When
        /// Stumm is true nothing is shown and 0 is returned, but the error is still recorded.
        /// Otherwise the result is the host's answer, or 0 when nothing was shown.
        /// </summary>
        public int SimpleMeldungsfensterCallback(MeldungsfensterAktion Aktion, int FunktionID, String Text, String Kurztext, int Typ, int Buttons, int HelpCtx) {
            int erg = 0;

            if (Aktion != MeldungsfensterAktion.Anzeigen) {
                SetzeFehler(FunktionID, Kurztext);
            }
            if (!Stumm) {
                if (Aktion != MeldungsfensterAktion.Fehlersetzen) {
                    erg = mymeldungsfensterCallback(MessanlageAnzeigename, Text, Typ, Buttons, HelpCtx);
                }
            }
            return erg;
        }

        private void FixFPU() {
            _controlfp(_MCW_EW, _EM_INVALID);
        }

        #endregion private methods

        #region IVersion Members

        /// <summary>
        /// Reports the interface version from the shared constants and a fixed DLL version of 3.0;
        /// returns true in every case.
        /// </summary>
        public bool DLL_Version_Belrenex(
            out DLL_SchnittstelleID schnittstelleId,
            out int schnittstelleHauptversion, out int schnittstelleUnterversion,
            out int dllHauptversion, out int dllUnterversion, out DateTime dllVersionsdatum) {

            schnittstelleId = DLL_SchnittstelleID.Messanlage;
            schnittstelleHauptversion = Konstanten.Schnittstellehauptversion;
            schnittstelleUnterversion = Konstanten.Schnittstelleunterversion;

            dllHauptversion = 3;
            dllUnterversion = 0;
            dllVersionsdatum = new DateTime(2024, 7, 23);

            return true;
        }

        #endregion IVersion Members

        #region IMessanlagen Members

        /// <summary>
        /// Lists a single supported device version. AktuelleMessanlagename indexes this array, so
        /// its order and length matter to that method.
        /// </summary>
        public bool UnterstuetzteMessanlagen(out Messanlageversion[] messanlageversionen) {
            messanlageversionen = new Messanlageversion[1];
            messanlageversionen[0].Name = "GALRALIO-HPG 1.0";
            messanlageversionen[0].Anzeigename = DSResources.NMGDHPG1_0;
            return true;
        }

        /// <summary>
        /// Fills the family description with fixed strings and resources; its display name is the
        /// same one used as the window caption.
        /// </summary>
        public bool Messanlagenfamilie(out Messanlagenfamilieninfo messanlagenfamilieninfo) {
            messanlagenfamilieninfo.Name = "GALRALIO-HPG";
            messanlagenfamilieninfo.Anzeigename = MessanlageAnzeigename;
            messanlagenfamilieninfo.Beschreibung = DSResources.BelrenexDigitalsonde;
            messanlagenfamilieninfo.Hersteller = "Zalvivia Software GmbH";
            messanlagenfamilieninfo.Geraetebezeichnung = DSResources.Sonde;
            return true;
        }

        /// <summary>
        /// Needs DLLInit2 to have succeeded: DLLInit2 sets the callbacks used by the first two
        /// progress calls, which run outside the try, and the authentication flag checked next.
        /// Progress goes 0, 10, 50 and 80, and the finally block sets 100 and hides the window on
        /// every exit, early returns of false included. Returns true only after the link is opened,
        /// the protocol attached, the probe initialised and its controller information read.
        /// </summary>
        public bool Initialisierung( DriverContainer initparameter, DriverContainer programmparameter) {
            SimpleWartenfensterCallback(Konstanten.wfAnzeigenTextProzent, (DSResources.AutomatischeSondenerkennung + "..."), 0);
            SimpleWartenfensterCallback(Konstanten.wfProzentSetzen, "", 10);

            try {
                //Check if authenticator
                if (!Authentification) {
                    // Records the error under the initialisation function ID with the short text
                    // and shows the full text.
                    SimpleMeldungsfensterCallback(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, DSResources.UnbekannterFehler, DSResources.UnbekannterFehler20Z, Konstanten.tyFehler, Konstanten.btsOk, 0);
                    return false;
                }
                AktuelleMessanlageIdx = 0; //only on messanlage available

                // parameter:
                LeseInitparameterstruktur(out Parameterstruktur initparameterstruktur);

                // Only this setting is read with the IfExists form; the index goes straight into
                // the field that is tested here and again after the link is opened.
                initparameter.GetEnumIdxIfExists("Verbindungstyp", initparameterstruktur, out _verbindungsTyp);

                // Keeps a container built from the host's parameters, which Finalisierung later
                // deep-copies back into the container it receives.
                SaveInitParameter = new(initparameter);

                //check:
                SerialComPort serialComPort = null;
                BluetoothStream btStream = null;

                // Serial link: the Schnittstelle number becomes the port name only on Windows, so
                // 3 gives COM3; on other platforms the name stays as NeuerComPort created it. The
                // line always runs at 1200 baud.
                if (_verbindungsTyp == 0) {
                    serialComPort = NeuerComPort();
                    int schnittstelle = initparameter.GetInt32("Schnittstelle", initparameterstruktur);
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                        serialComPort.ComPortName = $"COM{schnittstelle}";
                    }
                    serialComPort.Baudrate = 1200;
                    _dsCommunication = new DSCommunication(serialComPort);
                }
                //init stream:
                if (_verbindungsTyp == 1) {
                    string bluetoothAddresse = initparameter.GetString("BluetoothAddresse", initparameterstruktur);
                    btStream = new BluetoothStream(NinjectKernel.GetStandardKernel().Get<IBluetoothManager>(), bluetoothAddresse, BluetoothVariants.Classic);
                    _dsCommunication = new DSCommunication(btStream);
                }

                SimpleWartenfensterCallback(Konstanten.wfProzentSetzen, "", 50d);

                //Init probe:
                bool success = _dsCommunication.OpenCommunication(out String fehlertext);

                SimpleWartenfensterCallback(Konstanten.wfProzentSetzen, "", 80d);

                // fehlertext comes from OpenCommunication; the overload used here shows the same
                // text that it records.
                if (!success) {
                    SimpleMeldungsfensterCallback(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, fehlertext, 2, Konstanten.btsOk, 0);
                    return false;
                }
                //protocole:
                if (_verbindungsTyp == 0 && serialComPort != null) {
                    PribeVia.GlBusProtocole protocole = new(serialComPort, PribeVia.CommMode.MasterToSlave, NetworkNumber, Repeats);
                    _dsCommunication.SetBelrenexProtocol(protocole, TimeOut);
                }
                if (_verbindungsTyp == 1) {
                    // If the stream has no IoStream after opening, no protocol is attached and
                    // Init below runs without one.
                    if (btStream?.IoStream != null) {
                        PribeVia.GlBusProtocole protocole = new(btStream.IoStream, 1200, PribeVia.CommMode.MasterToSlave, NetworkNumber, Repeats);
                        _dsCommunication.SetBelrenexProtocol(protocole, TimeOut);
                    }
                }

                // Probe initialisation over the attached protocol; a failure is reported the same
                // way as an open failure.
                if (!_dsCommunication.Init(out fehlertext)) {
                    SimpleMeldungsfensterCallback(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, fehlertext, 2, Konstanten.btsOk, 0);
                    return false;
                }
                // The enum index follows the order of the Sondenvariante element names, from AB at
                // 0 to STcm at 6; GetControllerTyp maps that variant to a controller type.
                Sondenvariante sondenVariant = (Sondenvariante)initparameter.GetEnumIdx("Sondenvariante", initparameterstruktur);

                // RequestInfo writes its result straight into the ControllerInfo field of the
                // communication object, which LeseInfos reads later.
                ControllerInfo.RequestInfo(_dsCommunication.GetControllerTyp(sondenVariant), out _dsCommunication.ControllerInfo);

            } catch (Exception ex) {
                // Any exception ends here; its message is shown and recorded under function ID 40,
                // and the method returns false.
                SimpleWartenfensterCallback(Konstanten.wfProzentSetzen, ex.Message, 100);
                SimpleMeldungsfensterCallback(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, ex.Message, 2, Konstanten.btsOk, 0);
                return false;
            } finally {
                // Runs after every return from the try and the catch, so the wait window is always
                // completed and hidden. After an exception the 100 percent call happens twice, and
                // the first call carries the message.
                SimpleWartenfensterCallback(Konstanten.wfProzentSetzen, "", 100);
                SimpleWartenfensterCallback(Konstanten.wfVerbergen, "", 0);
            }
            return true;
        }

        /// <summary>
        /// The serial port object for one initialisation. A line without modem lines (such as a
        /// pseudo-terminal) needs a subclass that answers the carrier query its own way.
        /// </summary>
        protected virtual SerialComPort NeuerComPort() {
            return new SerialComPort();
        }

        /// <summary>
        /// With one supported version and the index at 0, this always gives that version's Name.
        /// </summary>
        public bool AktuelleMessanlagename(out String messanlagename) {
            UnterstuetzteMessanlagen(out Messanlageversion[] versionen);
            messanlagename = versionen[AktuelleMessanlageIdx].Name;
            return true;
        }

        /// <summary>
        /// Writes the saved parameters back into the host's container before closing. If
        /// Initialisierung never ran, the saved container is the empty one from the field
        /// initialiser and there is no link to close.
        /// </summary>
        public bool Finalisierung( DriverContainer initparameter) {
            DriverContainer.DeepCopy(SaveInitParameter, initparameter);

            _dsCommunication?.CloseCommunication();
            return true;
        }

        /// <summary>
        /// Describes the five init settings that Initialisierung reads by name. The array length
        /// must match the number of filled entries; i steps once per entry and ends at 5. Only the
        /// Schnittstelle entry sets range and format fields, and the other entries leave them
        /// unset.
        /// </summary>
        public bool LeseInitparameterstruktur( out Parameterstruktur parameterstruktur) {
            int i = 0;
            parameterstruktur = new Parameterstruktur();
            parameterstruktur.Bedingungen = "";

            parameterstruktur.Elemente = new Strukturelement[5];
            parameterstruktur.Elemente[i].Name = "Sondenvariante";
            parameterstruktur.Elemente[i].Anzeigename = DSResources.Sondenvariante;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Enum;
            parameterstruktur.Elemente[i].Section = DSResources.Kommunikation;
            // Default AB is index 0. The display names must stay in the same order as these seven
            // names, because the chosen index is cast to Sondenvariante.
            parameterstruktur.Elemente[i].Default = "AB";
            parameterstruktur.Elemente[i].Elementnamen = "AB;ABV;H;HT;HH;STmm;STcm";
            parameterstruktur.Elemente[i].Elementanzeigenamen = DSResources.ABSonde
                + ";" + DSResources.ABVSondeDrehwinkelsonde
                + ";" + DSResources.HSonde
                + ";" + DSResources.HSondeMitTemperatur
                + ";" + DSResources.HHSonde
                + ";" + DSResources.HPGmmSTSonde
                + ";" + DSResources.HPGcmSTSonde;
            i++;
            parameterstruktur.Elemente[i].Name = "Schnittstelle";
            parameterstruktur.Elemente[i].Anzeigename = DSResources.Schnittstelle;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Integer;
            parameterstruktur.Elemente[i].HelpContext = 0;
            parameterstruktur.Elemente[i].Visible = "";
            parameterstruktur.Elemente[i].Section = DSResources.Kommunikation;
            parameterstruktur.Elemente[i].ReadOnly = "";
            // Port numbers range from 1 to 256; on Windows the number becomes COMn.
            parameterstruktur.Elemente[i].Default = "1";
            parameterstruktur.Elemente[i].Laenge = 0;
            parameterstruktur.Elemente[i].Minimum = "1";
            parameterstruktur.Elemente[i].Maximum = "256";
            parameterstruktur.Elemente[i].Nachkommastellen = "0";
            parameterstruktur.Elemente[i].Nachschlagearray = "";
            parameterstruktur.Elemente[i].Nachschlageanzeigefeld = "";
            parameterstruktur.Elemente[i].zeitaufloesung = Zeitaufloesung.Sekunden;
            parameterstruktur.Elemente[i].Elementnamen = "";
            parameterstruktur.Elemente[i].Elementanzeigenamen = "";
            i++;
            parameterstruktur.Elemente[i].Name = "Verbindungstyp";
            parameterstruktur.Elemente[i].Anzeigename = DSResources.ConnectionType;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Enum;
            parameterstruktur.Elemente[i].Section = DSResources.Kommunikation;
            // Initialisierung branches on index 0 (Comport) and 1 (Bluetooth), so reordering these
            // names would swap the link types.
            parameterstruktur.Elemente[i].Default = "Bluetooth";
            parameterstruktur.Elemente[i].Elementnamen = "Comport;Bluetooth";
            parameterstruktur.Elemente[i].Elementanzeigenamen = DSResources.Comport + ";"
                + DSResources.Bluetooth;
            i++;
            parameterstruktur.Elemente[i].Name = "BluetoothAddresse";
            parameterstruktur.Elemente[i].Anzeigename = "Bluetooth address";
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.String;
            parameterstruktur.Elemente[i].Visible = "";
            parameterstruktur.Elemente[i].Section = DSResources.Kommunikation;
            i++;
            parameterstruktur.Elemente[i].Name = "BluetoothTrommel";
            parameterstruktur.Elemente[i].Anzeigename = DSResources.BluetoothTrommel;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.String;
            parameterstruktur.Elemente[i].Visible = "";
            parameterstruktur.Elemente[i].Section = DSResources.Kommunikation;
            i++;

            return true;
        }

        #endregion IMessanlagen Members

        #region IEigenschaften Members

        /// <summary>
        /// Only direct reading of measured values is reported as available; every other property,
        /// unknown IDs included, gets false. The return value is always true, so this never signals
        /// an error.
        /// </summary>
        public bool Eigenschaftvorhanden(String Messanlagename, int Eigenschaft, out bool vorhanden) {
            switch (Eigenschaft) {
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

                default: vorhanden = false; break;
            }

            return true;
        }

        #endregion IEigenschaften Members

        #region IMenue Members

        /// <summary>
        /// There are no menu actions, which matches the empty menu from LeseMenue.
        /// </summary>
        public bool AktionAusfuehren(int AktionID) {
            return false;
        }

        public bool LeseMenue(out Menue[] menue) {
            menue = new Menue[0];
            return true;
        }

        #endregion IMenue Members

        #region IInitialisierung Members

        /// <summary>
        /// Fetches the key number and keeps it for DLLInit2, which must come after this call. The
        /// out parameter has the field's name, so the field is written through this. Program IDs 0,
        /// 1 and 3 are accepted; the number is stored even when the ID is refused.
        /// </summary>
        public bool DLLInit1(int ProgramID, out long CryptNo) {
            CryptNo = DriversHelp.GetCryptNo();

            this.CryptNo = CryptNo;

            switch (ProgramID) {
                case 0:
                case 1:
                case 3:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Stores the directory and both callbacks whatever the key is, then sets authentication by
        /// comparing Key with the coding of the number from DLLInit1. The result decides whether
        /// Initialisierung may connect.
        /// </summary>
        public bool DLLInit2(String Treiberverzeichnis, String Treiberdatenverzeichnis, bool Debugtreiber,
            WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback, Int64 Key) {
            this.Treiberdatenverzeichnis = Treiberdatenverzeichnis;
            this.mywartenfensterCallback = wartenfensterCallback;
            this.mymeldungsfensterCallback = meldungsfensterCallback;
            Authentification = (Key == DriversHelp.KeyCoding(CryptNo));
            return Authentification;
        }

        /// <summary>
        /// Returns true with the stored function ID and text when a text is present; otherwise
        /// returns false with 0 and an empty string.
        /// </summary>
        public bool LetzterFehler(out int FunktionID, out String Fehlertext) {
            bool Fehler = !String.IsNullOrEmpty(LetzterFehlertext);
            if (Fehler) {
                FunktionID = LetzteFunktionID;
                Fehlertext = LetzterFehlertext;
                return Fehler;
            }
            FunktionID = 0;
            Fehlertext = "";
            return Fehler;
        }

        /// <summary>
        /// Clearing the text is enough, because LetzterFehler ignores the function ID when the text
        /// is empty.
        /// </summary>
        public bool LoescheFehler() {
            LetzterFehlertext = "";
            return true;
        }

        #endregion IInitialisierung Members

        #region ISonde Members

        /// <summary>
        /// Needs a successful Initialisierung: it reads the controller information stored on the
        /// communication object and throws if either is missing. Switched-off channel entries are
        /// dropped and the rest are copied in order. Orientation and reversal flags follow the
        /// controller type, and the defaults come from them. For H the orientation is horizontal
        /// with connection-vertical reversal, so the horizontal default is usAnschlussvert and the
        /// vertical one usKeiner. For AB the vertical default becomes us180Grad.
        /// </summary>
        public bool LeseInfos( out Sondeninfo Sondeninfo, out Kanalinfo[] Kanalinfos) {
            ControllerInfo ci = null;
            ci = _dsCommunication.ControllerInfo;
            int count = 0;

            for (int i = 0; i < ci.Kanalinfos.Length; i++) {
                // This filter and the one in the copy loop below must stay identical, since the
                // first pass sizes the array the second pass fills. Entries whose Kategorie is
                // KAT_AUS (1000, a switched-off slot) are left out; with 6 entries of which 2 match,
                // Kanalinfos gets 4.
                if (ci.Kanalinfos[i].Kategorie != MRecConst.KAT_AUS) {
                    count++;
                }
            }

            Kanalinfos = new Kanalinfo[count];
            int z = 0;
            for (int i = 0; i < ci.Kanalinfos.Length; i++) {
                if (ci.Kanalinfos[i].Kategorie != MRecConst.KAT_AUS) {
                    Kanalinfos[z] = ci.Kanalinfos[i];
                    z++;
                }
            }

            // Starts neutral, with either orientation and no reversal, so controller types missing
            // from the switch keep these values.
            Sondeninfo = new Sondeninfo();

            Sondeninfo.Orientierung = Orientierung.VertikalOderHorizontal;
            Sondeninfo.VertUmschlag180Grad = false;
            Sondeninfo.HorizUmschlag180Grad = false;
            Sondeninfo.HorizUmschlagAnschlussvert = false;
            Sondeninfo.HorizUmschlag90Gradlinks = false;

            ControllerTyp ctyp = ControllerTyp.AB;

            ctyp = _dsCommunication.ControllerInfo.Controller;

            switch (ctyp) {
                case ControllerTyp.AB:
                    Sondeninfo.Orientierung = Orientierung.Vertikal;
                    Sondeninfo.VertUmschlag180Grad = true;
                    break;

                case ControllerTyp.H:
                case ControllerTyp.HT:
                    Sondeninfo.Orientierung = Orientierung.Horizontal;
                    Sondeninfo.HorizUmschlagAnschlussvert = true;
                    break;

                case ControllerTyp.HH:
                        Sondeninfo.Orientierung = Orientierung.Horizontal;
                        Sondeninfo.HorizUmschlagAnschlussvert = true;
                        break;

                case ControllerTyp.STmm:
                case ControllerTyp.STcm:
                        Sondeninfo.Orientierung = Orientierung.Horizontal;
                        break;

                case ControllerTyp.ABTF:
                        Sondeninfo.Orientierung = Orientierung.Vertikal;
                        Sondeninfo.VertUmschlag180Grad = true;
                        break;

                case ControllerTyp.HTF:
                case ControllerTyp.HBTF:
                        Sondeninfo.Orientierung = Orientierung.Horizontal;
                        Sondeninfo.HorizUmschlagAnschlussvert = true;
                        break;
            }

            // Controller types not handled in the switch leave Orientierung as VertikalOderHorizontal and fall
            // back to a vertical default.
            if (Sondeninfo.Orientierung == Orientierung.VertikalOderHorizontal) {
                Sondeninfo.DefaultOrientierung = Orientierung.Vertikal;
            } else {
                Sondeninfo.DefaultOrientierung = Sondeninfo.Orientierung;
            }

            // 0.5m
            Sondeninfo.DefaultSchrittlaenge = 0.5;

            // hin und her messen.
            Sondeninfo.DefaultHorizMessfolge = MPMessfolge.mf01u10;

            // The measuring sequences are fixed and do not depend on the controller type.
            Sondeninfo.DefaultVertMessfolge = MPMessfolge.mf10u10;

            // The reversal defaults come from the flags set in the switch, not from the controller
            // type directly.
            if (Sondeninfo.HorizUmschlagAnschlussvert) {
                Sondeninfo.DefaultHorizUmschlagtyp = MPUmschlagtyp.usAnschlussvert;
            } else {
                //Oder auslassen 
                Sondeninfo.DefaultHorizUmschlagtyp = MPUmschlagtyp.usKeiner;
            }

            if (Sondeninfo.VertUmschlag180Grad) {
                Sondeninfo.DefaultVertUmschlagtyp = MPUmschlagtyp.us180Grad;
            } else {
                //Oder auslassen 
                Sondeninfo.DefaultVertUmschlagtyp = MPUmschlagtyp.usKeiner;
            }

            return true;
        }

        /// <summary>
        /// Reports no controls by returning success with a null array, so callers get null rather
        /// than an empty array.
        /// </summary>
        public bool LeseSteuerelemente(out Steuerelement[] Steuerelemente) {
            Steuerelemente = null;
            return true;
        }

        public bool SteuerelementAusfuehren(int SteuerelementID, String Data) {
            return false;
        }

        /// <summary>
        /// Device commands are not supported; the ref values stay unchanged and false is returned.
        /// </summary>
        public bool Befehl(int Busadresse, int Befehl, ref int ParamInt1, ref int ParamInt2, ref double ParamDouble,
            ref String ParamStr) {
            return false;
        }

        #endregion ISonde Members

        #region IMesswerte Members

        /// <summary>
        /// Explicit interface implementation, reachable only through IMesswerte. The channel list
        /// ends at the first negative value, so {2, 5, -1} gives the channels {2, 5}. Without a
        /// negative terminator the counting loop runs past the array and throws. A list that starts
        /// with a negative value returns false without measuring. Otherwise the result comes from
        /// DSCommunication.Messen, which receives the value callback.
        /// </summary>
        bool IMesswerte.LeseMesswerte(int[] Messkanaele, DriverContainer Parameter,
            CallbackMesswerte CallbackMV, CallbackMeldungen CallbackMsg) {
            int Count = 0;
            while (Messkanaele[Count] >= 0) {
                Count++;
            }

            if (Count == 0) {
                return false;
            }

            int[] kanaele = new int[Count];

            for (int i = 0; i < Count; i++) {
                kanaele[i] = Messkanaele[i];
            }

            return _dsCommunication.Messen(kanaele, CallbackMV);
        }

        #endregion IMesswerte Members

        #region IParameters Members

        /// <summary>
        /// Parameter storage is not supported: writing, deleting, copying, listing and reading all
        /// return false.
        /// </summary>
        public bool SchreibeParameter(String Arrayname, String Index, DriverContainer parameter) {
            return false;
        }

        public bool LoescheParameter(String Arrayname, String Index) {
            return false;
        }

        public bool LeseParameterindizes(String Arrayname, out String Parameterindizes) {
            Parameterindizes = null;
            return false;
        }

        public bool LeseParameter(String Arrayname, String Index, DriverContainer parameter) {
            return false;
        }

        public bool KopiereParameter(String Arrayname, String Quellindex, String Zielindizes) {
            return false;
        }

        /// <summary>
        /// Parameter tests return false, with a false result and no faulty parameter name.
        /// </summary>
        public bool TesteParameter(String messanlagename, String arrayname, String index, DriverContainer
            parameter, out bool testergebnis, out String fehlerParameter) {
            testergebnis = false;
            fehlerParameter = null;
            return false;
        }

        /// <summary>
        /// Reports one measuring-point array with a static integer index from 1 to 64; its default
        /// range is the full span.
        /// </summary>
        public bool LeseParameterarrays(String messanlagename, out Parameterarray[] parameterarrays) {
            parameterarrays = new Parameterarray[1];

            int i = 0;

            parameterarrays[i].Name = cMeasuringPoints;
            parameterarrays[i].Anzeigename = cMeasuringPoints;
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
        /// Only Direktmessung has a structure, and it has no elements; any other array name returns
        /// false.
        /// </summary>
        public bool LeseParameterstruktur(String messanlagename, String arrayname, out Parameterstruktur
            parameterstruktur) {
            parameterstruktur = new Parameterstruktur();
            parameterstruktur.Bedingungen = "";

            if (arrayname == cDirektmessung) {
                parameterstruktur.Elemente = new Strukturelement[0];
                return true;
            }

            return false;
        }

        #endregion IParameters Members

        #region ISprachen Members

        /// <summary>
        /// Accepts any language code without acting on it and returns true.
        /// </summary>
        public bool SetzeSprache(uint sprache) {
            return true;
        }

        /// <summary>
        /// Offers six language codes; SetzeSprache treats them all the same way.
        /// </summary>
        public bool UnterstuetzteSprachen(out uint[] sprachen) {
            sprachen =
            [
                7u,
                9u,
                12u,
                10u,
                5u,
                25u,
            ];

            return true;
        }

        #endregion ISprachen Members
        #region IDisposable

        public void Dispose() {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            // The class declares no finalizer, so this call matters only for a derived class that
            // adds one.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the communication object and clears the field, so a second call finds null and
        /// does nothing, and later calls to LeseInfos or LeseMesswerte fail. With disposing false
        /// nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                if (_dsCommunication != null) {
                    _dsCommunication.Dispose();
                    _dsCommunication = null;
                }
            }
        }

        #endregion IDisposable
    }
}
