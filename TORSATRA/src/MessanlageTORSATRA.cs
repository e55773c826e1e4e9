using System;
using System.Runtime.InteropServices;
using SELDANOR.Drivers;
using TORSATRA.Logic;
using TORSATRA.Resources;

namespace TORSATRA
{
    public class MessanlageTORSATRA : IVersion, IMessanlagen, IVerbindung, IEigenschaften, IMenue, IInitialisierung, IFehler, ISonde, IMesswerte, IParameters, ISprachen
    {
        #region Allgemeine Deklarationen
        private const string MessanlageName = "TORSATRA";
        private string MessanlageAnzeigename = TORSATRAResources.TORSATRA;

        private const int CMA_akSondentest = 10;

        MeldungsfensterCallback mymeldungsfensterCallback;
        WartenfensterCallback mywartenfensterCallback;

        DriverContainer SaveInitParameter = new DriverContainer();

        int LetzteFunktionID;
        string LetzterFehlertext;

        int AktuelleMessanlageIdx;
        string Treiberdatenverzeichnis;

        bool Stumm;

        /// <summary>
        /// Authentification wurde vom Systemmanager erfolgreich durchgeführt
        /// </summary>
        bool Authentification;
        // eigene Messanlageninformationen
        // =======================

        const string cMeasuringPoints = "Messstellen";
        const string cDirektmessung = "Direktmessung";

        long CryptNo;

        ComPortTORSATRA ComPort;

        private const int _MCW_EW = 524319;
        private const int _EM_INVALID = 16;

        [DllImport("msvcrt.dll", EntryPoint = "_controlfp")]
        private static extern int _controlfp(int IN_New, int IN_Mask);
        #endregion


        /// <summary>
        /// Keeps only the latest error. A new one replaces the previous function ID and text.
        /// </summary>
        private void SetzeFehler(int FunktionID, string Fehlertext)
        {
            LetzteFunktionID = FunktionID;
            LetzterFehlertext = Fehlertext;
        }

        /// <summary>
        /// Benutzung <c>Wartenfenster</c>.
        /// </summary>
        /// <param name="Aktion"> Wird nichts anderes angegeben, sollte als Aktion 2 verwendent werden</param>
        /// <param name="Fortschrittstext">Der Text in der <c>Wartenfenster</c>*/
        /// <param name="Prozent">Der aktueller Prozentwert (0 - 100) die der ProgressBar von <c>Wartenfenster</c> anzeigt. Falls undefiniert, 0 verwendent werden.</param>*/
        public bool SimpleWartenfensterCallback(int Aktion, string Text, double Prozent)
        {
            // The wait window always gets the driver's display name as its title.
            return mywartenfensterCallback(Aktion, MessanlageAnzeigename, Text, Prozent);
        }

        /// <summary>
        /// Benutzung <c>Meldungsfenster</c>.
        /// </summary>
        /// <param name="Aktion">Die Aktion für den Meldungsfenster (Anzeigen, Fehlersetzen oder AnzeigenFehlersetzen).</param>
        /// <param name="Fehlerindex">Der Langtext für Fehlermeldung.</param>
        /// <param name="Text">Der Text in der <c>Meldungsfenster</c></param>
        /// <param name="Typ">Der Typ der Meldung (Information, Warnung oder Fehler).</param>
        /// <param name="Buttons">Die Buttons die der Meldungsfenster anzeigen soll. Falls man Doppelte Aktion machen will (z. B. Ziel auffsetzen und blasen), kombiniert man Buttons mit Plus Zeichen (2+16).</param>
        /// <param name="HelpCtx">Der Index des Hilfetextes, der den Aufruf ausgelöst hat. Falls keine Hilfe vorhanden ist, verwendent man 0.</param>*/

        public int SimpleMeldungsfensterCallback(MeldungsfensterAktion Aktion, int FunktionID, string Text, int Typ, int Buttons, int HelpCtx)
        {
            // Without a separate short text, the long text is recorded as the error text as well.
            return SimpleMeldungsfensterCallback(Aktion, FunktionID, Text, Text, Typ, Buttons, HelpCtx);
        }

