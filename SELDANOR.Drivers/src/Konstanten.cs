using System;

namespace SELDANOR.Drivers
{
    /// <summary>
    /// Shared numeric codes exchanged between the software and the drivers. The values are part of
    /// the interface, so changing one breaks every side that stores or compares it.
    /// </summary>
    public class Konstanten
    {
    	// Haupt- und Unterversion der Treiberschnittstelle (Software muss das ausgeben können)
        public const int Schnittstellehauptversion = 16;        
		/// <summary>
		/// Read together with the main version as the interface version, currently 16.0.
		/// </summary>
		public const int Schnittstelleunterversion = 0;         
        
        //----------------------------------------
        // Ergänzende Eigenschaften
        public const int egBasisMAUnabh = 100;
        /// <summary>
        /// Groups for additional features: 100 and 150 cover features independent of the device,
        /// and 200 and 250 cover device-dependent ones. Each base starts its own group.
        /// </summary>
        public const int egBasisMAUnabhSpez = 150;
        public const int egBasisMAAbh = 200;
        public const int egBasisMAAbhSpez = 250;
        /// <summary>
        /// Lies in the device-dependent group above the base of 200.
        /// </summary>
        public const int egSetzeZeit = 201;                     // Setzen der Zeit einer MA
		/// <summary>
		/// Has the same value as egBasisMAAbh (200). Code that tests for 200 cannot tell the base
		/// from reading the time.
		/// </summary>
		public const int egLeseZeit = 200;                      // Lesen der Zeit einer MA        
        /// <summary>
        /// Has the same value as egBasisMAUnabhSpez (150). Entries 151 to 163 follow it in that
        /// group.
        /// </summary>
        public const int egParametersicherung = 150;            // die Treiber unterstützt das Anfordern einer Parametersicherung ohne Einlesen der Daten in die Datenbank        
        public const int egMessprojekteVorhanden = 151;         // Messprojekte werden vom Treiber unterstützt (wenn Messanlage dazu fähig ist)
        public const int egMeldungenVorhanden = 152;            // Meldungen werden vom Treiber unterstützt (wenn Messanlage dazu fähig ist)
        public const int egLeseMesswerteDirekt = 153;           // Direktmessung wird von treiber unterstützt
        public const int egAutoLesenMoeglich = 154;             // die Software kann selbsttätig Daten abholen
        public const int egSchreibeMesswerte = 155;             // das speichern einer Messung wird vom Treiber unterstützt (ist nur für Typ 4 IMesswertzugriff relevant)
        public const int egLeseMesswerte = 156;                 // das Lesen einer Messung wird vom Treiber unterstützt (ist nur für Typ 4 IMesswertzugriff relevant)
        public const int egArchivziel = 157;                    // archivziel
        public const int egMWFehlerInMeldungen = 158;           // Speichern von Meldungen des Typs Messwertfehler (von Messanlage erkannt + Importvorgänge)
      	public const int egAlarmeInMeldungen = 159;             // Speichern von Meldungen des Typs Alarm (von Messanlage erkannt + Importvorgänge)
      	public const int egSchreibeMeldungen = 160;             // Speichern von Meldungen des Typs IMeldungsspeicher
      	public const int egMitLoeschenBeiAbbruch = 161;         // Unterstütz der Treiber beim import der Daten das Löschen des Teil-Messprojektes bei einem Abbruch durch den Benutzer
		public const int egProjektUnterstuetzung = 162;
        public const int egMesspegelUnterstuetzung = 163;
        /// <summary>
        /// Has the same value as egBasisMAAbhSpez (250).
        /// </summary>
        public const int egLoescheMesswerte = 250;              // Mesanlage nach erfolgreichen Import von Messwerten löschen	
		
        //----------------------------------------
        // Messdurchläufe        
        public const int MTUnbestimmt = 0;                      // die daraus gewonnen Messwerte müssen nachträglich eingeordnet werden

        /// <summary>
        /// Runs 1 to 4. Adding 10 gives the same run checked independently of the device; for
        /// example, run 2 (2) becomes 12.
        /// </summary>
        public const int MTMessdurchlauf1 = 1;                  // Messung  Durchlauf 1
        public const int MTMessdurchlauf2 = 2;                  // Messung  Durchlauf 2
        public const int MTMessdurchlauf3 = 3;                  // Messung  Durchlauf 3
        public const int MTMessdurchlauf4 = 4;                  // Messung  Durchlauf 4
        public const int MTMessdurchlaufUM1 = 11;                  // Messung  Durchlauf 1 unabhängig von Messanlage geprüft
        public const int MTMessdurchlaufUM2 = 12;                  // Messung  Durchlauf 2 unabhängig von Messanlage geprüft
        public const int MTMessdurchlaufUM3 = 13;                  // Messung  Durchlauf 3 unabhängig von Messanlage geprüft
        public const int MTMessdurchlaufUM4 = 14;                  // Messung  Durchlauf 4 unabhängig von Messanlage geprüft
         
