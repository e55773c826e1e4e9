/*
 * Simulates a measuring-device driver: it reports fixed identity, version and capability data,
 * offers five fixed measuring projects, and produces random readings for the selected project
 * through a caller-supplied callback. The host first calls DLLInit1 to get a number, then DLLInit2
 * with a key derived from it and the two window callbacks; Initialisierung refuses to run unless
 * that key matched. SetzeMessprojekt stores the current project name, and both LeseAnzahlMesswerte
 * and LeseMesswerte switch on that stored name. LeseMessprojekte changes that same name as a side
 * effect. Errors go through SimpleMeldungsfensterCallback into two fields, which LetzterFehler
 * reads and LoescheFehler clears.
 */
using System;
using SELDANOR.Drivers;

namespace VMGSimulation
{
    /// <summary>
    /// Chooses what SimpleMeldungsfensterCallback does with a message: AnzeigenFehlersetzen records
    /// it as the last error and shows it, Anzeigen only shows it, and Fehlersetzen only records it
    /// without showing anything.
    /// </summary>
    public enum MeldungsfensterAktion
    {
        AnzeigenFehlersetzen = 0,
        Anzeigen = 1,
        Fehlersetzen = 2
    }

    /// <summary>
    /// All host-facing methods return a bool success flag and pass data through out parameters. The
    /// wait-window and message-window wrappers invoke delegates that only DLLInit2 stores, so
    /// DLLInit2 must run before any method that uses them, such as Initialisierung or
    /// LeseMesswerte.
    /// </summary>
    public class MessanlageVMGSimulation : IVersion, IMessanlagen, IVerbindung, IEigenschaften, IZeit, IMesswertspeicher, IMenue, IInitialisierung, IFehler, IMessprojekte, IParameters
    {
        private const string MessanlageName = "VMGSimulation";
        /// <summary>
        /// Passed as the window title with every wait-window and message-window call, so the host
        /// can tell which driver is speaking.
        /// </summary>
        private const string MessanlageAnzeigename = "VMG Simulation";
        /// <summary>
        /// Name of the only parameter array that LeseParameterarrays lists. LeseParameterstruktur
        /// matches against this same constant, so the two must stay equal.
        /// </summary>
        private const string cMeasuringProjects = "MeasuringProjects";
        /// <summary>
        /// LeseParameterstruktur accepts this array name and gives it an empty structure, although
        /// LeseParameterarrays does not list it.
        /// </summary>
        private const string cDirektmessung = "Direktmessung";
        /// <summary>
        /// Action id shared by the single menu entry in LeseMenue and the check in
        /// AktionAusfuehren; both must use the same value for the menu entry to succeed.
        /// </summary>
        private const int CMA_akStatuslesen = 10;

        private MeldungsfensterCallback mymeldungsfensterCallback;
        private WartenfensterCallback mywartenfensterCallback;
        /// <summary>
        /// Together with LetzterFehlertext, holds only the most recent error; an empty text means
        /// no error is pending, and LetzterFehler tests the text, not this id.
        /// </summary>
        private int LetzteFunktionID;
        private string LetzterFehlertext = "";
        /// <summary>
        /// Index into the array that UnterstuetzteMessanlagen builds; that array has one entry, so
        /// 0 is the only valid value. Initialisierung resets it to 0.
        /// </summary>
        private int AktuelleMessanlageIdx;
        private string? Treiberdatenverzeichnis;
        /// <summary>
        /// Name of the selected measuring project. It stays null until SetzeMessprojekt or
        /// LeseMessprojekte sets it; null or an unknown name matches no case in the count and
        /// reading switches.
        /// </summary>
        private string? AktMessprojektname;
        /// <summary>
        /// When true, messages are still recorded as errors but the message window is not shown,
        /// and SimpleMeldungsfensterCallback returns 0.
        /// </summary>
        private bool Stumm;
        /// <summary>
        /// Starts as an empty container, is replaced by a container built from the init parameters
        /// in Initialisierung, and is handed back in Finalisierung.
        /// </summary>
        private DriverContainer SaveInitParameter = new DriverContainer();
        /// <summary>
        /// Number obtained in DLLInit1. DLLInit2 encodes it and compares the result with the host's
        /// key.
        /// </summary>
        private long CryptNo;
        /// <summary>
        /// True only after DLLInit2 received the matching key; Initialisierung checks it and fails
        /// without it.
        /// </summary>
        private bool Authentification;

        /// <summary>
        /// Binding to the C runtime's _controlfp, which changes only the floating-point control
        /// bits selected by the mask argument to the bits of the new value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("msvcrt.dll")]
        static extern int _controlfp(int IN_New, int IN_Mask);

        /// <summary>
        /// Mask that selects the floating-point exception-mask bits of the control word.
        /// </summary>
        const int _MCW_EW = 0x0008001F;
        /// <summary>
        /// Exception-mask bit for invalid floating-point operations.
        /// </summary>
        const int _EM_INVALID = 0x00000010;

        /// <summary>
        /// Nothing is set up here; the driver gets its state from DLLInit1, DLLInit2 and
        /// Initialisierung, in that order.
        /// </summary>
        public MessanlageVMGSimulation()
        {
        }

        /// <summary>
        /// Overwrites both fields, so only the latest error survives; earlier ones are lost.
        /// </summary>
        private void SetzeFehler(int FunktionID, string Fehlertext)
        {
            this.LetzteFunktionID = FunktionID;
            this.LetzterFehlertext = Fehlertext;
        }