        /// <summary>
        /// Benutzung <c>Meldungsfenster</c>.
        /// </summary>
        /// <param name="Aktion">Die Aktion für den Meldungsfenster (Anzeigen, Fehlersetzen oder AnzeigenFehlersetzen).</param>
        /// <param name="Fehlerindex">Der Langtext für Fehlermeldung.</param>
        /// <param name="Text">Der Langtext in der <c>Meldungsfenster</c></param>
        /// <param name="Kurztext">Der Kurztext für Fehlermeldung. Falls nicht indiviuell definiert, kann man der gleiche wie Text verwendet.</param>
        /// <param name="Typ">Der Typ der Meldung (Information, Warnung oder Fehler).</param>
        /// <param name="Buttons">Die Buttons die der Meldungsfenster anzeigen soll. Falls man Doppelte Aktion machen will (z. B. Ziel auffsetzen und blasen), kombiniert man Buttons mit Plus Zeichen (2+16).</param>
        /// <param name="HelpCtx">Der Index des Hilfetextes, der den Aufruf ausgelöst hat. Falls keine Hilfe vorhanden ist, verwendent man 0.</param>*/
        public int SimpleMeldungsfensterCallback(MeldungsfensterAktion Aktion, int FunktionID, string Text, string Kurztext, int Typ, int Buttons, int HelpCtx)
        {
            int ret = 0;

            // Anzeigen only shows the message. Fehlersetzen only records the error.
            // AnzeigenFehlersetzen does both. The recorded text is the short text.
            if (Aktion != MeldungsfensterAktion.Anzeigen)
            {
                SetzeFehler(FunktionID, Kurztext);
            }
            // Stumm suppresses every dialog, but errors are still recorded. When nothing is shown
            // the result is 0.
            if (!Stumm && (Aktion != MeldungsfensterAktion.Fehlersetzen))
            {
                ret = mymeldungsfensterCallback(MessanlageAnzeigename, Text, Typ, Buttons, HelpCtx);
            }

            return ret;
        }



        /// <summary>
        /// Es werden die Version der DLL-Schnittstelle, die Version der Messanlage und das Datum der Messanlage eingelesen
        /// </summary>
        /// <param name="SchnittstelleID">Die ID der DLL-Schnittstelle, die vom Treiber unterstützt wird. 
        /// 0 = keine Version der DLL-Schnittstelle angegeben
        /// 1 = DLL-Schnittstelle mit Pascalfunktion
        /// 2 = DLL-Schnittstelle mit C Funktion
        /// 3 = DLL-Schnittstelle für .NET Framework </param>
        /// <param name="SchnittstelleHauptversion">Die Hauptversion (Vor dem Punkt) der verwendeten DLL-Schnittstelle</param>
        /// <param name="SchnittstelleUnterversion">Die Hauptversion (Nach dem Punkt) der verwendeten DLL-Schnittstelle</param>
        /// <param name="DLLHauptversion">Die Hauptversion (Vor dem Punkt) der DLL.</param>
        /// <param name="DLLUnterversion">Die Hauptversion (Nach dem Punkt) der DLL.</param>
        /// <param name="DLLVersionsdatum">Versionsdatum der DLL</param>
        /// <returns></returns>
        // =================================

        public bool DLL_Version_Belrenex(out DLL_SchnittstelleID SchnittstelleID, out int SchnittstelleHauptversion, out int SchnittstelleUnterversion,
                                out int DLLHauptversion, out int DLLUnterversion, out DateTime DLLVersionsdatum)
        {
            SchnittstelleID = DLL_SchnittstelleID.Messanlage;

            SchnittstelleHauptversion = Konstanten.Schnittstellehauptversion;
            SchnittstelleUnterversion = Konstanten.Schnittstelleunterversion;
            DLLHauptversion = 2;
            DLLUnterversion = 0;
            DLLVersionsdatum = new DateTime(2024, 5, 15);

            return true;
        }
        /// <summary>
        /// Einlesen der von der DLL unterstützten Messanlagenversionen
        /// </summary>
        /// <param name="Messanlageversionen">Zurückgegebene Messanlageversionen</param>
        /// <returns></returns>
        // ==============================

        public bool UnterstuetzteMessanlagen(out Messanlageversion[] Messanlageversionen)
        {
            Messanlageversionen = new Messanlageversion[1];

            Messanlageversionen[0].Name = "TORSATRA 1.0";
            Messanlageversionen[0].Anzeigename = TORSATRAResources.TORSATRA1_0;

            return true;
        }



        /// <summary>
        /// Einlesen der Messanlagenparameter
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Beschreibung"></param>
        /// <param name="Hersteller"></param>
        /// <param name="Geraetebezeichnung">Bezeichnung des eigentlichen Messgerätes (wenn M20 mit Rollosonde, ist die Rollosonde das Messgerät</param>
        /// <returns></returns>
        // ========================

        public bool Messanlagenfamilie(out Messanlagenfamilieninfo messanlagenfamilieninfo)
        {
            messanlagenfamilieninfo.Name = MessanlageName;
            messanlagenfamilieninfo.Anzeigename = MessanlageAnzeigename;
            messanlagenfamilieninfo.Beschreibung = TORSATRAResources.Bohrlochmodulsonde;
            messanlagenfamilieninfo.Hersteller = "Zalvivia Software GmbH";
            messanlagenfamilieninfo.Geraetebezeichnung = TORSATRAResources.Sonde;
            return true;
        }

