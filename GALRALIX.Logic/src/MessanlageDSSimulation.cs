/*
 * Acts as a simulated probe driver behind the host's driver interfaces, answering most queries
 * with fixed data and handing measurement requests to a DSCommunicationSimulation instance. The
 * calls have a required order. DLLInit1 stores a crypt number. DLLInit2 stores the host's progress
 * and message callbacks and checks the host key against that number. Initialisierung only proceeds
 * if the check passed, and it then builds the communication object and its controller info from
 * the chosen Sondenvariante. LeseInfos and LeseMesswerte read that object, and errors pass through
 * SimpleMeldungsfensterCallback, which records them for LetzterFehler and, unless muted, shows
 * them.
 */
using GALRALIX.Logic;
using GALRALIX.Resources;
using SELDANOR.Drivers;
using SELDANOR.SerialCommunication;
using System;

namespace GALRALIX.Logic
{
    /// <summary>
    /// This class is a simulated probe driver. It answers the host interfaces with fixed lists and
    /// passes measurement requests to DSCommunicationSimulation.
    /// </summary>
    public class MessanlageDSSimulation : IVersion, IMessanlagen, IVerbindung, IEigenschaften, IMenue, IInitialisierung, IFehler, ISonde, IMesswerte, IParameters, ISprachen, IDisposable
    {
        #region Variablen

        #region Variablen-Konstanten

        private const string MessanlageName = "DSSimulation";
        /// <summary>
        /// Used as the window title in both host callbacks and as the family display name in
        /// Messanlagenfamilie.
        /// </summary>
        private string MessanlageAnzeigename = GALRALIX.Resources.DSResources.NMGDHPGSimulation;

        /// <summary>
        /// cMeasuringPoints names the single array reported by LeseParameterarrays, and
        /// cDirektmessung is the only array name LeseParameterstruktur accepts.
        /// </summary>
        private const string cMeasuringPoints = "Messstellen";
        private const string cDirektmessung = "Direktmessung";
        #endregion

        #region Variablen-MewVerbindung-Konstanten

        private const int NetworkNumber = 1;
        private const int Repeats = 3;
        private const int TimeOut = 1000;

        #endregion

        #region Variablen-MewModulator-Konstanten
        private const int CMA_akSondentest = 10;
        #endregion

        #region Variablen-Fehlervariablen

        /// <summary>
        /// Only DLLInit2 assigns these delegates, so DLLInit2 must run before any progress or
        /// message call goes through the Simple*Callback wrappers.
        /// </summary>
        MeldungsfensterCallback mymeldungsfensterCallback;
        WartenfensterCallback mywartenfensterCallback;

        /// <summary>
        /// Only the most recent error is kept here, and an empty or null text counts as no error in
        /// LetzterFehler.
        /// </summary>
        private int LetzteFunktionID;
        private string LetzterFehlertext;

        #endregion

        #region Variablen-Activemessanlageidx

        /// <summary>
        /// Index into the array built by UnterstuetzteMessanlagen, which Initialisierung sets to 0,
        /// the array's only entry.
        /// </summary>
        private int AktuelleMessanlageIdx;

        #endregion

        #region Variablen-InterneVariablen
        private string Treiberdatenverzeichnis;
        /// <summary>
        /// When true, messages are still recorded as errors but are not shown through the host
        /// callback.
        /// </summary>
        private bool Stumm = false;
        /// <summary>
        /// Becomes true only when DLLInit2 receives the key matching CryptNo, and Initialisierung
        /// refuses to run without it.
        /// </summary>
        private bool Authentification = false;
        private long CryptNo;
        private int _verbindungsTyp;
        /// <summary>
        /// Created in Initialisierung, and LeseInfos and LeseMesswerte dereference it, so both need
        /// a successful Initialisierung first.
        /// </summary>
        private DSCommunicationSimulation _dsCommunication;
        /// <summary>
        /// Starts as an empty container and is replaced in Initialisierung, so Finalisierung hands
        /// back either nothing or the parameters kept at initialization.
        /// </summary>
        private DriverContainer SaveInitParameter = new DriverContainer();

        #endregion

        #endregion