        /// <summary>
        /// Zero measurements before the measurement are 21 to 24, and adding 10 gives the
        /// independently checked form (31 to 34). After the measurement the codes follow the same
        /// pattern at 41 to 44 and 51 to 54. The last digit is always the run number.
        /// </summary>
        public const int MTNullmessungVor1 = 21;                // Nullmessung  Durchlauf 1  vor Messung (=gilt als Nullpunkt des Messvorganges)
        public const int MTNullmessungVor2 = 22;                // Nullmessung  Durchlauf 2  vor Messung (=gilt als Nullpunkt des Messvorganges)
        public const int MTNullmessungVor3 = 23;                // Nullmessung  Durchlauf 3  vor Messung (=gilt als Nullpunkt des Messvorganges)
        public const int MTNullmessungVor4 = 24;                // Nullmessung  Durchlauf 4  vor Messung (=gilt als Nullpunkt des Messvorganges)
        
        public const int MTNullmessungVorUM1 = 31;                // Nullmessung  Durchlauf 1  vor Messung (=gilt als Nullpunkt des Messvorganges) unabhängig von Messanlage geprüft
        public const int MTNullmessungVorUM2 = 32;                // Nullmessung  Durchlauf 2  vor Messung (=gilt als Nullpunkt des Messvorganges) unabhängig von Messanlage geprüft
        public const int MTNullmessungVorUM3 = 33;                // Nullmessung  Durchlauf 3  vor Messung (=gilt als Nullpunkt des Messvorganges) unabhängig von Messanlage geprüft
        public const int MTNullmessungVorUM4 = 34;                // Nullmessung  Durchlauf 4  vor Messung (=gilt als Nullpunkt des Messvorganges) unabhängig von Messanlage geprüft
        
        public const int MTNullmessungNach1 = 41;               // Nullmessung  Durchlauf 1 nach Messung (=gilt als Nullpunkt des Messvorganges)
        public const int MTNullmessungNach2 = 42;               // Nullmessung  Durchlauf 2 nach Messung (=gilt als Nullpunkt des Messvorganges)
        public const int MTNullmessungNach3 = 43;               // Nullmessung  Durchlauf 3 nach Messung (=gilt als Nullpunkt des Messvorganges)
        public const int MTNullmessungNach4 = 44;               // Nullmessung  Durchlauf 4 nach Messung (=gilt als Nullpunkt des Messvorganges)     

        public const int MTNullmessungNachUM1 = 51;               // Nullmessung  Durchlauf 1 nach Messung (=gilt als Nullpunkt des Messvorganges) unabhängig von Messanlage geprüft
        public const int MTNullmessungNachUM2 = 52;               // Nullmessung  Durchlauf 2 nach Messung (=gilt als Nullpunkt des Messvorganges) unabhängig von Messanlage geprüft
        public const int MTNullmessungNachUM3 = 53;               // Nullmessung  Durchlauf 3 nach Messung (=gilt als Nullpunkt des Messvorganges) unabhängig von Messanlage geprüft
        public const int MTNullmessungNachUM4 = 54;               // Nullmessung  Durchlauf 4 nach Messung (=gilt als Nullpunkt des Messvorganges) unabhängig von Messanlage geprüft          

        /// <summary>
        /// Separate from the run-based zero measurements.
        /// </summary>
        public const int MTNullpunkt = 60;

        //----------------------------------------
        // Sensorkategorien
        /// <summary>
        /// Angabe nur relevant für IMesswertzugriff. Hier sind weite Sensorkategorie erforderlich.
        /// </summary>
        public const int KTUnbekannteEinhkategorie = 0;         // Einheitenkategorie unbekannt bzw. spielt keine Rolle