        /// <summary>
        /// Erfassung der Änderungen in den Initparameter
        /// </summary>
        /// <param name="initparameter"></param>
        /// <param name="programmparameter"></param>
        /// <returns></returns>
        // ========================

        public bool Initialisierung(DriverContainer initparameter, DriverContainer programmparameter)
        {
            // The wait callback is set in DLLInit2, so DLLInit2 must have run before this is
            // called.
            SimpleWartenfensterCallback(Konstanten.wfAnzeigenTextProzent, TORSATRAResources.AutomatischeSondenerkennung + "...", 0);

            try
            {
                // Authentification is only set by DLLInit2. Without a matching key, no port is
                // opened.
                if (!Authentification)
                {
                    SimpleMeldungsfensterCallback(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, TORSATRAResources.UnbekannterFehler, TORSATRAResources.UnbekannterFehler20Z, Konstanten.tyWarnung, Konstanten.btsOk, 0);
                    return false;
                }
                
                AktuelleMessanlageIdx = 0;
                Parameterstruktur initparameterstruktur;
                LeseInitparameterstruktur(out initparameterstruktur);

                // A new port object is created on each initialisation. Finalisierung and the probe
                // methods depend on this having run.
                ComPort = NeuerComPort();

                // Keep a copy of the init parameters so Finalisierung can hand them back to the
                // host.
                SaveInitParameter = new DriverContainer(initparameter);
                // The structure supplies the defaults, so a missing entry gives port 1.
                int schnittstelle = initparameter.GetInt32("Schnittstelle", initparameterstruktur);

                // The COM name is only built on Windows. On other systems the port object keeps
                // its own name.
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                    ComPort.ComPortName = "COM" + schnittstelle;

                // The probe is always opened at a fixed 1200 baud. This setting is not among the
                // init parameters.
                ComPort.Baudrate = 1200;


                // COM Port öffnen
                string errortext;
                bool r = ComPort.OpenCommunication(out errortext);

                if (!r)
                {
                    SimpleMeldungsfensterCallback(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, errortext, Konstanten.tyFehler, Konstanten.btsOk, 0);
                    return false;
                }


                // Reads the controller list. All later channel, orientation and control queries
                // are built from it.
                r = ComPort.RequestInfos(SimpleWartenfensterCallback);

                if (!r)
                {
                    SimpleMeldungsfensterCallback(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, TORSATRAResources.KeineSondegefunden, Konstanten.tyFehler, Konstanten.btsOk, 0);
                    // Close the port when no probe answers, so a failed start does not leave it
                    // open.
                    ComPort.CloseCommunication();
                    return false;
                }
                bool ExUnterstuetzung = false;
                // Ex support counts as present if any connected controller is BasisEx1 or
                // BasisEx2.
                foreach (ControllerInfo ci in ComPort.ControllerInfos)
                {
                    if (ci.Controller == ControllerTyp.BasisEx1 || ci.Controller == ControllerTyp.BasisEx2)
                    {
                        ExUnterstuetzung = true;
                        break;
                    }
                }

                if (ExUnterstuetzung)
                {
                    programmparameter.GetBoolean("ExUnterstuetzung", false);
                }

            }
            finally
            {
                // Runs on every exit, including the early returns and exceptions, so the wait
                // window is always closed.
                SimpleWartenfensterCallback(Konstanten.wfVerbergen, "", 0);
            }

            return true;
        }

        /// <summary>
        /// The port object for one initialisation. A line without modem control (such as a
        /// pseudo-terminal) needs a subclass that switches the DTR supply its own way.
        /// </summary>
        protected virtual ComPortTORSATRA NeuerComPort()
        {
            return new ComPortTORSATRA();
        }

        public bool AktuelleMessanlagename(out string Messanlagename)
        {
            // Only one version is offered, so index 0 is the only valid value of
            // AktuelleMessanlageIdx.
            UnterstuetzteMessanlagen(out Messanlageversion[] messanlageversionen);

            Messanlagename = messanlageversionen[AktuelleMessanlageIdx].Name;
            return true;
        }


        /// <summary>
        /// Verbindung zur Messanlage freigeben. Finalisierung von Parametern
        /// </summary>
        /// <param name="initparameter"></param>
        /// <returns></returns>
        // ==============================

        public bool Finalisierung(DriverContainer initparameter)
        {
            // Copies the parameters saved in Initialisierung back into the host's container.
            DriverContainer.DeepCopy(SaveInitParameter, initparameter);


            // The Ex supply is switched off before the port closes, because it can no longer be
            // switched once the port is closed.
            ComPort.SetExVersorgung(false);

            ComPort.CloseCommunication();

            return true;
        }