        #region Private-Funktionen allgemein 

        /// <summary>
        /// Overwrites the previous error, so only the latest function id and text survive.
        /// </summary>
        private void SetzeFehler(int funktionId, string fehlertext)
        {
            this.LetzteFunktionID = funktionId;
            this.LetzterFehlertext = fehlertext;
        }


        //Dieser Callback dient dem Anzeigen eines Warten-Laufbalken-Fensters bzw. gibt den Status des Usereingriffs zum Abbrechen des Vorgangs zurück 
        public bool SimpleWartenfensterCallback(int aktion, string text, double prozent)
        {
            // Inserts the driver display name as the title argument and returns the host's answer
            // unchanged.
            return mywartenfensterCallback(aktion, MessanlageAnzeigename, text, prozent);
        }

        //Dieser Callback dient der Fehleranzeige für aufgetretene Fehler in fast allen Funktionen

        public int SimpleMeldungsfensterCallback(MeldungsfensterAktion Aktion, int FunktionID, string Text, int Typ, int Buttons, int HelpCtx)
        {
            // This overload passes the full text as the short text too, so the recorded error
            // matches the displayed message.
            return SimpleMeldungsfensterCallback(Aktion, FunktionID, Text, Text, Typ, Buttons, HelpCtx);
        }

        public int SimpleMeldungsfensterCallback(MeldungsfensterAktion Aktion, int FunktionID, string Text, string Kurztext, int Typ, int Buttons, int HelpCtx)
        {
            // Stays 0 when nothing is shown, either because output is muted or because the action
            // only records the error.
            int ret = 0;
            // Every action other than plain Anzeigen records the short text. For example,
            // AnzeigenFehlersetzen records and shows, while Fehlersetzen only records because of
            // the check below.
            if (Aktion != MeldungsfensterAktion.Anzeigen)
            {
                this.SetzeFehler(FunktionID, Kurztext);
            }
            if (Stumm == false)
            {
                if (Aktion != MeldungsfensterAktion.Fehlersetzen)
                {
                    ret = mymeldungsfensterCallback(MessanlageAnzeigename, Text, Typ, Buttons, HelpCtx);
                }
            }
            return ret;
        }

        #endregion

        #region Alles für IVersion

        /// <summary>
        /// Reports the interface id and interface version from Konstanten together with driver
        /// version 3.0 and a fixed version date, and always succeeds.
        /// </summary>
        public bool DLL_Version_Belrenex(out DLL_SchnittstelleID schnittstelleId, out int schnittstelleHauptversion, out int schnittstelleUnterversion, out int dllHauptversion, out int dllUnterversion, out DateTime dllVersionsdatum)
        {
            schnittstelleId = DLL_SchnittstelleID.Messanlage;
            schnittstelleHauptversion = Konstanten.Schnittstellehauptversion;
            schnittstelleUnterversion = Konstanten.Schnittstelleunterversion;
            dllHauptversion = 3;
            dllUnterversion = 0;
            dllVersionsdatum = new DateTime(2024, 7, 23);
            return true;

        }

        #endregion

        #region Alles für IMessanlagen

        /// <summary>
        /// Rebuilt on every call with exactly one entry, and AktuelleMessanlagename picks from it
        /// by AktuelleMessanlageIdx.
        /// </summary>
        public bool UnterstuetzteMessanlagen(out Messanlageversion[] messanlageversionen)
        {
           
            messanlageversionen = new Messanlageversion[] {
                 new Messanlageversion(){Name = "GALRALIO-HPG Simul 1.0",  Anzeigename = DSResources.NMGDHPGSimulation1_0} 
            };

            return true;
        }


        /// <summary>
        /// Fills every family field with fixed literals or resource strings and always returns
        /// true.
        /// </summary>
        public bool Messanlagenfamilie(out Messanlagenfamilieninfo messanlagenfamilieninfo)
        {
            messanlagenfamilieninfo.Name = "GALRALIO-HPGSimulation";
            messanlagenfamilieninfo.Anzeigename = MessanlageAnzeigename;
            messanlagenfamilieninfo.Beschreibung = DSResources.SimulationBelrenexDigitalsonde;
            messanlagenfamilieninfo.Hersteller = "Zalvivia Software GmbH";
            messanlagenfamilieninfo.Geraetebezeichnung = DSResources.Sonde;
            return true;
        }