        /// <summary>
        /// Categories 1 to 22 are general physical unit categories. 0 means unknown or not
        /// relevant.
        /// </summary>
        public const int KTDruck = 1;                           // Kategorie: Druck
        public const int KTSpannung = 2;                        // Kategorie: Spannung
        public const int KTWeg = 3;                             // Kategorie: Weg
        public const int KTTemperatur = 4;                      // Kategorie: Temperatur
        public const int KTKraft = 5;                           // Kategorie: Kraft
        public const int KTGewicht = 6;                         // Kategorie: Gewicht
        public const int KTDehnung = 7;                         // Kategorie: Dehnung
        public const int KTFeuchtigkeit = 8;                    // Kategorie: Feuchtigkeit
        public const int KTElektrischeSpannung = 9;             // Kategorie: Elektrische Spannung
        public const int KTStrom = 10;                          // Kategorie: Strom
        public const int KTWiderstand = 11;                     // Kategorie: Widerstand
        public const int KTDurchfluss = 12;                     // Kategorie: Durchfluss
        public const int KTFrequenz = 13;                       // Kategorie: Frequenz
        public const int KTZeit = 14;                           // Kategorie: Zeit
        public const int KTGeschwindigkeit = 15;                // Kategorie: Geschwindigkeit
        public const int KTKapazitaet = 16;                     // Kategorie: Kapazität
        public const int KTInduktivitaet = 17;                  // Kategorie: Induktivität
        public const int KTLeistung = 18;                       // Kategorie: Leistung
		public const int KTArbeit = 19;                         // Kategorie: Arbeit
		public const int KTSinuswinkel = 20;                    // Kategorie: Sinuswinkel
		public const int KTWinkel = 21;                         // Kategorie: Winkel
        public const int KTEreignisse = 22;                         // Kategorie: Ereignisse

        /// <summary>
        /// Codes from 1000 upward are line-sensor categories and do not overlap with the unit
        /// categories 0 to 22.
        /// </summary>
        public const int KTUnbekannterLiniensensor = 1000;      // unbekannter Line Sensor, spielt keine Rolle

        public const int KTA = 1001;                           // Kategorie: Analogwert
		public const int KTB = 1002;                           // Kategorie: Nullanteil
		public const int KTBII = 1003;                         // Kategorie: Nullanteil2
		public const int KTH = 1004;                           // Kategorie: Endwert(Im Datensatz enthalten)
		public const int KTHII = 1005;                         // Kategorie: Endwert2(Im Datensatz enthalten)
		public const int KTT = 1006;                           // Kategorie: Temperatur(in Celsius)
		public const int KTX = 1007;                           // Kategorie: X Wert (im Datensatz enthalten)
		public const int KTY = 1008;                           // Kategorie: Y Wert(Im Datensatz enthalten)
		public const int KTD = 1009;                           // Kategorie: Dehnung
		public const int KTI = 1010;                           // Kategorie: Strom(I)
		/// <summary>
		/// The numbering has gaps here (1011, 1012 and 1014 are unused), so the codes are not a
		/// continuous index.
		/// </summary>
		public const int KTE = 1013;                           // Kategorie: Energie
		public const int KTL = 1015;                           // Kategorie: Induktivität (L)
		public const int KTS = 1016;                           // Kategorie: Scalefaktor
		public const int KTV = 1017;                           // Kategorie: Volumen 
		/// <summary>
		/// The four temperature variants each cover a shifted window of about 1000 degrees: from
		/// -240 °C, -150 °C, -60 °C and -50 °C upward.
		/// </summary>
		public const int KTT4Pkt_0 = 1030;                     // angelehn Celsius, abweichende Temperaturzählung von  -240,0°C bis 759,0°C
		public const int KTT4Pkt_90 = 1031;                    // angelehn Celsius, abweichende Temperaturzählung von  -150,0°C bis 849,0°C
		public const int KTT4Pkt_180 = 1032;                   // angelehn Celsius, abweichende Temperaturzählung von  -60,0°C bis  940,0°C
		public const int KTT4Pkt_270 = 1033;                   // angelehn Celsius, abweichende Temperaturzählung von   -50,0°C bis  1050,0°C
		/// <summary>
		/// Calibres 1 to 8 are consecutive codes from 1040; calibre n is 1039 + n.
		/// </summary>
		public const int KTKaliber_1 = 1040;                   // Kategorie: 1.Kaliber 
		public const int KTKaliber_2 = 1041;                   // Kategorie: 2.Kaliber 
		public const int KTKaliber_3 = 1042;                   // Kategorie: 3.Kaliber 
		public const int KTKaliber_4 = 1043;                   // Kategorie: 4.Kaliber 
		public const int KTKaliber_5 = 1044;                   // Kategorie: 5.Kaliber 
		public const int KTKaliber_6 = 1045;                   // Kategorie: 6.Kaliber 
		public const int KTKaliber_7 = 1046;                   // Kategorie: 7.Kaliber 
		public const int KTKaliber_8 = 1047;                   // Kategorie: 8.Kaliber 
		public const int KTKI = 1060;                          // Kategorie: Strom I (Im Datensatz enthalten)
		public const int KTKII = 1061;                         // Kategorie: Strom II (Im Datensatz enthalten)
		public const int KTEI = 1062;                          // Kategorie: Energie I (Im Datensatz enthalten)
		public const int KTEII = 1063;                         // Kategorie: Energie II (Im Datensatz enthalten)       