        /// <summary>
        /// Forwards to the host's wait-window delegate and inserts the display name as the title
        /// argument, so callers pass only action, text and percentage.
        /// </summary>
        public bool SimpleWartenfensterCallback(int Aktion, string Text, double Prozent)
        {
            return this.mywartenfensterCallback(Aktion, MessanlageAnzeigename, Text, Prozent);
        }

        /// <summary>
        /// Traces the action. With AnzeigenFehlersetzen the error is recorded and, unless Stumm,
        /// shown. With Anzeigen it is only shown. With Fehlersetzen it is only recorded and the
        /// result stays 0. The return value is whatever the host's message delegate returns, or 0
        /// when nothing is shown.
        /// </summary>
        public int SimpleMeldungsfensterCallback(MeldungsfensterAktion Aktion, int FunktionID, string Text, int Typ, int Buttons, int HelpCtx)
        {
            int Result = 0;

            if (Aktion != MeldungsfensterAktion.Anzeigen)
                SetzeFehler(FunktionID, Text);

            if (!Stumm && Aktion != MeldungsfensterAktion.Fehlersetzen)
                Result = this.mymeldungsfensterCallback(MessanlageAnzeigename, Text, Typ, Buttons, HelpCtx);

            return Result;
        }

        /// <summary>
        /// Reports fixed interface and driver version data taken from the shared constants and
        /// literals. It always returns true.
        /// </summary>
        public bool DLL_Version_Belrenex(out DLL_SchnittstelleID SchnittstelleID, out int SchnittstelleHauptversion, out int SchnittstelleUnterversion, out int DLLHauptversion, out int DLLUnterversion, out DateTime DLLVersionsdatum)
        {
            SchnittstelleID = DLL_SchnittstelleID.Messanlage;
            SchnittstelleHauptversion = Konstanten.Schnittstellehauptversion;
            SchnittstelleUnterversion = Konstanten.Schnittstelleunterversion;
            DLLHauptversion = 0x3;
            DLLUnterversion = 0x1;
            DLLVersionsdatum = new DateTime(2010, 6, 23);
            return true;
        }

        /// <summary>
        /// Lists exactly one device version. AktuelleMessanlagename indexes this array with
        /// AktuelleMessanlageIdx, so adding entries changes which indices are valid there.
        /// </summary>
        public bool UnterstuetzteMessanlagen(out Messanlageversion[] Messanlageversionen)
        {
            Messanlageversionen = new Messanlageversion[1];
            Messanlageversionen[0].Name = "VMG Simulation 1.0";
            Messanlageversionen[0].Anzeigename = "VMG Simulation 1.0";
            return true;
        }

        /// <summary>
        /// Fills the family description with fixed strings; the Name and Anzeigename values are the
        /// same constants used elsewhere as identity and window title.
        /// </summary>
        public bool Messanlagenfamilie(out Messanlagenfamilieninfo messanlagenfamilieninfo)
        {
            messanlagenfamilieninfo.Name = MessanlageName;
            messanlagenfamilieninfo.Anzeigename = MessanlageAnzeigename;
            messanlagenfamilieninfo.Beschreibung = "Vielfachmessgerät";
            messanlagenfamilieninfo.Hersteller = "Beispielfirma AG";
            messanlagenfamilieninfo.Geraetebezeichnung = "Messgerät";
            return true;
        }

        /// <summary>
        /// Shows the wait window, checks the authentication result from DLLInit2, stores the init
        /// parameters and then blocks the calling thread for one second before reporting success.
        /// The finally block hides the wait window on every exit, including the early failure
        /// return.
        /// </summary>
        public bool Initialisierung(DriverContainer initparameter, DriverContainer programmparameter)
        {
            // Opened before the try so the finally block below closes it whether the method
            // succeeds, fails or throws.
            this.SimpleWartenfensterCallback(Konstanten.wfAnzeigenText, "Verbindung herstellen...", 0); // wafAbwarten
            try
            {
                if (this.Authentification == false)
                {
                    // Uses AnzeigenFehlersetzen, so the failure is both shown and recorded under
                    // the initialisation function id. A later LetzterFehler call therefore reports
                    // it.
                    this.SimpleMeldungsfensterCallback(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, "Unbekannter Fehler", Konstanten.tyFehler, Konstanten.btsOk, 0);
                    return false;
                }

                this.AktuelleMessanlageIdx = 0;
                // Kept so that Finalisierung can give the parameters back to the host.
                this.SaveInitParameter = new DriverContainer(initparameter);
                System.Threading.Thread.Sleep(1000);

                return true;
            }
            finally
            {
                this.SimpleWartenfensterCallback(Konstanten.wfVerbergen, "", 0); // wafEnde
            }
        }

        /// <summary>
        /// Rebuilds the list of supported versions and returns the name at the current index. With
        /// the single entry and index 0 the result is "VMG Simulation 1.0".
        /// </summary>
        public bool AktuelleMessanlagename(out string Messanlagename)
        {
            Messanlageversion[] MessanlageVersionen;
            UnterstuetzteMessanlagen(out MessanlageVersionen);
            Messanlagename = MessanlageVersionen[this.AktuelleMessanlageIdx].Name;
            return true;
        }

        /// <summary>
        /// Passes the container saved in Initialisierung and the caller's container to
        /// DriverContainer.DeepCopy. Before any Initialisierung the saved container is the empty
        /// one from the field initializer.
        /// </summary>
        public bool Finalisierung(DriverContainer initparameter)
        {
            DriverContainer.DeepCopy(this.SaveInitParameter, initparameter);
            return true;
        }