        public bool Initialisierung(DriverContainer initparameter, SELDANOR.Drivers.DriverContainer programmparameter)
        {
            // Shows the progress window at 0% and then moves it to 10% before any checks run.
            this.SimpleWartenfensterCallback(Konstanten.wfAnzeigenTextProzent, DSResources.AutomatischeSondenerkennung + "...", 0);
            this.SimpleWartenfensterCallback(Konstanten.wfProzentSetzen, "", 10);
            try
            {
                // Without a successful DLLInit2 key check, the error is recorded with the short
                // "20Z" text and the long text is shown; the finally block still hides the
                // progress window.
                if (Authentification == false)
                {
                    SimpleMeldungsfensterCallback(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, DSResources.UnbekannterFehler, Resources.DSResources.UnbekannterFehler20Z, Konstanten.tyFehler, Konstanten.btsOk, 0);
                    return false;
                }
                AktuelleMessanlageIdx = 0;
                Parameterstruktur Parameterstruktur;
                // The structure from LeseInitparameterstruktur is what lets the enum lookups below
                // turn stored names into indices.
                LeseInitparameterstruktur(out Parameterstruktur);
                initparameter.GetEnumIdxIfExists("Verbindungstyp", Parameterstruktur, out _verbindungsTyp);
                // Kept for Finalisierung, which writes it back into the caller's container.
                SaveInitParameter = new DriverContainer((System.Collections.IDictionary)initparameter);
                _dsCommunication = new DSCommunicationSimulation(null);
                // The position of the stored name in the Elementnamen list is cast straight to
                // Sondenvariante, so "AB" gives 0 and "H" gives 2. The enum's order has to follow
                // that list.
                Sondenvariante sondenvariante = (Sondenvariante)initparameter.GetEnumIdx("Sondenvariante", Parameterstruktur);
                // Fills the communication object's ControllerInfo for the controller type of the
                // chosen variant, and LeseInfos later reads its channels and controller type.
                ControllerInfo.RequestInfo(_dsCommunication.GetControllerTyp(sondenvariante), out _dsCommunication.ControllerInfo);
            }
            catch (Exception ex)
            {
                // On any exception, the message appears in the progress window and as an error,
                // and through the short overload the recorded text equals ex.Message.
                SimpleWartenfensterCallback(Konstanten.wfProzentSetzen, ex.Message, 100);
                SimpleMeldungsfensterCallback(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, ex.Message, Konstanten.tyFehler, Konstanten.btsOk, 0);
                return false;
            }
            finally
            {
                // Runs on the success path, the authentication return and the exception return
                // alike, so the progress window is always set to 100% and hidden.
                SimpleWartenfensterCallback(Konstanten.wfProzentSetzen, "", 100);
                SimpleWartenfensterCallback(Konstanten.wfVerbergen, "", 0);
            }
            return true;
        }



        public bool AktuelleMessanlagename(out string messanlagename)
        {
            UnterstuetzteMessanlagen(out var messanlageversionen);
            // With one supported version and the index set to 0 by Initialisierung, this always
            // yields that version's Name.
            messanlagename = messanlageversionen[AktuelleMessanlageIdx].Name;
            return true;
        }


        public bool Finalisierung(DriverContainer initparameter)
        {
            // Copies the container saved in Initialisierung back into the caller's initparameter.
            DriverContainer.DeepCopy(SaveInitParameter, initparameter);
            return true;
        }


        #endregion

        #region Alles für IVerbindung