		public const int KTQ = 1070;                           // Kategorie: Ratewert des Q - Wertes (Im Datensatz enthalten)
		public const int KTU = 1071;                           // Kategorie: Spannung(U)

		public const int KTAz = 1072;                          // Kategorie: Azimut
		public const int KTEl = 1073;                          // Kategorie: Elevation
		public const int KTRo = 1074;                          // Kategorie: Roll(Im Datensatz enthalten)
		public const int KTaX = 1075;                          // Kategorie: Beschleunigung X (Im Datensatz enthalten)
		public const int KTaY = 1076;                          // Kategorie: Beschleunigung Y (Im Datensatz enthalten)
		public const int KTaZ = 1077;                          // Kategorie: Beschleunigung Z (Im Datensatz enthalten)
		/// <summary>
		/// The "m" codes are measuring ranges 1 to 3 for acceleration. They follow the X, Y and Z
		/// acceleration codes at 1075 to 1077.
		/// </summary>
		public const int KTmX = 1078;                          // Kategorie: Beschleunigung Meßbereich 1 (Im Datensatz enthalten)
		public const int KTmY = 1079;                          // Kategorie: Beschleunigung Meßbereich 2 (Im Datensatz enthalten)
		public const int KTmZ = 1080;                          // Kategorie: Beschleunigung Meßbereich 3 (Im Datensatz enthalten)                  
    
        //----------------------------------------
        // Fehlercodes        
        public const int fktSonstiges = 0;                      // nicht näher spezifizierbarer Fehler

        /// <summary>
        /// Error codes are grouped in tens by area: 10s and 20s for setup, 30s for menu and
        /// actions, 40s for transfer, 50s for device time, and 60s for parameters.
        /// </summary>
        public const int fktDLLInit = 10;                       // Initialisieren der DLL
        public const int fktMessanlagenfamilie = 21;            // interner Fehler in fktMessanlagenfamilie
        public const int fktUnterstuetzteMessanlagen = 22;      // interner Fehler in function fktUnterstuetzteMessanlagen
        public const int fktUnterstuetzteSprachen = 23;         // interner Fehler in function fktUnterstuetzteSprachen
        public const int fktSetzeSprache = 24;                  // interner Fehler in function fktSetzeSprache
        public const int fktLeseInitparameterstruktur = 25;     // interner Fehler beim Lesen der Init-Parameter
        public const int fktEigenschaftvorhanden = 26;          // interner Fehler in function fktEigenschaftVorhanden

        public const int fktLeseMenue = 30;                     // interner Fehler in function fktLeseMenue
        public const int fktAktionAusfuehren = 31;              // interner Fehler bei der Ausführung einer aktion

        public const int fktInitialisierung = 40;               // Fehler bei Vorbereiten des Treibers für eine Datenübertragung
        public const int fktFinalisierung = 41;                 // Fehler bei Abschluss eines Treibers
        public const int fktTransaktion = 42;                   // Fehler beim Transaktionsmanagement
        public const int fktAktuelleMessanlagename = 43;

        public const int fktLesezeit = 50;                      // Fehler im Zusammenhang mit dem Lesen der Messgerätezeit
        public const int fktSetzezeit = 51;                     // Fehler im Zusammenhang mit dem Setzen der Messgerätezeit

        public const int fktLeseParameterarrays = 60;           // Fehler beim Lesen der Parameterarrays
        public const int fktLeseParameterstruktur = 61;         // Fehler beim Lesen der Parameterstruktur
        public const int fktLeseParameterindizes = 62;          // Fehler beim Lesen der Parameterindizes
        public const int fktLeseParameter = 63;                 // Fehler beim Lesen der Parameter
        public const int fktSchreibeParameter = 64;             // Fehler beim Schreiben von Parametern
        public const int fktLoescheParameter = 65;              // Fehler beim Löschen von Parametern
        public const int fktKopiereParameter = 66;              // Fehler beim Kopieren von Parametern
        public const int fktTesteParameter = 67;                // Fehler beim Testen von Parametern
        