        /// <summary>
        /// Lies die Parameterstruktur von "Kommunikation"
        /// </summary>
        /// <param name="parameterstruktur"></param>
        /// <returns></returns>
        // ==============================

        public bool LeseInitparameterstruktur(out Parameterstruktur parameterstruktur)
        {
            int nAnz = 0;

            parameterstruktur = new Parameterstruktur();
            parameterstruktur.Bedingungen = "";

            // Four elements: port number, connection type, Bluetooth address and Bluetooth drum.
            // The last three set only some fields and leave the rest at their defaults.
            parameterstruktur.Elemente = new Strukturelement[4];
            parameterstruktur.Elemente[nAnz].Name = "Schnittstelle";
            parameterstruktur.Elemente[nAnz].Anzeigename = TORSATRAResources.Schnittstelle;
            parameterstruktur.Elemente[nAnz].Typ = Strukturelementtyp.Integer;
            parameterstruktur.Elemente[nAnz].HelpContext = 0;
            parameterstruktur.Elemente[nAnz].Visible = "";
            parameterstruktur.Elemente[nAnz].Section = TORSATRAResources.Kommunikation;
            parameterstruktur.Elemente[nAnz].ReadOnly = "";
            parameterstruktur.Elemente[nAnz].Default = "1";
            parameterstruktur.Elemente[nAnz].Laenge = 0;
            // Port numbers are limited to 1 to 256. The value becomes the number in the COM name.
            parameterstruktur.Elemente[nAnz].Minimum = "1";
            parameterstruktur.Elemente[nAnz].Maximum = "256";
            parameterstruktur.Elemente[nAnz].Nachkommastellen = "0";
            parameterstruktur.Elemente[nAnz].Nachschlagearray = "";
            parameterstruktur.Elemente[nAnz].Nachschlageanzeigefeld = "";
            parameterstruktur.Elemente[nAnz].zeitaufloesung = Zeitaufloesung.Sekunden;
            parameterstruktur.Elemente[nAnz].Elementnamen = "";
            parameterstruktur.Elemente[nAnz].Elementanzeigenamen = "";
            nAnz++;

            parameterstruktur.Elemente[nAnz].Name = "Verbindungstyp";
            parameterstruktur.Elemente[nAnz].Anzeigename = TORSATRAResources.ConnectionType;
            parameterstruktur.Elemente[nAnz].Typ = Strukturelementtyp.Enum;
            parameterstruktur.Elemente[nAnz].Section = TORSATRAResources.Kommunikation;
            parameterstruktur.Elemente[nAnz].Default = "Bluetooth";
            // The names are separated by semicolons. The display names must stay in the same
            // order.
            parameterstruktur.Elemente[nAnz].Elementnamen = "Comport;Bluetooth";
            parameterstruktur.Elemente[nAnz].Elementanzeigenamen = TORSATRAResources.Comport + ";" + TORSATRAResources.Bluetooth;
            nAnz++;

            parameterstruktur.Elemente[nAnz].Name = "BluetoothAddresse";
            parameterstruktur.Elemente[nAnz].Anzeigename = TORSATRAResources.BluetoothAddress;
            parameterstruktur.Elemente[nAnz].Typ = Strukturelementtyp.String;
            parameterstruktur.Elemente[nAnz].Visible = "";
            parameterstruktur.Elemente[nAnz].Section = TORSATRAResources.Kommunikation;
            nAnz++;
            parameterstruktur.Elemente[nAnz].Name = "BluetoothTrommel";
            parameterstruktur.Elemente[nAnz].Anzeigename = TORSATRAResources.BluetoothTrommel;
            parameterstruktur.Elemente[nAnz].Typ = Strukturelementtyp.String;
            parameterstruktur.Elemente[nAnz].Visible = "";
            parameterstruktur.Elemente[nAnz].Section = TORSATRAResources.Kommunikation;



            return true;
        }