        public bool LeseInitparameterstruktur(out Parameterstruktur parameterstruktur)
        {
            int i = 0;

            // Holds exactly one element, Sondenvariante; i only advances past it.
            parameterstruktur = new Parameterstruktur() { Bedingungen = "" };
            parameterstruktur.Elemente = new Strukturelement[1];

            //Sondenvariante 0 Element
            parameterstruktur.Elemente[i].Name = "Sondenvariante";
            parameterstruktur.Elemente[i].Anzeigename = DSResources.Sondenvariante;
            parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Enum;
            parameterstruktur.Elemente[i].Section = DSResources.Kommunikation;
            parameterstruktur.Elemente[i].Default = "AB";
            // The seven semicolon-separated names line up by position with the display names on
            // the next line, and their index is what Initialisierung casts to Sondenvariante.
            parameterstruktur.Elemente[i].Elementnamen = "AB;ABV;H;HT;HH;STmm;STcm";
            parameterstruktur.Elemente[i].Elementanzeigenamen = DSResources.ABSonde + ";" + DSResources.ABVSondeDrehwinkelsonde + ";" + DSResources.HSonde + ";" + DSResources.HSondeMitTemperatur + ";" + DSResources.HHSonde + ";" + DSResources.HPGmmSTSonde + ";" + DSResources.HPGcmSTSonde;
            i++;

            return true;
        }


        #endregion

        #region Alles für IEigenschaften



        /// <summary>
        /// Only direct measurement reading is reported as available, and unknown ids also yield
        /// false. The return value is always true, so callers must read vorhanden for the answer.
        /// </summary>
        public bool Eigenschaftvorhanden(string Messanlagename, int Eigenschaft, out bool vorhanden)
        {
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
                default: vorhanden = false; break;
            }
            return true;
        }


        #endregion

        #region Alles für IMenue

        /// <summary>
        /// Calls the C runtime's _controlfp with the two constants below to change floating-point
        /// control settings.
        /// </summary>
        private void FixFPU()
        {
            _controlfp(_MCW_EW, _EM_INVALID);
        }

        // RichClient V3.1 compatibility utils
        private const int _MCW_EW = 0x0008001F;
        private const int _EM_INVALID = 0x10;
        /// <summary>
        /// _controlfp lives in msvcrt.dll and uses the cdecl convention, hence the explicit calling
        /// convention.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, SetLastError = false)]
        static private extern int _controlfp(
                               int IN_New,
                               int IN_Mask);

        /// <summary>
        /// No actions exist, so every id yields false.
        /// </summary>
        public bool AktionAusfuehren(int AktionID)
        {
            switch (AktionID)
            {
                default: return false;
            }
        }

        public bool LeseMenue(out Menue[] menue)
        {
            // Returns an empty array rather than null, so callers can iterate without a null
            // check.
            menue = new Menue[0];
            return true;
        }


        #endregion

        #region Alles für IInitialisierung

        /// <summary>
        /// The generated crypt number is stored in the field because DLLInit2 checks the host key
        /// against it. Program ids 0, 1 and 3 return true, while 2 and 4 to 9 break out of the
        /// switch and, like unknown ids, return false.
        /// </summary>
        public bool DLLInit1(int ProgramID, out long CryptNo)
        {
            CryptNo = DriversHelp.GetCryptNo();
            this.CryptNo = CryptNo;

            switch (ProgramID)
            {
                case 0: return true; //L2MI18
                case 1: return true; //RSStart18
                case 2: break; //Cockpit18
                case 3: return true; //CADODBTest
                case 4: break; //MapPC18
                case 5: break; //MapPCSA18
                case 6: break; //MapPCWF18
                case 7: break; //MapPCWFTA18
                case 8: break; //MapPCWFTAAG18
                case 9: break; //ML18
                default: return false; //anderes Programm
            }
            return false;
        }


        public bool DLLInit2(string Treiberverzeichnis, string Treiberdatenverzeichnis, bool Debugtreiber, WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback, long Key)
        {
            
            this.Treiberdatenverzeichnis = Treiberdatenverzeichnis;
            mywartenfensterCallback = wartenfensterCallback;
            mymeldungsfensterCallback = meldungsfensterCallback;
            // Depends on the CryptNo stored by DLLInit1, so DLLInit1 must run first; the
            // comparison result also gates Initialisierung.
            Authentification = (Key == DriversHelp.KeyCoding(CryptNo));
            return Authentification;
        }
        #endregion

        #region Alles für IFehler