        /// <summary>
        /// fktBasisSpez and fktLeseMessprojekte share the value 100. A code of 100 does not show
        /// which one is meant.
        /// </summary>
        public const int fktBasisSpez = 100;                    // unspezifizierter Fehler über alle Erweiterungen hinweg
        public const int fktLeseMessprojekte = 100;             // Fehler beim Lesen von Messprojektnamen in [Einlesen]
        public const int fktLeseAnzahlMesswerte = 101;          // Fehler beim Lesen der Anzahl von Messwerten in [Einlesen]
        public const int fktLeseMesswerteDirekt = 102;          // Fehler beim Lesen der Messgerätezeit bzw. von Analogkanälen
        public const int fktLeseMesswerte = 103;                // Fehler beim Lesen von Messwerten
        public const int fktSchreibeMesswerte = 104;            // Fehler beim Schreiben von Messwerten
        public const int fktLoescheMesswerte = 105;             // Fehler beim Löschen von Messwerten
		public const int fktLeseAnzahlMeldungen = 106;          // Fehler beim Lesen der Anzahl von Meldungen in [Einlesen]
        public const int fktLeseMeldungen = 107;                // Fehler beim Lesen von Meldungen
        public const int fktLoescheMeldungen = 108;             // Fehler beim Löschen von Meldungen
        /// <summary>
        /// Codes from 109 onward belong to extension interfaces and increase by one for each
        /// operation.
        /// </summary>
        public const int fktISonde_LeseInfos = 109;             // Fehler beim Lesen der Infos für Treibersteuerelemente
        public const int fktISonde_LeseSteuerelemente = 110;    // Fehler beim Lesen der Steuerelemente
        public const int fktISonde_SteuerelementeAusfuehren = 111; // Fehler beim Ausführen der Steuerelemente
        public const int fktISonde_Befehl = 112;                // Fehler bei der Ausführung eines Gerätespezifischen Befehles
		public const int fktIMeldungsspeicher_SchreibeMeldungen = 113; // Fehler beim Speichern von Meldungen (Interface IMeldungsspeicher)
		public const int fktISync_MasterSyncStart = 114;		// Fehler beim Starten der Online Synchronisation (Master) (Interface ISync)
		public const int fktISync_MasterSyncEnd = 115;			// Fehler beim Beenden der Online Synchronisation (Master) (Interface ISync)
		public const int fktITunnel_TunnelOpen = 116;			// Fehler beim Öffnen des Tunnelmodus (Interface ITunnel)
		public const int fktITunnel_TunnelClose = 117;			// Fehler beim Schließen des Tunnelmodus (Interface ITunnel)
		public const int fktITunnel_TunnelData = 118;			// Fehler beim Weiterleiten der Tunneldaten (Interface ITunnel)
		public const int fktIHilfe_GetHelp = 119;				// Fehler beim Aufruf der Hilfe (Interface IHilfe)

        //----------------------------------------
        // Zustände        
        public const int zsParameterStart = 0;
        /// <summary>
        /// States come in start/end pairs: even values mark the start and the following odd value
        /// marks the end.
        /// </summary>
        public const int zsParameterEnde = 1;
        public const int zsParameterarrayStart = 2;
        public const int zsParameterarrayEnde = 3;
        public const int zsEinlesenStart = 4;
        public const int zsEinlesenEnde = 5;
        public const int zsLeseMesswerteDirektStart = 6;
        public const int zsLeseMesswerteDirektEnde = 7;

        //----------------------------------------
        // Fortschrittsbalkensteuerbefehle
        public const int wfAnzeigen = 1;                        // Fortschrittsbalken anzeigen
        /// <summary>
        /// Each flag is a separate power of two, so flags can be combined into one command.
        /// </summary>
        public const int wfVerbergen = 2;                       // Fortschrittsbalken verbergen
        public const int wfTextSetzen = 4;                      // Text im Fortschrittsbalken setzen
        public const int wfProzentSetzen = 8;                   // Prozenten im Fortschrittsbalken setzen
        public const int wfAbbruchSetzen = 16;                  // Abbruchmodus EIN
        public const int wfAbbruchLoeschen = 32;                // Abbruchmodus AUS
        public const int wfAbbruchZuruecksetzen = 64;           // Abbruchstatus löschen
        public const int wfAbbruchTesten = 128;                 // Status des Abbruchs testen