        /// <summary>
        /// Describes three communication settings in the "Kommunikation" section. The array length
        /// of 3 must match the number of blocks, because idx ends at 2. Elementnamen and
        /// Elementanzeigenamen are semicolon lists paired by position, so "vfSeriell" is shown as
        /// "Serielle Schnittstelle", and each Default is taken from its own list.
        /// </summary>
        public bool LeseInitparameterstruktur(out Parameterstruktur parameterstruktur)
        {
            int idx = 0;
            parameterstruktur = new Parameterstruktur();
            parameterstruktur.Bedingungen = "";
            parameterstruktur.Elemente = new Strukturelement[3];
            parameterstruktur.Elemente[idx].Name = "Verfahren";
            parameterstruktur.Elemente[idx].Anzeigename = "Verfahren";
            parameterstruktur.Elemente[idx].Typ = Strukturelementtyp.String;
            parameterstruktur.Elemente[idx].HelpContext = 0;
            parameterstruktur.Elemente[idx].Visible = "";
            parameterstruktur.Elemente[idx].Section = "Kommunikation";
            parameterstruktur.Elemente[idx].ReadOnly = "";
            parameterstruktur.Elemente[idx].Default = "vfSeriell";
            parameterstruktur.Elemente[idx].Laenge = 0;
            parameterstruktur.Elemente[idx].Minimum = "";
            parameterstruktur.Elemente[idx].Maximum = "";
            parameterstruktur.Elemente[idx].Nachkommastellen = "0";
            parameterstruktur.Elemente[idx].Nachschlagearray = "";
            parameterstruktur.Elemente[idx].Nachschlageanzeigefeld = "";
            parameterstruktur.Elemente[idx].zeitaufloesung = default;
            parameterstruktur.Elemente[idx].Elementnamen = "vfSeriell;vfHayesModem";
            parameterstruktur.Elemente[idx].Elementanzeigenamen = "Serielle Schnittstelle;Hayes-Modem";
            idx++;
            // Integer setting limited to the range 1 to 32, with a default of 1; it has no choice
            // list, so both name lists are empty.
            parameterstruktur.Elemente[idx].Name = "Schnittstelle";
            parameterstruktur.Elemente[idx].Anzeigename = "Schnittstelle";
            parameterstruktur.Elemente[idx].Typ = Strukturelementtyp.Integer;
            parameterstruktur.Elemente[idx].HelpContext = 0;
            parameterstruktur.Elemente[idx].Visible = "";
            parameterstruktur.Elemente[idx].Section = "Kommunikation";
            parameterstruktur.Elemente[idx].ReadOnly = "";
            parameterstruktur.Elemente[idx].Default = "1";
            parameterstruktur.Elemente[idx].Laenge = 0;
            parameterstruktur.Elemente[idx].Minimum = "1";
            parameterstruktur.Elemente[idx].Maximum = "32";
            parameterstruktur.Elemente[idx].Nachkommastellen = "0";
            parameterstruktur.Elemente[idx].Nachschlagearray = "";
            parameterstruktur.Elemente[idx].Nachschlageanzeigefeld = "";
            parameterstruktur.Elemente[idx].zeitaufloesung = default;
            parameterstruktur.Elemente[idx].Elementnamen = "";
            parameterstruktur.Elemente[idx].Elementanzeigenamen = "";
            idx++;
            // Baud rate is typed as a string and restricted to the five listed values; the default
            // "9600" is the last of them.
            parameterstruktur.Elemente[idx].Name = "Baudrate";
            parameterstruktur.Elemente[idx].Anzeigename = "Baudrate";
            parameterstruktur.Elemente[idx].Typ = Strukturelementtyp.String;
            parameterstruktur.Elemente[idx].HelpContext = 0;
            parameterstruktur.Elemente[idx].Visible = "";
            parameterstruktur.Elemente[idx].Section = "Kommunikation";
            parameterstruktur.Elemente[idx].ReadOnly = "";
            parameterstruktur.Elemente[idx].Default = "9600";
            parameterstruktur.Elemente[idx].Laenge = 0;
            parameterstruktur.Elemente[idx].Minimum = "";
            parameterstruktur.Elemente[idx].Maximum = "";
            parameterstruktur.Elemente[idx].Nachkommastellen = "0";
            parameterstruktur.Elemente[idx].Nachschlagearray = "";
            parameterstruktur.Elemente[idx].Nachschlageanzeigefeld = "";
            parameterstruktur.Elemente[idx].zeitaufloesung = default;
            parameterstruktur.Elemente[idx].Elementnamen = "300;1200;2400;4800;9600";
            parameterstruktur.Elemente[idx].Elementanzeigenamen = "300;1200;2400;4800;9600";
            return true;
        }