        public bool LetzterFehler(out int FunktionID, out string Fehlertext)
        {
            // Reports an error only while a non-empty text is stored, and otherwise returns 0 and
            // an empty string.
            bool ret = !string.IsNullOrEmpty(LetzterFehlertext);
            if (ret)
            {
                FunktionID = LetzteFunktionID;
                Fehlertext = LetzterFehlertext;
                return ret;
            }
            FunktionID = 0;
            Fehlertext = "";
            return ret;
        }


        public bool LoescheFehler()
        {
            // Clears only the text, which is enough because LetzterFehler ignores the stored id
            // once the text is empty.
            LetzterFehlertext = "";
            return true;
        }

        #endregion

        #region Alles für ISonde
        public bool LeseInfos(out Sondeninfo Sondeninfo, out Kanalinfo[] Kanalinfos)
        {
            ControllerInfo controllerInfo = null;

            // Requires Initialisierung to have created _dsCommunication and filled its
            // ControllerInfo.
            controllerInfo = _dsCommunication.ControllerInfo;
            int z = 0;
            // The first pass counts the channels whose Kategorie is not KAT_AUS (1000, a switched-off
            // slot), so the result array can be sized exactly. The second pass copies them in their
            // original order. For example, five controller channels with one switched off give four
            // Kanalinfos.
            for (int i = 0; i < controllerInfo.Kanalinfos.Length; i++)
            {
                if (controllerInfo.Kanalinfos[i].Kategorie != MRecConst.KAT_AUS)
                {
                    z++;
                }
            }

            Kanalinfos = new Kanalinfo[z];
            int x = 0;
            for (int i = 0; i < controllerInfo.Kanalinfos.Length; i++)
            {
                if (controllerInfo.Kanalinfos[i].Kategorie != MRecConst.KAT_AUS)
                {
                    Kanalinfos[x] = controllerInfo.Kanalinfos[i];
                    x++;
                }
            }


            //Die Sondensicht:
            Sondeninfo = new Sondeninfo();
            // Controller types not handled in the switch keep VertikalOderHorizontal and all flip flags
            // false. They then fall back to a vertical downward default below.
            Sondeninfo.Orientierung = Orientierung.VertikalOderHorizontal;

            Sondeninfo.VertUmschlag180Grad = false;
            Sondeninfo.HorizUmschlag180Grad = false;
            Sondeninfo.HorizUmschlagAnschlussvert = false;
            Sondeninfo.HorizUmschlag90Gradlinks = false;

            ControllerTyp controllerTyp = ControllerTyp.AB;
            // The AB initial value is overwritten at once by the controller type set during
            // Initialisierung.
            controllerTyp = _dsCommunication.ControllerInfo.Controller;
            switch (controllerTyp)
            {
                case ControllerTyp.AB:
                    Sondeninfo.Orientierung = Orientierung.Vertikal;
                    // AB and ABTF are vertical with a 180° flip, and H, HT, HH, HTF and HBTF are
                    // horizontal with the connector-vertical flip. STmm and STcm are horizontal
                    // with no flip.
                    Sondeninfo.VertUmschlag180Grad = true;//Uraltbug: Beim aufwärtsmessen unter DU1/DW1/Slaves dreht normale AB-Sonden um und misst, obwohl das noch gar nicht unterstützt wird. Unter TASC 2.0 gibts für dieses Problem die Option "Nicht hochfahren wenn oberer Anschlag des Schiebers erreicht".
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

            //Standardeinstellung
            if (Sondeninfo.Orientierung == Orientierung.VertikalOderHorizontal)
                Sondeninfo.DefaultOrientierung = Orientierung.Vertikal;
            else
                Sondeninfo.DefaultOrientierung = Sondeninfo.Orientierung;

            // Step length and both measuring sequences are the same fixed defaults for every
            // controller type.
            Sondeninfo.DefaultSchrittlaenge = 0.5;

            Sondeninfo.DefaultHorizMessfolge = MPMessfolge.mf01u10;
            Sondeninfo.DefaultVertMessfolge = MPMessfolge.mf10u10;

            // The default flip types follow the flags set in the switch. An H probe, for example,
            // gets usAnschlussvert horizontally and usKeiner vertically.
            if (Sondeninfo.HorizUmschlagAnschlussvert)
                Sondeninfo.DefaultHorizUmschlagtyp = MPUmschlagtyp.usAnschlussvert;
            else
                Sondeninfo.DefaultHorizUmschlagtyp = MPUmschlagtyp.usKeiner;
            if (Sondeninfo.VertUmschlag180Grad)
                Sondeninfo.DefaultVertUmschlagtyp = MPUmschlagtyp.us180Grad;
            else
                Sondeninfo.DefaultVertUmschlagtyp = MPUmschlagtyp.usKeiner;
            return true;
        }
        #endregion
        #region Alles für IMenue

        public bool LeseSteuerelemente(out Steuerelement[] Steuerelemente)
        {
            // Returns null rather than an empty array, unlike LeseMenue.
            Steuerelemente = null;
            return true;
        }

        public bool SteuerelementAusfuehren(int SteuerelementID, string Data)
        {
            return false;
        }


        #endregion

        #region Alles für IMesswerte

        /// <summary>
        /// No bus commands are handled, so every call reports failure and leaves the ref parameters
        /// unchanged.
        /// </summary>
        public bool Befehl(int Busadresse, int Befehl, ref int ParamInt1, ref int ParamInt2, ref double ParamDouble, ref string ParamStr)
        {
            return false;
        }

        bool IMesswerte.LeseMesswerte(int[] Messkanaele, DriverContainer Parameter, CallbackMesswerte CallbackMV, CallbackMeldungen CallbackMsg)
        {
            int n = 0;
            // Counts channels up to the first negative entry, so the array must contain a negative
            // terminator. For example, {3, 5, -1} gives n = 2.
            while (Messkanaele[n] >= 0) { n++; } // Anzahl zu messender Kanäle in Array ermitteln
            if (n == 0) { return false; } // keine zu messenden Kanäle, Callback nicht aufrufen
            // The copy holds only the counted channels, so {3, 5, -1} becomes {3, 5} without the
            // terminator.
            int[] data = new int[n];

            for (int i = 0; i < n; i++)
            {
                data[i] = Messkanaele[i];
            }
            // The simulation gets the host's value callback directly, and its result is the
            // method's result; CallbackMsg is not passed on.
            return _dsCommunication.Messen(data, CallbackMV);
        }

        #endregion

        #region Alles was sich auf Parameter bezieht

        /// <summary>
        /// Writing, deleting, listing, reading, copying and testing parameters all report failure
        /// by returning false.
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

        public bool TesteParameter(string messanlagename, string arrayname, string index, DriverContainer parameter, out bool testergebnis, out string fehlerParameter)
        {
            testergebnis = false;
            fehlerParameter = null;
            return false;
        }

        public bool LeseParameterarrays(string messanlagename, out Parameterarray[] parameterarrays)
        {
            // Reports one static integer-indexed measuring-point array with indices 1 to 64,
            // marked as a Messstellenarray.
            parameterarrays = new Parameterarray[1];
            int i = 0;

            //Messstellen Parameter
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

        public bool LeseParameterstruktur(string messanlagename, string arrayname, out Parameterstruktur parameterstruktur)
        {
            // Any array name other than cDirektmessung returns false with an empty condition
            // string and no elements.
            parameterstruktur = new Parameterstruktur();

            parameterstruktur.Bedingungen = "";

            //Parameterstruktur für Direktmessung
            if (arrayname == cDirektmessung)
            {

                // Direct measurement needs no parameters, so the element list is empty but not
                // null.
                parameterstruktur.Elemente = new Strukturelement[0];
                return true;
            }

            return false;
        }


        #endregion

        #region Alles für ISprachen

        public bool SetzeSprache(uint sprache)
        {
            // Accepts any language id without changing state.
            return true;
        }

        public bool UnterstuetzteSprachen(out uint[] sprachen)
        {
            // A fixed list of six language codes that does not depend on SetzeSprache.
            sprachen = new uint[] { 7, 9, 12, 10, 5, 25 };
            return true;
        }
        #endregion
        #region IDisposable-Support

        /// <summary>
        /// Follows the standard dispose pattern, but Dispose(bool) has nothing to release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion
    }
}