        /// <summary>
        /// Because the bits are distinct, the sum equals a bitwise OR: 1 + 4 = 5.
        /// </summary>
        public const int wfAnzeigenText = wfAnzeigen + wfTextSetzen;
        /// <summary>
        /// 1 + 4 + 8 = 13.
        /// </summary>
        public const int wfAnzeigenTextProzent = wfAnzeigen + wfTextSetzen + wfProzentSetzen;
        /// <summary>
        /// 1 + 4 + 8 + 16 = 29.
        /// </summary>
        public const int wfAnzeigenTextProzentAbbruch = wfAnzeigen + wfTextSetzen + wfProzentSetzen + wfAbbruchSetzen;
        /// <summary>
        /// 1 + 4 + 16 = 21.
        /// </summary>
        public const int wfAnzeigenTextAbbruch = wfAnzeigen + wfTextSetzen + wfAbbruchSetzen;

        //----------------------------------------
        // Arten der Messages
        public const int tyWarnung = 0;
        /// <summary>
        /// Message kinds; these are plain values, not flags.
        /// </summary>
        public const int tyFehler = 1;
        public const int tyInformation = 2;
        public const int tyBestaetigung = 3;
        public const int tyBenutzerdefiniert = 4;

        //----------------------------------------
        // Buttonsets
        public const int btsOk = 0;
        public const int btsOKAbbruch = 1;
        public const int btsOkHilfe = 2;
        public const int btsOKAbbruchHilfe = 3;
        public const int btsJaNein = 4;
        public const int btsJaNeinAbbruch = 5;
        public const int btsJaNeinHilfe = 6;
        public const int btsJaNeinAbbruchHilfe = 7;

		//----------------------------------------
		// Abstimmmeldungen
		public const int btOk = 0;
		public const int btAbbruch = 1;
		public const int btJa = 2;
		public const int btNein = 3;

        //----------------------------------------
        // Aktionen
		public const int akEinlesen = 1;
        public const int akProgrammierung = 2;
        public const int akTerminalbetrieb = 3;
        public const int akFirmwareUpdate = 4;
        public const int akLeseMesswerteDirekt = 5;

        
		//----------------------------------------
		// Eingang
		public const int etUnbekannt = 0;
		/// <summary>
		/// Input types are grouped in tens: 1 and 2 are analogue, 11 to 14 are vibrating wire, and
		/// 21 to 24 are RS485 buses. From 31 onward the values are sequential and mixed.
		/// </summary>
		public const int etSpannungAnalog = 1;
		public const int etStromAnalog = 2;
		public const int etSchwingsaiteZW = 11;
		public const int etSchwingsaiteR = 12;
		public const int etSchwingsaitePGZW = 13;
		public const int etSchwingsaitePGR = 14;
		public const int etRS485MBus = 21;
		public const int etRS485NMG = 22;
		public const int etRS485HPG = 23;
		public const int etRS485TORSATRA = 24;
		public const int etManuell = 31;
		public const int etRS485MFA = 32;
		public const int etRS485UltraMFA = 33;
		public const int etWXT510 = 34;
		public const int etIntern = 35;
		public const int etMessanlageDirekt = 36;
		public const int etSchwingsaite1_f = 37;
		public const int etSchwingsaitef2 = 38;
		public const int etSchwingsaiteNW = 39;
		public const int etRS485PribeVia = 40;
		public const int etHydraulik = 41;

		//----------------------------------------
		// Protokoll bzw. Gerätgruppe
		public const int prUnbekannt = 0;
		public const int prGLA = 1;
		public const int prGLNP = 2;
		public const int prLANNELIO = 3;
		public const int prGLE = 4;
		public const int prGLVP = 5;

		//----------------------------------------
		// Treiber Beispielcodes
		public const int tmtEgal = -1;
		public const int tmtDigitalsensor = 0;
		public const int tmtMessanlage = 1;
		public const int tmtIntern = 2;

		public const int tstEgal = -1;
		/// <summary>
		/// Sensor protocols 0 to 5.
		/// </summary>
		public const int tstMFAProtocole = 0;                   // MFA compatible Sonde           
		public const int tstUltraMFAProtocole = 1;              // Erweiterte Version des MFA Projektoles           
        public const int tstMBusProtocole = 2;                  // M-Bus Protokoll
		public const int tstWeatherStationWXT510 = 3;			// Wetterstation WXT510
		public const int tstMultiplexer = 4;					// online Multiplexer
		/// <summary>
		/// Has the same value as tstSyncLog (5).
		/// </summary>
		public const int tstBelrenexProtocole = 5;				// Glötzl Messgeräte