        /// <summary>
        /// Ignores the device name and answers from a fixed table: reading time, setting time,
        /// parameter backup, measuring projects and reading values are reported as present. Every
        /// other listed id and any unknown id gives false. The method itself returns true in every
        /// case, so callers must check vorhanden, not the return value.
        /// </summary>
        public bool Eigenschaftvorhanden(string Messanlagename, int Eigenschaft, out bool vorhanden)
        {
            switch (Eigenschaft)
            {
                case Konstanten.egLeseZeit:
                    vorhanden = true;
                    break;
                case Konstanten.egSetzeZeit:
                    vorhanden = true;
                    break;
                case Konstanten.egParametersicherung:
                    vorhanden = true;
                    break;
                case Konstanten.egMessprojekteVorhanden:
                    vorhanden = true;
                    break;
                case Konstanten.egMeldungenVorhanden:
                    vorhanden = false;
                    break;
                case Konstanten.egLeseMesswerteDirekt:
                    vorhanden = false;
                    break;
                case Konstanten.egAutoLesenMoeglich:
                    vorhanden = false;
                    break;
                // Matches SchreibeMesswerte, which returns false.
                case Konstanten.egSchreibeMesswerte:
                    vorhanden = false;
                    break;
                case Konstanten.egLeseMesswerte:
                    vorhanden = true;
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
                // Matches LoescheMesswerte, which returns false.
                case Konstanten.egLoescheMesswerte:
                    vorhanden = false;
                    break;
                case Konstanten.egSchreibeMeldungen:
                    vorhanden = false;
                    break;
                default:
                    vorhanden = false;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns the local clock of the host computer as the device time.
        /// </summary>
        public bool LeseZeit(out DateTime Zeit)
        {
            Zeit = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Accepts any time and discards it, reporting success so that the advertised set-time
        /// capability does not fail.
        /// </summary>
        public bool SetzeZeit(DateTime Zeit)
        {
            return true;
        }

        /// <summary>
        /// Builds five fixed projects. Each date is the UTC day idx*2 days back at 12:00; for
        /// example idx 3 gives the day six days ago. Counts come from selecting each name and
        /// calling LeseAnzahlMesswerte, which leaves AktMessprojektname set to "Linienmessung 3"
        /// afterwards. Callers must therefore call SetzeMessprojekt again before LeseMesswerte. The
        /// names must match the case labels in LeseAnzahlMesswerte and LeseMesswerte exactly, or
        /// the counts come back as -1.
        /// </summary>
        public bool LeseMessprojekte(out Messprojekt[] Messprojekte)
        {
            int idx = 0;
            // Elements of this new array start with default values, so fields not set below, such
            // as Umschlagmessung for the data-logger entries, stay at their defaults.
            Messprojekte = new Messprojekt[5];
            DateTime Jetzt = DateTime.UtcNow;
            // With idx 0 this subtracts nothing, so the first project is dated today at noon.
            DateTime Tag = Jetzt.AddDays(-idx * 2);

            Messprojekte[idx].Name = "Messung Datenlogger 1";
            Messprojekte[idx].Zeit = new DateTime(Tag.Year, Tag.Month, Tag.Day, 12, 0, 0);
            Messprojekte[idx].Datentyp = MPDatentyp.Datalogger;
            Messprojekte[idx].Messfolge = MPMessfolge.mf01;
            Messprojekte[idx].Nullmessung = default;
            Messprojekte[idx].Schrittlaenge = 1.0;
            Messprojekte[idx].Messlaenge = 20.0;
            // Selects this project only so that the following count lookup answers for it.
            this.SetzeMessprojekt("", "", Messprojekte[idx].Name);
            LeseAnzahlMesswerte(out long AnzahlUebertragen, out long Anzahl);
            // The long counts fit easily in int here; the largest is 600.
            Messprojekte[idx].AnzahlUebertragen = (int)AnzahlUebertragen;
            Messprojekte[idx].Anzahl = (int)Anzahl;
            Messprojekte[idx].MessprojektStatus = MPMessprojektStatus.msVeraendert;
            idx++;

            Tag = Jetzt.AddDays(-idx * 2);
            Messprojekte[idx].Name = "Messung Datenlogger 2";
            Messprojekte[idx].Zeit = new DateTime(Tag.Year, Tag.Month, Tag.Day, 12, 0, 0);
            Messprojekte[idx].Datentyp = MPDatentyp.Datalogger;
            Messprojekte[idx].Messfolge = MPMessfolge.mf01;
            Messprojekte[idx].Nullmessung = default;
            Messprojekte[idx].Schrittlaenge = 1.0;
            Messprojekte[idx].Messlaenge = 20.0;
            this.SetzeMessprojekt("", "", Messprojekte[idx].Name);
            LeseAnzahlMesswerte(out AnzahlUebertragen, out Anzahl);
            Messprojekte[idx].AnzahlUebertragen = (int)AnzahlUebertragen;
            Messprojekte[idx].Anzahl = (int)Anzahl;
            Messprojekte[idx].MessprojektStatus = MPMessprojektStatus.msUnveraendert;
            idx++;

            Tag = Jetzt.AddDays(-idx * 2);
            Messprojekte[idx].Name = "Linienmessung 1";
            Messprojekte[idx].Zeit = new DateTime(Tag.Year, Tag.Month, Tag.Day, 12, 0, 0);
            Messprojekte[idx].Datentyp = MPDatentyp.Linienmessprogramm;
            Messprojekte[idx].Messfolge = MPMessfolge.mf01;
            // Only the line-measurement projects set the reversal fields; the data-logger entries
            // keep their defaults.
            Messprojekte[idx].Umschlagmessung = false;
            Messprojekte[idx].Umschlagtyp = MPUmschlagtyp.usKeiner;
            Messprojekte[idx].Nullmessung = default;
            Messprojekte[idx].Schrittlaenge = 1.0;
            Messprojekte[idx].Messlaenge = 20.0;
            this.SetzeMessprojekt("", "", Messprojekte[idx].Name);
            LeseAnzahlMesswerte(out AnzahlUebertragen, out Anzahl);
            Messprojekte[idx].AnzahlUebertragen = (int)AnzahlUebertragen;
            Messprojekte[idx].Anzahl = (int)Anzahl;
            Messprojekte[idx].MessprojektStatus = MPMessprojektStatus.msVeraendert;
            idx++;

            Tag = Jetzt.AddDays(-idx * 2);
            Messprojekte[idx].Name = "Linienmessung 2";
            Messprojekte[idx].Zeit = new DateTime(Tag.Year, Tag.Month, Tag.Day, 12, 0, 0);
            Messprojekte[idx].Datentyp = MPDatentyp.Linienmessprogramm;
            Messprojekte[idx].Messfolge = MPMessfolge.mf10u10;
            Messprojekte[idx].Umschlagmessung = true;
            Messprojekte[idx].Umschlagtyp = MPUmschlagtyp.us180Grad;
            Messprojekte[idx].Nullmessung = default;
            // Half-metre steps over 10 m give 20 depths; LeseMesswerte produces 80 readings for
            // this project, one per sensor per direction.
            Messprojekte[idx].Schrittlaenge = 0.5;
            Messprojekte[idx].Messlaenge = 10.0;
            this.SetzeMessprojekt("", "", Messprojekte[idx].Name);
            LeseAnzahlMesswerte(out AnzahlUebertragen, out Anzahl);
            Messprojekte[idx].AnzahlUebertragen = (int)AnzahlUebertragen;
            Messprojekte[idx].Anzahl = (int)Anzahl;
            Messprojekte[idx].MessprojektStatus = MPMessprojektStatus.msVeraendert;
            idx++;

            Tag = Jetzt.AddDays(-idx * 2);
            Messprojekte[idx].Name = "Linienmessung 3";
            Messprojekte[idx].Zeit = new DateTime(Tag.Year, Tag.Month, Tag.Day, 12, 0, 0);
            Messprojekte[idx].Datentyp = MPDatentyp.Linienmessprogramm;
            Messprojekte[idx].Messfolge = MPMessfolge.mf0110u0110;
            Messprojekte[idx].Umschlagmessung = false;
            Messprojekte[idx].Umschlagtyp = MPUmschlagtyp.usKeiner;
            Messprojekte[idx].Nullmessung = default;
            Messprojekte[idx].Schrittlaenge = 0.5;
            Messprojekte[idx].Messlaenge = 10.0;
            this.SetzeMessprojekt("", "", Messprojekte[idx].Name);
            LeseAnzahlMesswerte(out AnzahlUebertragen, out Anzahl);
            Messprojekte[idx].AnzahlUebertragen = (int)AnzahlUebertragen;
            Messprojekte[idx].Anzahl = (int)Anzahl;
            Messprojekte[idx].MessprojektStatus = MPMessprojektStatus.msUnveraendert;
            idx++;

            return true;
        }

        /// <summary>
        /// Only the project name is kept; the project and level names are ignored. No check is
        /// made, so an unknown name is accepted and later gives -1 counts and matches no reading
        /// case.
        /// </summary>
        public bool SetzeMessprojekt(string Projektname, string Messpegelname, string Messprojektname)
        {
            this.AktMessprojektname = Messprojektname;
            return true;
        }

        /// <summary>
        /// Starts both counts at -1 so that a null or unknown project name reports -1/-1. Known
        /// names give fixed pairs; for example "Messung Datenlogger 1" reports 50 of 300 values as
        /// transferred. Always returns true.
        /// </summary>
        public bool LeseAnzahlMesswerte(out long AnzahlUebertragen, out long Anzahl)
        {
            AnzahlUebertragen = -1;
            Anzahl = -1;

            switch (this.AktMessprojektname)
            {
                case "Messung Datenlogger 1":
                    AnzahlUebertragen = 50;
                    Anzahl = 300;
                    break;
                case "Messung Datenlogger 2":
                    AnzahlUebertragen = 600;
                    Anzahl = 600;
                    break;
                case "Linienmessung 1":
                    AnzahlUebertragen = 0;
                    Anzahl = 40;
                    break;
                case "Linienmessung 2":
                    AnzahlUebertragen = 0;
                    Anzahl = 80;
                    break;
                case "Linienmessung 3":
                    AnzahlUebertragen = 0;
                    Anzahl = 160;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Always fails, in line with the deleting capability that Eigenschaftvorhanden reports as
        /// absent.
        /// </summary>
        public bool LoescheMesswerte(long Anzahl)
        {
            return false;
        }

        /// <summary>
        /// Always fails, in line with the writing capability that Eigenschaftvorhanden reports as
        /// absent.
        /// </summary>
        public bool SchreibeMesswerte(long Anzahl, CallbackSchreibeMesswerte Callback)
        {
            return false;
        }

        /// <summary>
        /// Generates readings i = Start to Start+Anzahl-1 for the selected project and passes each
        /// one to Callback with true. The wait window is shown at the start and hidden in the
        /// finally block even if Callback throws. The method reports true regardless of how many
        /// readings were produced.
        /// </summary>
        public bool LeseMesswerte(long Start, long Anzahl, CallbackMesswerte Callback)
        {
            long AnzahlUebertragen = 0;
            bool Ok = true;

            this.SimpleWartenfensterCallback(93, $"Messprojekt '{this.AktMessprojektname}' übertragen...", 0);

            try
            {
                // -1 means "all": the total comes from the stored project and reading starts at 0.
                // For an unknown project the total is -1, so the loop runs zero times.
                if (Anzahl == -1)
                {
                    Ok = this.LeseAnzahlMesswerte(out AnzahlUebertragen, out Anzahl);
                    Start = 0;
                }

                double urwert = 0;
                Random random = new Random();
                DateTime datum = DateTime.Now.AddMinutes(-5 * Anzahl);

                // Declared outside the loop, so fields set by one project case persist into later
                // iterations; with an unknown project name and an explicit count, every record
                // keeps these defaults.
                MesswertRec messwert = default;

                // Ok is true after LeseAnzahlMesswerte in every shown case, so the loop length is
                // set only by Start and Anzahl.
                for (int i = (int)Start; i < Start + Anzahl && Ok; ++i)
                {
                    switch (AktMessprojektname)
                    {
                        case "Messung Datenlogger 1":
                            messwert.Messungtyp = 0;
                            messwert.Tiefe = 0;
                            // Cycles through three channels: i = 0, 1, 2, 3 give channels 1, 2, 3,
                            // 1. NextDouble lies in [0, 1), so channel 1 yields values in [0, 2)
                            // bar.
                            messwert.Messkanal = (i % 3) + 1;
                            switch (messwert.Messkanal)
                            {
                                case 1: // Druck (relativ)
                                    messwert.Kategorie = 1;
                                    messwert.Einheit = "bar";
                                    messwert.Messwert = random.NextDouble() * 2.0;
                                    messwert.Nachkommastellen = 2;
                                    break;
                                case 2: // Niveau
                                    messwert.Kategorie = 3;
                                    messwert.Einheit = "mm";
                                    messwert.Messwert = random.NextDouble() * 10.0;
                                    messwert.Nachkommastellen = 1;
                                    break;
                                case 3: // Temperatur
                                    messwert.Kategorie = 4;
                                    messwert.Einheit = "°C";
                                    messwert.Messwert = 20 + random.NextDouble() * 2.0;
                                    messwert.Nachkommastellen = 1;
                                    break;
                            }
                            break;
                        case "Messung Datenlogger 2":
                            messwert.Messungtyp = 0;
                            messwert.Tiefe = 0;
                            // Alternates between two channels: even i gives channel 1 and odd i
                            // gives channel 2.
                            messwert.Messkanal = (i % 2) + 1;
                            switch (messwert.Messkanal)
                            {
                                case 1: // Druck (absolut)
                                    messwert.Kategorie = 1;
                                    messwert.Einheit = "mbar";
                                    messwert.Messwert = random.NextDouble() * 200.0;
                                    messwert.Nachkommastellen = 0;
                                    break;
                                case 2: // Temperatur
                                    messwert.Kategorie = 4;
                                    messwert.Einheit = "K";
                                    // Temperature in kelvin lies in [293, 298).
                                    messwert.Messwert = 293 + random.NextDouble() * 5.0;
                                    messwert.Nachkommastellen = 1;
                                    break;
                            }
                            break;
                        case "Linienmessung 1":
                            // Two readings per depth, one per sensor: i = 0 and 1 give depth 1,
                            // and i = 2 and 3 give depth 2. The 40 readings therefore cover depths
                            // 1 to 20, matching the 20 m length with 1 m steps in
                            // LeseMessprojekte.
                            messwert.Tiefe = Math.Floor((double)i / 2) + 1;
                            messwert.Messkanal = (i % 2) + 1;
                            switch (messwert.Messkanal)
                            {
                                case 1: // Vertikalsensor 1
                                    messwert.Messungtyp = 1;
                                    messwert.Kategorie = 1001;
                                    messwert.Einheit = "mm/m";
                                    // 2000/10000 is 0.2, so readings lie in [0.4, 0.6).
                                    messwert.Messwert = 0.4 + random.NextDouble() * 2000.0 / 10000.0;
                                    messwert.Nachkommastellen = 1;
                                    break;
                                case 2: // Vertikalsensor 2
                                    messwert.Messungtyp = 1;
                                    messwert.Kategorie = 1002;
                                    messwert.Einheit = "mm/m";
                                    messwert.Messwert = 0.4 + random.NextDouble() * 2000.0 / 10000.0;
                                    messwert.Nachkommastellen = 1;
                                    break;
                            }
                            break;
                        case "Linienmessung 2":
                            {
                                // A loading step is one pair of channel readings, and j alternates
                                // between the two directions per step. Trace: i 0 and 1 give step
                                // 0, j 1, depth 10; i 2 and 3 give step 1, j 2, depth 10; i 4 and
                                // 5 give step 2, j 1, depth 9.5. The 80 readings form 40 steps and
                                // 20 depths, from 10 down to 0.5.
                                int loadingstep = i / 2;
                                int j = (loadingstep % 2) + 1;
                                messwert.Tiefe = 10 - Math.Floor((double)loadingstep / 2) * 0.5;
                                messwert.Messkanal = (i % 2) + 1;
                                switch (messwert.Messkanal)
                                {
                                    case 1: // Vertikalsensor 1
                                        // The first direction is recorded as measurement type 1
                                        // and the second as type 12, and the second direction's
                                        // value is negated below.
                                        if (j == 1)
                                            messwert.Messungtyp = 1;
                                        else
                                            messwert.Messungtyp = 12;
                                        messwert.Kategorie = 1001;
                                        messwert.Einheit = "mm/m";
                                        if (j == 1)
                                            messwert.Messwert = 0.1 + random.NextDouble() * 200.0 * loadingstep / 10000.0;
                                        else
                                            messwert.Messwert = -(0.1 + random.NextDouble() * 200.0 * loadingstep / 10000.0);
                                        messwert.Nachkommastellen = 1;
                                        break;
                                    case 2: // Vertikalsensor 2
                                        if (j == 1)
                                            messwert.Messungtyp = 1;
                                        else
                                            messwert.Messungtyp = 12;
                                        messwert.Kategorie = 1002;
                                        messwert.Einheit = "mm/m";
                                        if (j == 1)
                                            messwert.Messwert = 0.1 + random.NextDouble() * 200.0 * loadingstep / 10000.0;
                                        else
                                            messwert.Messwert = -(0.1 + random.NextDouble() * 200.0 * loadingstep / 10000.0);
                                        messwert.Nachkommastellen = 1;
                                        break;
                                }
                            }
                            break;
                        case "Linienmessung 3":
                            {
                                // j cycles 1 to 4 per loading step; j 1 and 3 climb from 0.5 and j
                                // 2 and 4 descend from 10. Trace: steps 0 to 3 give depths 0.5,
                                // 10, 0.5, 10, and step 4 gives 1.0. The 160 readings form 80
                                // steps in 20 groups, and the last group reaches 10 and 0.5.
                                int loadingstep = i / 2;
                                int j = (loadingstep % 4) + 1;
                                if (j == 1 || j == 3)
                                    messwert.Tiefe = Math.Floor((double)loadingstep / 4) * 0.5 + 0.5;
                                else
                                    messwert.Tiefe = 10 - Math.Floor((double)loadingstep / 4) * 0.5; // 10;9.5
                                messwert.Messkanal = (i % 2) + 1;
                                switch (messwert.Messkanal)
                                {
                                    case 1: // Vertikalsensor 1
                                        // The measurement type equals the direction number j.
                                        switch (j)
                                        {
                                            case 1:
                                                messwert.Messungtyp = 1;
                                                break;
                                            case 2:
                                                messwert.Messungtyp = 2;
                                                break;
                                            case 3:
                                                messwert.Messungtyp = 3;
                                                break;
                                            case 4:
                                                messwert.Messungtyp = 4;
                                                break;
                                        }
                                        messwert.Kategorie = 1001;
                                        messwert.Einheit = "mm/m";
                                        if (j == 1 || j == 3)
                                            messwert.Messwert = 0.1 + random.NextDouble() * 200.0 * messwert.Tiefe / 10000.0;
                                        else
                                            messwert.Messwert = 0.1 + random.NextDouble() * 200.0 * messwert.Tiefe / 10000.0;
                                        messwert.Nachkommastellen = 1;
                                        break;
                                    case 2: // Vertikalsensor 2
                                        switch (j)
                                        {
                                            case 1:
                                                messwert.Messungtyp = 1;
                                                break;
                                            case 2:
                                                messwert.Messungtyp = 2;
                                                break;
                                            case 3:
                                                messwert.Messungtyp = 3;
                                                break;
                                            case 4:
                                                messwert.Messungtyp = 4;
                                                break;
                                        }
                                        messwert.Kategorie = 1002;
                                        messwert.Einheit = "mm/m";
                                        if (j == 1 || j == 3)
                                            messwert.Messwert = 0.05 + random.NextDouble() * 200.0 * messwert.Tiefe / 10000.0;
                                        else
                                            messwert.Messwert = 0.05 + random.NextDouble() * 200.0 * messwert.Tiefe / 10000.0;
                                        messwert.Nachkommastellen = 1;
                                        break;
                                }
                            }
                            break;
                    }

                    // These fields are set the same way for every record, whatever the project.
                    messwert.Urwert = urwert;
                    messwert.Status = "";
                    messwert.Alarm = 0;
                    messwert.Voralarm = 0;
                    messwert.Fehlerklasse = 0;

                    // Each record is handed over as soon as it is built; nothing is collected in
                    // this method.
                    Callback(messwert, true);
                    datum = datum.AddDays(random.NextDouble());
                }
            }
            finally
            {
                this.SimpleWartenfensterCallback(SELDANOR.Drivers.Konstanten.wfVerbergen, "", 0);
            }

            return true;
        }

        /// <summary>
        /// Calls _controlfp with the exception-mask selector, so the invalid-operation exception
        /// bit is set and the other exception-mask bits in that selector are cleared.
        /// </summary>
        private void FixFPU()
        {
            _ = _controlfp(_MCW_EW, _EM_INVALID);
        }


        /// <summary>
        /// Only the status-read action is accepted, and it reports success without further work;
        /// any other id returns false.
        /// </summary>
        public bool AktionAusfuehren(int AktionID)
        {
            if (CMA_akStatuslesen == AktionID)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// One menu entry whose AktionID must equal the constant checked in AktionAusfuehren.
        /// </summary>
        public bool LeseMenue(out Menue[] menue)
        {
            menue = new Menue[1];
            menue[0].AktionID = CMA_akStatuslesen;
            menue[0].Name = "Status lesen";
            menue[0].Sichtbar = MenueSichtbar.Immer;
            menue[0].Modus = MenueModus.OhneVerbindung;
            return true;
        }

        /// <summary>
        /// Obtains the number used later by DLLInit2 for the key check and returns it to the host.
        /// It is stored even when the program id is rejected; only ids 0 to 3 return true.
        /// </summary>
        public bool DLLInit1(int ProgramID, out long CryptNo)
        {
            this.CryptNo = DriversHelp.GetCryptNo();
            CryptNo = this.CryptNo;

            return ProgramID == 0 || ProgramID == 1 || ProgramID == 2 || ProgramID == 3;
        }

        /// <summary>
        /// Stores the host callbacks and data directory and checks the key against the encoding of
        /// the number from DLLInit1, which must therefore have run first. The driver directory and
        /// debug flag are ignored. The result is returned and also kept for Initialisierung.
        /// </summary>
        public bool DLLInit2(string Treiberverzeichnis, string Treiberdatenverzeichnis, bool Debugtreiber, WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback, long Key)
        {
            this.Treiberdatenverzeichnis = Treiberdatenverzeichnis;
            this.mywartenfensterCallback = wartenfensterCallback;
            this.mymeldungsfensterCallback = meldungsfensterCallback;
            Authentification = Key == DriversHelp.KeyCoding(this.CryptNo);
            return Authentification;
        }

        /// <summary>
        /// Reports an error only while the stored text is non-empty. In that case it returns true
        /// with the stored id and text; otherwise it returns false with 0 and an empty text.
        /// </summary>
        public bool LetzterFehler(out int FunktionID, out string Fehlertext)
        {
            bool Result;

            Result = LetzterFehlertext != "";
            if (Result)
            {
                FunktionID = LetzteFunktionID;
                Fehlertext = LetzterFehlertext;
                return Result;
            }

            FunktionID = 0;
            Fehlertext = "";

            return Result;
        }

        /// <summary>
        /// Clears only the text; the stale function id stays but is hidden, because LetzterFehler
        /// checks the text.
        /// </summary>
        public bool LoescheFehler()
        {
            LetzterFehlertext = "";
            return true;
        }

        /// <summary>
        /// Accepts any parameter write and discards it, reporting success.
        /// </summary>
        public bool SchreibeParameter(string Arrayname, string Index, DriverContainer parameter)
        {
            return true;
        }

        /// <summary>
        /// Accepts any parameter delete without changing anything and reports success.
        /// </summary>
        public bool LoescheParameter(string Arrayname, string Index)
        {
            return true;
        }

        /// <summary>
        /// Ignores the array name and returns the five project names from LeseMessprojekte as a
        /// semicolon list; they must stay in step with the names in LeseParameter.
        /// </summary>
        public bool LeseParameterindizes(string Arrayname, out string Parameterindizes)
        {
            Parameterindizes = "Messung Datenlogger 1;Messung Datenlogger 2;Linienmessung 1;Linienmessung 2;Linienmessung 3";
            return true;
        }

        /// <summary>
        /// Writes into the caller's container: "Active" is true only for "Messung Datenlogger 1"
        /// and "Linienmessung 1", and "Name" echoes the index. The keys must match the element
        /// names in LeseParameterstruktur. The array name is ignored.
        /// </summary>
        public bool LeseParameter(string Arrayname, string Index, DriverContainer parameter)
        {
            parameter.SetBoolean("Active", Index == "Messung Datenlogger 1" || Index == "Linienmessung 1");
            parameter.SetString("Name", Index);
            return true;
        }

        public bool KopiereParameter(string Arrayname, string Quellindex, string Zielindizes)
        {
            return false;
        }

        /// <summary>
        /// Every parameter set passes, with no failing parameter named.
        /// </summary>
        public bool TesteParameter(string Messanlagename, string Arrayname, string Index, DriverContainer Parameter, out bool Testergebnis, out string FehlerParameter)
        {
            Testergebnis = true;
            FehlerParameter = null;
            return true;
        }

        /// <summary>
        /// Lists a single project array indexed by dynamic string names. Listelement names the
        /// "Active" element that LeseParameterstruktur defines.
        /// </summary>
        public bool LeseParameterarrays(string Messanlagename, out Parameterarray[] parameterarrays)
        {
            parameterarrays = new Parameterarray[1];
            int idx = 0;
            parameterarrays[idx].Name = cMeasuringProjects;
            parameterarrays[idx].Anzeigename = "Messprojekte";
            parameterarrays[idx].Indexname = "Messprojektname";
            parameterarrays[idx].Indexanzeigename = "Messprojektname";
            parameterarrays[idx].Indextyp = ParameterIndextyp.StringDynamisch;
            parameterarrays[idx].Listelement = "Active";
            parameterarrays[idx].ExistsFormel = "";
            parameterarrays[idx].MaximaleAnzahl = 6;
            parameterarrays[idx].Loeschen = true;
            parameterarrays[idx].Schreiben = true;
            parameterarrays[idx].Messprojektarray = true;
            parameterarrays[idx].Kopieren = true;
            parameterarrays[idx].Laenge = 15;
            return true;
        }

        /// <summary>
        /// Returns the element layout for a known array name. Unknown names return false and leave
        /// Elemente unset. Elements set only name, display name, type, default and section; their
        /// other fields keep default values.
        /// </summary>
        public bool LeseParameterstruktur(string Messanlagename, string Arrayname, out Parameterstruktur parameterstruktur)
        {
            parameterstruktur = new Parameterstruktur();
            parameterstruktur.Bedingungen = "";
            int idx = 0;
            switch (Arrayname)
            {
                case cMeasuringProjects:
                    parameterstruktur.Elemente = new Strukturelement[2];
                    parameterstruktur.Elemente[idx].Name = "Active";
                    parameterstruktur.Elemente[idx].Anzeigename = "Aktiv";
                    parameterstruktur.Elemente[idx].Typ = Strukturelementtyp.Boolean;
                    parameterstruktur.Elemente[idx].Default = "FALSE";
                    parameterstruktur.Elemente[idx].Section = "Datenquelle";
                    idx++;
                    parameterstruktur.Elemente[idx].Name = "Name";
                    parameterstruktur.Elemente[idx].Anzeigename = "Name";
                    parameterstruktur.Elemente[idx].Typ = Strukturelementtyp.String;
                    parameterstruktur.Elemente[idx].Default = "";
                    parameterstruktur.Elemente[idx].Section = "Datenquelle";
                    return true;

                case cDirektmessung:
                    parameterstruktur.Elemente = new Strukturelement[0];
                    return true;
                    
                default:
                    return false;
            }
        }
    }
}