        /// <summary>
        /// Prüft, ob eine optionale Eigenschaft (Funktionalität, Messkanal) für die Messanlage vorhanden ist
        /// </summary>
        /// <param name="Eigenschaft">ID der Eigenschaft (Messkanalnummen ggf. gleich. Eigenschaftsid setzen)</param>
        /// <param name="vorhanden">Eigenschaft vorhanden ja/nein</param>
        /// <returns></returns>
        // ===========================
        public bool Eigenschaftvorhanden(string Messanlagename, int Eigenschaft, out bool vorhanden)
        {
            // Only property 153 is reported as present. Every other ID, including unknown ones, is
            // reported absent, and the call itself always succeeds.
            switch (Eigenschaft)
            {
                case Konstanten.egLeseZeit: vorhanden = false; break;
                case Konstanten.egSetzeZeit: vorhanden = false; break;
                case Konstanten.egParametersicherung: vorhanden = false; break;
                case Konstanten.egMessprojekteVorhanden: vorhanden = false; break;
                case Konstanten.egMeldungenVorhanden: vorhanden = false; break;
                case Konstanten.egLeseMesswerteDirekt: vorhanden = true; break;
                case Konstanten.egAutoLesenMoeglich: vorhanden = false; break;
                case Konstanten.egSchreibeMesswerte: vorhanden = false; break;
                case Konstanten.egLeseMesswerte: vorhanden = false; break;
                case Konstanten.egArchivziel: vorhanden = false; break;
                case Konstanten.egMWFehlerInMeldungen: vorhanden = false; break;
                case Konstanten.egAlarmeInMeldungen: vorhanden = false; break;
                case Konstanten.egLoescheMesswerte: vorhanden = false; break;
                default:
                    vorhanden = false; break;
            }
            return true;
        }


        #region Steuerelemente

        void FixFPU()
        {

            // Changes the floating-point control word through the C runtime for the calling thread
            // only.
            _controlfp(_MCW_EW, _EM_INVALID);
        }


        public bool AktionAusfuehren(int AktionID)
        {
            return false;
        }

        public bool LeseMenue(out Menue[] menue)
        {
            menue = new Menue[1];

            // The menu action ID is the constant CMA_akSondentest. AktionAusfuehren receives this
            // value.
            menue[0].AktionID = CMA_akSondentest;
            menue[0].Name = TORSATRAResources.Sondentest;
            menue[0].Sichtbar = MenueSichtbar.Immer;
            menue[0].Modus = MenueModus.MitVerbindung;

            return true;
        }
        #endregion


        #region DLL-Schnittstelle

        // ==============================
        /// <summary>
        /// erster Schritt der Iinitialisierung; Parameter aus Registry mehr soll noch nicht gemacht werden
        /// Eigentlichen Kommunikationsinitialisierungen sollen erst bei DLLInit2 stattfinden
        /// </summary>
        /// <param name="ProgramID"></param>
        /// <param name="CryptNoRemoTelDev"></param>
        /// <returns></returns>
        // ==============================

        public bool DLLInit1(int ProgramID, out long CryptNo)
        {
            // The number is handed to the host and kept, because DLLInit2 checks the host's key
            // against it.
            CryptNo = DriversHelp.GetCryptNo();

            this.CryptNo = CryptNo;

            // Only program IDs 0, 1 and 3 are accepted. CryptNo is returned even when the ID is
            // rejected.
            switch (ProgramID)
            {
                case 0: return true;
                case 3: return true;
                case 1: return true;
            }

            return false;
        }


        // ==============================
        /// <summary>
        /// Initialisierung der Messanlagentreiber. Kommunikationsparameter setzen, Quellenreferenzen, Cryptkey prüfen, etc.
        /// </summary>
        /// <param name="Treiberverzeichnis"></param>
        /// <param name="Treiberdatenverzeichnis"></param>
        /// <param name="Debugtreiber"></param>
        /// <param name="wartenfensterCallback"></param>
        /// <param name="meldungsfensterCallback"></param>
        /// <param name="CryptNoRemoTelDev"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        // ==============================

        public bool DLLInit2(string Treiberverzeichnis, string Treiberdatenverzeichnis, bool Debugtreiber, WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback, long Key)
        {
            this.Treiberdatenverzeichnis = Treiberdatenverzeichnis;

            mywartenfensterCallback = wartenfensterCallback;
            mymeldungsfensterCallback = meldungsfensterCallback;

            // The key must match the coding of the CryptNo from DLLInit1. If DLLInit1 did not run,
            // CryptNo is still 0.
            Authentification = (Key == DriversHelp.KeyCoding(CryptNo));

            // The callbacks are stored even when authentication fails.
            return Authentification;
        }


        // ==============================
        /// <summary>
        /// liest den letzten Fehler aus dem Zwischenspeicher der DLL
        /// </summary>
        /// <param name="FunktionID"></param>
        /// <param name="Fehlertext"></param>
        /// <returns></returns>
        // ==============================
        public bool LetzterFehler(out int FunktionID, out string Fehlertext)
        {
            // An empty text means no error. LoescheFehler sets it back to empty.
            bool fehlervorhanden = !string.IsNullOrEmpty(LetzterFehlertext);

            if (fehlervorhanden)
            {
                FunktionID = LetzteFunktionID;
                Fehlertext = LetzterFehlertext;
                return fehlervorhanden;

            }
            else
            {
                FunktionID = 0;
                Fehlertext = "";
                return fehlervorhanden;
            }

        }

        public bool LoescheFehler()
        {
            // Only the text is cleared. The function ID stays, but it is no longer returned.
            LetzterFehlertext = "";

            return true;
        }