		// spezielle Arten
		public const int tstMCC = 0;
		/// <summary>
		/// These special kinds reuse the values 0 to 4 of the protocol codes above, so the meaning
		/// depends on which list the caller is working with.
		/// </summary>
		public const int tstMFAV6 = 1;
		public const int tstMDL41 = 2;
		public const int tstMFC61 = 3;
		public const int tstMFM71 = 4;

		// spezielle Sondenarten
		public const int tstSyncLog = 5;	                    // log for syncs
		/// <summary>
		/// Has the same value as tstRemoteImport (6).
		/// </summary>
		public const int tstRemoteImport = 6;                   // log for remote imports

        //----------------------------------------
        // native Hilfecodes
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Inhalt wird die Startseite der Hilfe geöffnet.
        /// </summary>
        public const int hctInhalt = 0;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Index wird die Aufbauseite der Hilfe geöffnet.
        /// </summary>
        public const int hctIndex = 1;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Suchen wird die Seite mit Suchmaske geöffnet.
        /// </summary>
        public const int hctSuchen = 2;

        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Eigenschaften öffnet sich die Eigenschaftsseite.
        /// </summary>
        public const int hctEigenschaften = 10;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Eigenschaften Allgemein öffnet sich die Eigenschaftsseite Karteireiter Allgemein.
        /// </summary>
        public const int hctEigenschaften_Allgemein = 11;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Eigenschaften Zugangsparameter öffnet sich die Eigenschaftsseite Karteireiter Zugangsparameter.
        /// </summary>
        public const int hctEigenschaften_Zugangsparameter = 12;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Eigenschaften AutoLesen öffnet sich die Eigenschaftsseite Karteireiter AutoLesen.
        /// </summary>
        public const int hctEigenschaften_AutoLesen = 13;

        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Treiberinfo öffnet System seine Eigenseite.
        /// </summary>
        public const int hctTreiberinfo = 20;

        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Einlesen öffnet sich die Einlesenseite.
        /// </summary>
        public const int hctEinlesen = 30;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Einlesen Vorlauf öffnet sich die Vorlaufseite.
        /// </summary>
        public const int hctEinlesen_Vorlauf = 31;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Einlesen Vorschau öffnet sich die Vorschauseite.
        /// </summary>
        public const int hctEinlesen_Vorschau = 32;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Einlesen Loeschen öffnet sich die Löschseite.
        /// </summary>
        public const int hctEinlesen_Loeschen = 33;

        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Direktmessung öffnet sich die Seite bzgl. Direktmessung.
        /// </summary>
        public const int hctDirektmessung = 40;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Direktmessung öffnet sich die Optionenseite bzgl. Direktmessung.
        /// </summary>
        public const int hctDirektmessungOptionen = 41;

        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit Parameter öffnet sich die Parameterseite.
        /// </summary>
        public const int hctParameter = 50;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit ParameterArray öffnet sich die Parameterseite mit Beispiel Parameterarray.
        /// </summary>
        public const int hctParameterArray = 51;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit ParameterIndex öffnet sich die Parameterseite mit Beispiel Parameterindex.
        /// </summary>
        public const int hctParameterIndex = 52;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit ParameterParameter öffnet sich die Parameterseite mit Beispiel Parameter.
        /// </summary>
        public const int hctParameterParameter = 53;

        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit LeseParameter öffnet sich die Seiten bzgl. LeseParameter.
        /// </summary>
        public const int hctLeseParameter = 60;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit LeseParameterArray öffnet sich die Seiten bzgl. LeseParameterArray.
        /// </summary>
        public const int hctLeseParameterArray = 61;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit LeseParameterIndex öffnet sich die Seiten bzgl. LeseParameterIndex.
        /// </summary>
        public const int hctLeseParameterIndex = 62;

        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit SchreibeParameter öffnet sich die Seiten bzgl. SchreibeParameter.
        /// </summary>
        public const int hctSchreibeParameter = 70;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit SchreibeParameterArray öffnet sich die Seiten bzgl. SchreibeParameterArray.
        /// </summary>
        public const int hctSchreibeParameterArray = 71;
        /// <summary>
        /// interne Abarbeitungssteuerung der Onlinehilfe. Mit SchreibeParameterIndex öffnet sich die Seiten bzgl. SchreibeParameterIndex.
        /// </summary>
        public const int hctSchreibeParameterIndex = 72;
    }
  