        #endregion

        #region ISonde

        public bool LeseInfos(out Sondeninfo Sondeninfo, out Kanalinfo[] Kanalinfos)
        {
            int i, j;
            int nkanaele = 0;

            // First pass only counts the channels to size the result. Display-only (Anzeige)
            // channels are left out, and the fill pass below must use the same filter. Otherwise
            // it would write past the array or leave default entries at the end.
            for (i = 0; i < ComPort.ControllerInfos.Count; i++)
            {
                ControllerInfo info = (ControllerInfo)ComPort.ControllerInfos[i];

                for (j = 0; j < info.Kanalinfos.Length; j++)
                {
                    if (info.Kanalinfos[j].Kategorie != Kanalkategorie.Anzeige)
                        nkanaele++;
                }
            }

            Kanalinfos = new Kanalinfo[nkanaele];

            nkanaele = 0;

            // Second pass fills the array in controller order, then channel order, with the same
            // temperature filter as the counting pass.
            for (i = 0; i < ComPort.ControllerInfos.Count; i++)
            {
                ControllerInfo info = (ControllerInfo)ComPort.ControllerInfos[i];

                for (j = 0; j < info.Kanalinfos.Length; j++)
                {
                    if (info.Kanalinfos[j].Kategorie != Kanalkategorie.Anzeige)
                    {
                        Kanalinfos[nkanaele] = info.Kanalinfos[j];
                        nkanaele++;
                    }
                }
            }



            Sondeninfo = new Sondeninfo();

            Sondeninfo.Orientierung = Orientierung.Horizontal;
            Sondeninfo.VertUmschlag180Grad = true;
            Sondeninfo.HorizUmschlag180Grad = false;
            Sondeninfo.HorizUmschlagAnschlussvert = true;
            Sondeninfo.HorizUmschlag90Gradlinks = false;
            Sondeninfo.VertUmschlag180GradSchrittweise = false;

            // The checks are ordered, so an XYVorlaeufer controller wins over Gleitdeformeter,
            // which wins over Streckenmesssonde. A probe with none of them keeps the horizontal
            // settings set just above.
            if (ComPort.ControllerInfos.Enthalten(ControllerTyp.XYVorlaeufer))
            {
                Sondeninfo.Orientierung = Orientierung.Horizontal;
                Sondeninfo.HorizUmschlag180Grad = true;
                Sondeninfo.HorizUmschlagAnschlussvert = false;
                Sondeninfo.HorizUmschlag90Gradlinks = true;
            }
            else if (ComPort.ControllerInfos.Enthalten(ControllerTyp.Gleitdeformeter))
            {
                Sondeninfo.Orientierung = Orientierung.Vertikal;
                Sondeninfo.HorizUmschlagAnschlussvert = false;
                Sondeninfo.VertUmschlag180GradSchrittweise = true;
            }
            else if (ComPort.ControllerInfos.Enthalten(ControllerTyp.Streckenmesssonde))
            {
                Sondeninfo.HorizUmschlagAnschlussvert = false;
            }


            // A horizontal probe (the XY probe too) still defaults to vertical orientation. Vertical
            // probes default to their own orientation.
            if (Sondeninfo.Orientierung == Orientierung.Horizontal)
            {
                Sondeninfo.DefaultOrientierung = Orientierung.Vertikal;
            }
            else
            {
                Sondeninfo.DefaultOrientierung = Sondeninfo.Orientierung;
            }

            Sondeninfo.DefaultSchrittlaenge = 1.0;
            Sondeninfo.DefaultHorizMessfolge = MPMessfolge.mf01;
            Sondeninfo.DefaultVertMessfolge = MPMessfolge.mf01;
            Sondeninfo.DefaultHorizUmschlagtyp = MPUmschlagtyp.usKeiner;
            // Turning 90 degrees left takes precedence over connecting vertically. With neither
            // flag set, the horizontal reversal type stays mpStumpf.
            if (Sondeninfo.HorizUmschlag90Gradlinks)
            {
                Sondeninfo.DefaultHorizUmschlagtyp = MPUmschlagtyp.us90Gradlinks;
            }
            else if (Sondeninfo.HorizUmschlagAnschlussvert)
            {
                Sondeninfo.DefaultHorizUmschlagtyp = MPUmschlagtyp.usAnschlussvert;
            }
            Sondeninfo.DefaultVertUmschlagtyp = MPUmschlagtyp.usKeiner;
            // Only probes allowing a 180 degree vertical reversal default to the continuing swing
            // type. All others keep mpStumpf.
            if (Sondeninfo.VertUmschlag180Grad)
            {
                Sondeninfo.DefaultVertUmschlagtyp = MPUmschlagtyp.us180Grad;
            }

            return true;
        }
        #endregion