    //****************************************************************************
    // Datendefinition für die Parameter intern im Treiber

    /// <summary>
    /// Struktur für ein Strukturelement
    /// </summary>
    public struct Strukturelement
    {
        /// <summary>
        /// Name des Elementes
        /// </summary>        
        public string Name;

        /// <summary>
        /// im Dialog anzuzeigender Text
        /// </summary>
        public string Anzeigename;

        /// <summary>
        /// Typ des Elementes
        /// </summary>
        public Strukturelementtyp Typ;
 
		/// <summary>
		/// HelpContext Wert für die Onlinehilfe (.htm) -> SELDANOR.Strings.HelpContext
		/// </summary>
		public int HelpContext;
              
        /// <summary>
        /// keine Spezifizierung für das DLL vorhanden
        /// </summary>
        public string Visible;

        /// <summary>
        /// Identifier für die Section im Dialog
        /// </summary>
        public string Section;
		
        /// <summary>
        /// keine Spezifizierung für das DLL vorhanden
        /// </summary>
        public string ReadOnly;

		/// <summary>
		/// Default Wert
		/// </summary>
		public string Default;

        /// <summary>
        /// Länge für String - Eingabe
        /// </summary>
        public int Laenge;

        /// <summary>
        /// unterer Grenzwert (nur relevant für numerische Werte)
        /// </summary>
        public string Minimum;

        /// <summary>
        /// oberer Grenzwert (nur relevant für numerische Werte)
        /// </summary>
        public string Maximum;

        /// <summary>
        /// Anzahl der Nachkommastellen (interne Darstellung metrisch)
        /// </summary>
        public string Nachkommastellen;

        /// <summary>
        /// Name des Nachschlage - Arrays in der entsprechenden Struktur
        /// </summary>
        public string Nachschlagearray;

        /// <summary>
        /// Anzeigefeld des Nachschlage - Arrays in der entsprechenden Struktur
        /// </summary>
        public string Nachschlageanzeigefeld;

        /// <summary>
        /// zulässige Zeitauflösung des Parameters
        /// </summary>
        public Zeitaufloesung zeitaufloesung;

        /// <summary>
        /// ; - separierte Liste von Elementnamen
        /// </summary>
        public string Elementnamen;

        /// <summary>
        /// ; - separierte Liste von Elementanzeigenamen inkl. Einheitenanzeige
        /// </summary>
        public string Elementanzeigenamen;

        /// <summary>
        /// ; - separierte Liste von Elementanzeigenamen ohne Einheitenanzeige
        /// </summary>
        public string Elementlistenanzeigenamen;

        /// <summary>
        /// ist Eingabe begrenzt auf spezifizierte Zeichen, wenn leer nicht begrenzt
        /// </summary>
        public string ErlaubteZeichen;

        /// <summary>
        /// passwortgeschützt - Eingabe
        /// </summary>
        public bool PasswordMode;

        /// <summary>
        /// Sets only the time resolution to seconds and turns off password mode. All other fields
        /// keep their current contents: null and 0 for a fresh struct.
        /// </summary>
        public void SetDefaults()
		{
             zeitaufloesung = Zeitaufloesung.Sekunden;
             PasswordMode = false;
        }
	}

    /// <summary>
    /// Systemparamaterstruktur
    /// </summary>
    public struct Parameterstruktur
    {
        /// <summary>
        /// Elemente für Editoren
        /// </summary>
        public Strukturelement[] Elemente;

        /// <summary>
        /// Abhängigkeiten
        /// </summary>
        public string Bedingungen; 


        /// <summary>
        /// Linear search that ignores case: "Pfad" finds "PFAD". If several elements share a name,
        /// the first one wins. On failure, Element is an empty struct with null strings, so callers
        /// must check the return value before using its fields.
        /// </summary>
        public bool SearchElement(string Name, out Strukturelement Element)
        {
            for (int i=0;i<Elemente.Length; i++)
                if (String.Compare(Elemente[i].Name, Name, true)==0)
                {
                    // The struct is copied, so changes to the returned Element do not reach the
                    // array.
                    Element = Elemente[i];
                    return true;
                }
            Element = new Strukturelement();
            return false;
        }
    }
}