        #region ISteuerelemente

        public bool LeseSteuerelemente(out Steuerelement[] Steuerelemente)
        {
            int i, j = 0;
            int anz;

            // Sizing pass: only the first video controller counts. The result is 0, 1 (brightness)
            // or 2 (brightness plus side view), and the fill loop below must match it.
            for (i = 0; i < ComPort.ControllerInfos.Count; i++)
            {
                ControllerInfo info = (ControllerInfo)ComPort.ControllerInfos[i];

                if (info.Controller == ControllerTyp.Video)
                {
                    j++; // video vorhanden

                    if (info.Seitblickadapter) // video und seitblick
                        j++;

                    break;
                }
            }

            // With no video controller this is an empty array, and the method still returns true.
            Steuerelemente = new Steuerelement[j];

            anz = 0;



            // Fill pass: mirrors the sizing pass and stops after the first video controller, so
            // anz never exceeds the array length.
            for (i = 0; i < ComPort.ControllerInfos.Count; i++)
            {
                ControllerInfo info = (ControllerInfo)ComPort.ControllerInfos[i];

                if (info.Controller == ControllerTyp.Video)
                {


                    {
                        Steuerelement s = new Steuerelement();

                        s.AnzeigeName = TORSATRAResources.Videohelligkeit;
                        s.Default = "5";
                        // Element names 0 to 9 stand for 10% to 100% in steps of ten. The default
                        // "5" is therefore 60%.
                        s.Elementanzeigenamen = "10%;20%;30%;40%;50%;60%;70%;80%;90%;100%";
                        // The selected name is sent as Data to control ID 1 and parsed as an
                        // integer there.
                        s.Elementnamen = "0;1;2;3;4;5;6;7;8;9";
                        s.Orientierung = Orientierung.Horizontal;
                        s.SteuerelementID = 1;
                        s.Steuerelementtyp = Steuerelementtyp.ComboBox;

                        Steuerelemente[anz] = s;
                        anz++;
                    }

                    if (info.Seitblickadapter)
                    {
                        Steuerelement s = new Steuerelement();

                        s.AnzeigeName = TORSATRAResources.Seitblickadapter;
                        s.Default = "";
                        // The three buttons send 0, 1 or 2, which is cast to ComPortTORSATRA.Kommando
                        // in Befehl.
                        s.Elementanzeigenamen = "<;o;>";
                        s.Elementnamen = "0;1;2";
                        s.Orientierung = Orientierung.Horizontal;
                        s.SteuerelementID = 2;
                        s.Steuerelementtyp = Steuerelementtyp.Buttonlist;

                        Steuerelemente[anz] = s;
                        anz++;
                    }

                    break;
                }
            }


            return true;
        }



        /// <summary>
        /// Steuerelement ausführen (wenn vorhanden)
        /// </summary>
        /// <param name="SteuerelementID">ID das Steuerelements</param>
        /// <param name="Data">Je nach Steuerelement einzugebende Daten; i. d. R. vorher von der Messanlage eingelesen</param>
        /// <returns></returns>
        public bool SteuerelementAusfuehren(int SteuerelementID, string Data)
        {
            int ParamInt1 = 0;
            int ParamInt2 = 0;
            double ParamDouble = 0.0;
            string ParamStr = "";


            // Control IDs 1 and 2 go to bus address 15 (video). IDs 3 and 4 go to bus address 5
            // (positioning axis). Any other ID returns false.
            switch (SteuerelementID)
            {
                case 1:
                    // Convert.ToInt32 returns 0 for null and throws on non-numeric text. The
                    // exception is not caught here.
                    ParamInt1 = Convert.ToInt32(Data);
                    return Befehl(15, 0, ref ParamInt1, ref ParamInt2, ref ParamDouble, ref ParamStr);

                case 2:
                    ParamInt1 = Convert.ToInt32(Data);
                    return Befehl(15, 1, ref ParamInt1, ref ParamInt2, ref ParamDouble, ref ParamStr);

                case 3:
                    // Data is the target position as text. It is parsed with the current culture,
                    // so the decimal separator must match it.
                    ParamDouble = Convert.ToDouble(Data);
                    return Befehl(5, 0, ref ParamInt1, ref ParamInt2, ref ParamDouble, ref ParamStr);

                case 4:
                    // Control 4 needs no data and moves the axis back to position 0.
                    return Befehl(5, 1, ref ParamInt1, ref ParamInt2, ref ParamDouble, ref ParamStr);
            }

            return false;
        }
        #endregion

        #region IBefehl

        /// <summary>
        /// Führt einen Befehl an die Sonde aus.
        /// </summary>
        /// <param name="Busadresse"></param>
        /// <param name="Befehl"></param>
        /// <param name="ParamInt1"></param>
        /// <param name="ParamInt2"></param>
        /// <param name="ParamDouble"></param>
        /// <param name="ParamStr"></param>
        /// <returns></returns>
        public bool Befehl(int Busadresse, int Befehl, ref int ParamInt1, ref int ParamInt2, ref double ParamDouble, ref string ParamStr)
        {
            // Commands are picked by the pair of bus address and command number. Any pair not
            // listed returns false.
            if ((Busadresse == 15) && (Befehl == 0))
            {
                // The video commands report true whatever the port does. The axis commands below
                // pass on the port's result.
                ComPort.SetVideoHelligkeit(ParamInt1);
                return true;
            }

            if ((Busadresse == 15) && (Befehl == 1))
            {
                ComPort.SetVideoSeitblickadpater((ComPortTORSATRA.Kommando)ParamInt1);
                return true;
            }
            if ((Busadresse == 5) && (Befehl == 0))
            {
                return ComPort.SetT4Position(ParamDouble);

            }

            if ((Busadresse == 5) && (Befehl == 1))
            {
                // Command 1 on bus 5 is the same as moving to position 0.
                return ComPort.SetT4Position(0);
            }

            return false;
        }
        #endregion

        #region IMesswerte

        bool IMesswerte.LeseMesswerte(int[] Messkanaele, DriverContainer Parameter, CallbackMesswerte CallbackMV, CallbackMeldungen CallbackMsg)
        {
            int anzkan = 0;

            // The host's channel list ends at the first negative entry, so only the channels
            // before it are used. For example, {3, 5, -1, 7} gives two channels, 3 and 5, and the
            // 7 is ignored.
            while (anzkan < Messkanaele.Length && Messkanaele[anzkan] >= 0)
            {
                anzkan++;
            }

            // An empty list, or one whose first entry is negative, returns false before the port
            // is touched.
            if (anzkan == 0)
            {
                return false;
            }


            // Copy the leading channels into an exactly sized array so the port gets no terminator
            // or trailing entries.
            int[] MessKanaeleExakt = new int[anzkan];

            for (int i = 0; i < anzkan; i++)
            {
                MessKanaeleExakt[i] = Messkanaele[i];
            }

            return ComPort.Messen(MessKanaeleExakt, CallbackMV);
        }
        #endregion

        #region IParameters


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

        public bool TesteParameter(string Messanlagename, string Arrayname, string Index, DriverContainer Parameter, out bool Testergebnis, out string FehlerParameter)
        {
            Testergebnis = false;
            FehlerParameter = null;

            return false;
        }

        public bool LeseParameterarrays(string Messanlagename, out Parameterarray[] parameterarrays)
        {
            parameterarrays = new Parameterarray[1];

            int nAnz = 0;
            parameterarrays[nAnz].Name = cMeasuringPoints;
            parameterarrays[nAnz].Anzeigename = cMeasuringPoints;
            parameterarrays[nAnz].Indexname = "MeasuringPointsNo";
            parameterarrays[nAnz].Indexanzeigename = "Messstellennr.";
            // Anwender index type: the host may change the index range within the limits given
            // here.
            parameterarrays[nAnz].Indextyp = ParameterIndextyp.IntegerStatisch; // Indexwertebereich vom Treiber modifizierbar;
            parameterarrays[nAnz].Minimum = 1;
            // Measuring point numbers range from 1 to 64.
            parameterarrays[nAnz].Maximum = 64;
            parameterarrays[nAnz].Minimumdefault = 1;
            parameterarrays[nAnz].Maximumdefault = 64;
            parameterarrays[nAnz].Messstellenarray = true;
            nAnz++;



            return true;
        }



        public bool LeseParameterstruktur(string Messanlagename, string Arrayname, out Parameterstruktur parameterstruktur)
        {
            parameterstruktur = new Parameterstruktur();
            parameterstruktur.Bedingungen = "";

            // Only Direktmessung has a parameter structure, and it has no elements. Every other
            // array name, including the measuring points array, returns false.
            if (Arrayname == cDirektmessung)
            {
                parameterstruktur.Elemente = new Strukturelement[0];


                return true;
            }

            return false;
        }
        #endregion


        #region ISprachen

        /// <summary>
        /// Any language is accepted, and the call does not change anything.
        /// </summary>
        public bool SetzeSprache(uint Sprache)
        {
            return true;
        }

        public bool UnterstuetzteSprachen(out uint[] Sprachen)
        {
            // These language IDs are reported as supported. SetzeSprache accepts other values as
            // well.
            Sprachen = new uint[6] { 7, 9, 12, 10, 5, 25 };

            return true;
        }

        #endregion
    }
}
