using System;
using SELDANOR.Drivers;
using TORSATRA.Logic;
using TORSATRA.Resources;

namespace TORSATRA
{
	/// <summary>
	/// Der Treiber für die Messanlage BohrlochModulSonde.
	/// </summary>
	public class MessanlageTORSATRASimulation : IVersion, IMessanlagen, IVerbindung, IEigenschaften, IMenue, IInitialisierung, IFehler, ISonde, IMesswerte, IParameters, ISprachen
	{
		/// <summary>
		/// Der Name der Messanlage.
		/// </summary>
		private const string MessanlageName = "TORSATRASimulation";

		/// <summary>
		/// Der Anzeigename der Messanlage.
		/// </summary>
		private string MessanlageAnzeigename = TORSATRAResources.TORSATRASimulation;

		#region Parameterarray

		/// <summary>
		/// Der Name des Parameterarray für die Messstellen.
		/// </summary>
		private const string cMeasuringPoints = "Messstellen";

		/// <summary>
		/// Der Name des Parameterarray für die Direktmessung.
		/// </summary>
		private const string cDirektmessung = "Direktmessung";

		#endregion Parameterarray

		#region Menüaktionen

		/// <summary>
		/// Die AktionID für Sondentest
		/// </summary>
		private const int CMA_akSondentest = 10;

		#endregion Menüaktionen

		/// <summary>
		/// Ein Callback auf den Meldungsdialog in der BHWin_CL.
		/// </summary>
		private MeldungsfensterCallback mymeldungsfensterCallback;

		/// <summary>
		/// Ein Callback auf den Wartendialog in der BHWin_CL.
		/// </summary>
		private WartenfensterCallback mywartenfensterCallback;

		/// <summary>
		/// Die letzte aufgetretene Funktionsid.
		/// </summary>
		private int LetzteFunktionID;

		/// <summary>
		/// Der Text des letzten aufgetretenen Fehler.
		/// </summary>
		private string LetzterFehlertext;
		/// <summary>
		/// Die Parameter, die der Initialisierung beim letzten Mal übergeben wurden.
		/// </summary>
		private DriverContainer SaveInitParameter = new DriverContainer();

		/// <summary>
		/// Der Index des aktuellen Messanlagennamens.
		/// </summary>
		private int AktuelleMessanlageIdx;

		/// <summary>
		/// Das Datenverzeichnis für die Treiber, das von der Klasse Drivers zur Verfügung gestellt wird.
		/// </summary>
		private string Treiberdatenverzeichnis;

		/// <summary>
		/// Stummschalten des Treibers-
		/// </summary>
		private bool Stumm;

		#region Authentifizierung

		/// <summary>
		/// flagt ob die Authentifizierung erfolgreich war.
		/// </summary>
		private bool Authentification;

		/// <summary>
		/// Zahl für Schlüsselberechnung
		/// </summary>
		private long CryptNo;

		#endregion Authentifizierung

		#region TORSATRA

		/// <summary>
		/// Das TORSATRA Objekt.
		/// </summary>
		private ComPortTORSATRASimulation ComPort;

		#endregion TORSATRA

		#region Fehlerbehandlung und Meldungsfenster

		/// <summary>
		/// Setzt den Fehler
		/// </summary>
		/// <param name="FunktionID">Die ID der Funktion, in der der Fehler auftrat. 
		/// (IInitialisierungID, IVerbindungID, IMessenID, IVersionID, IMesswerteID)</param>
		/// <param name="Fehlertext">Der Text bzw. die TextID des Fehlers. 
		/// Sinnvollerweise 20 Zeichen lang und mit Fehlercode. </param>
		private void SetzeFehler(int FunktionID, string Fehlertext)
		{
			LetzteFunktionID = FunktionID;
			LetzterFehlertext = Fehlertext;
		}

		/// <summary>
		/// Verwaltungsfenster wird aufgerufen, um die Wardefunktionalität zu realisieren.
		/// </summary>
		/// <param name="Aktion">Die Aktion die ausgeführt werden soll</param>
		/// <param name="Text">Der Text der im Wartenfester angezeigt werden soll</param>
		/// <param name="Prozent">Der fortschritt der Aktion angegeben in % </param>
		/// <returns>Der Rückgabewert gibt an ob Abbruch gedrückt wurde</returns>
		public bool SimpleWartenfensterCallback(int Aktion, string Text, double Prozent)
		{
			// Every waiting-window call goes through here so that the display name of the
			// measuring system is always passed as the title.
			return mywartenfensterCallback(Aktion, MessanlageAnzeigename, Text, Prozent);
		}

		/// <summary>
		/// Verwaltungsfenger wird aufgerufen, um die Meldungsfunktionalität zu realisieren.
		/// </summary>
		/// <param name="Aktion">Meldung Aktion die angewendet werden soll</param>
		/// <param name="FunktionID">Id der Funktion die den MeldungsDialog aufruft</param>
		/// <param name="Text">Der Text der im Meldungsdialog angezeigt werden soll</param>
		/// <param name="Typ">Typ der Meldung (1= Fehler)</param>
		/// <param name="Buttons">Anzahl der Buttons(1,2,3)</param>
		/// <param name="HelpCtx">HelpContext Id des Hilfetextes</param>
		/// <returns>Trägt den Fehler des Geräts in das Fenster ein</returns>
		public int SimpleMeldungsfensterCallback(MeldungsfensterAktion Aktion, int FunktionID, string Text, int Typ, int Buttons, int HelpCtx)
		{
			// The full text also serves as the short text. Callers that need the 20-character
			// limit must use the overload with Kurztext.
			return SimpleMeldungsfensterCallback(Aktion, FunktionID, Text, Text, Typ, Buttons, HelpCtx);
		}

		/// <summary>
		/// Verwaltungsfenger wird aufgerufen, um die Meldungsfunktionalität zu realisieren.
		/// </summary>
		/// <param name="Aktion">Meldung Aktion die angewendet werden soll</param>
		/// <param name="FunktionID">Id der Funktion die den MeldungsDialog aufruft</param>
		/// <param name="Text">Der Text der im Meldungsdialog angezeigt werden soll</param>
		/// <param name="Kurztext">Kurzer Fehler (Max 20Z)</param>
		/// <param name="Typ">Typ der Meldung (1= Fehler)</param>
		/// <param name="Buttons">Anzahl der Buttons(1,2,3)</param>
		/// <param name="HelpCtx">HelpContext Id des Hilfetextes</param>
		/// <returns>Trägt den Fehler des Geräts in das Fenster ein</returns>
		public int SimpleMeldungsfensterCallback(MeldungsfensterAktion Aktion, int FunktionID, string Text, string Kurztext, int Typ, int Buttons, int HelpCtx)
		{
			int rc = 0;

			//Text ist 20Zeichen
			if (Aktion != MeldungsfensterAktion.Anzeigen)
			{
				// Every action except a pure Anzeigen records the short text as the last error, so
				// LetzterFehler can report it later.
				SetzeFehler(FunktionID, Kurztext);
			}

			// Muting suppresses only the dialog. The error is still recorded, and the method
			// returns 0 as if no button had been pressed.
			if (Stumm == false)
			{
				// Fehlersetzen records the error without showing anything. AnzeigenFehlersetzen
				// both records it and shows the dialog.
				if (Aktion != MeldungsfensterAktion.Fehlersetzen)
				{
					rc = mymeldungsfensterCallback(MessanlageAnzeigename, Text, Typ, Buttons, HelpCtx);
				}
			}
			return rc;
		}
		#endregion

		#region IVersion Members

		/// <summary>
		/// Liest die Version der Schnittstelle.
		/// </summary>
		/// <param name="SchnittstelleID">ID der Schnittstelle:
		/// 1=Messprogramm
		/// 2=Testsuite
		/// 3=Prüflabor
		/// 4=BetaversionMessprogramm
		/// 5=BetaversionTestsuite
		/// 6=BetaversionPrüfprogramm
		/// 7= Simulation 
		/// 10=BetaversionSimulation</param>
		/// <param name="SchnittstelleHauptversion">Hauptversionsnummer der Schnittstelle.
		/// Diese Versionsnummer wird sehr selten erhöht.</param>
		/// <param name="SchnittstelleUnterversion">Unterversionsnummer der Schnittstelle.
		/// Die Unterversion wird dann erhöht, wenn zusätzliche Funktionalitäten eingebaut werden.
		/// Diese Versionsnummer sollte immer aufwärtskompatibel sein.</param>
		/// <param name="DLLHauptversion">Hauptversion der Dll.
		/// Diese Versionsnummer wird in dem Moment erhöht, wenn die Gültigkeit von Parametern
		/// verletzt wird.</param>
		/// <param name="DLLUnterversion">Unterversion der Schnittstelle.
		/// Die Unterversion wird dann erhöht, wenn das nachkommende Modell der Messanlage 100%tig aufwärtskompatibel ist.</param>
		/// <param name="DLLVersionsdatum">DLL-Versionsdatum</param>
		/// <returns>true, wenn die Version bekannt ist.</returns>
		public bool DLL_Version_Belrenex(out DLL_SchnittstelleID SchnittstelleID, out int SchnittstelleHauptversion, out int SchnittstelleUnterversion,
			out int DLLHauptversion, out int DLLUnterversion, out DateTime DLLVersionsdatum)
		{
			SchnittstelleID = DLL_SchnittstelleID.Messanlage;
			// These values are fixed. The host gets the same version for every call, and the
			// result is always true.
			SchnittstelleHauptversion = Konstanten.Schnittstellehauptversion;
			SchnittstelleUnterversion = Konstanten.Schnittstelleunterversion;
			DLLHauptversion = 2;
			DLLUnterversion = 0;
			DLLVersionsdatum = new DateTime(2024, 05, 15);
			
			return true;
		}

		#endregion

		#region IMessanlagen Members

		/// <summary>
		/// Stellt fest, welche Messanlageversionen von der Dll unterstützt werden.
		/// </summary>
		/// <param name="Messanlageversionen">Alle Messanlagen, die unterstützt werden.</param>
		/// <returns>true, wenn die Messanlagen bestimmt werden konnten.</returns>
		public bool UnterstuetzteMessanlagen(out Messanlageversion[] Messanlageversionen)
		{
			// Exactly one version is reported. AktuelleMessanlagename relies on this entry being
			// at index 0.
			Messanlageversionen = new Messanlageversion[1];
			
			Messanlageversionen[0].Name = "TORSATRASimulation 1.0";
			Messanlageversionen[0].Anzeigename = TORSATRAResources.TORSATRASimulation1_0;

			return true;
		}

		/// <summary>
		/// Liest die Beschreibung der Messanlagenfamilie.
		/// </summary>
		/// <param name="messanlagenfamilieninfo">Die Informationen über die Messanlagenfamilie:
		/// Name der Messanlagenfamilie,
		/// Anzeigename,
		/// Beschreibung,
		/// Hersteller,
		/// Gerätebezeichnung.
		/// Die Informationen stehen alle in Landessprache.
		/// </param>
		/// <returns>true, wenn schon alle Informationen stimmen.</returns>
		public bool Messanlagenfamilie(out Messanlagenfamilieninfo messanlagenfamilieninfo)
		{
			messanlagenfamilieninfo.Name = MessanlageName;	// Wird intern jetzt verwendet.
			messanlagenfamilieninfo.Anzeigename = MessanlageAnzeigename;
			messanlagenfamilieninfo.Beschreibung = TORSATRAResources.SimulationBohrlochmodulsonde;
			messanlagenfamilieninfo.Hersteller = "Zalvivia Software GmbH";
			messanlagenfamilieninfo.Geraetebezeichnung = TORSATRAResources.Sonde;

			return true;
		}

		#endregion

		#region IVerbindung Members

		/// <summary>
		/// Initialisiert die Messanlage. 
		/// </summary>
		/// <param name="initparameter">Der DriverContainer der alle Initialisierungsparameter enthält.</param>
		/// <param name="programmparameter">Der DriverContainer der alle Programmparameter enthält.</param>
		/// <returns>true, wenn die Messanlage erfolgreich initialisiert worden ist.</returns>
		public bool Initialisierung(DriverContainer initparameter, DriverContainer programmparameter)
		{
			// The waiting window is opened before the try block, so the finally block closes it on
			// every exit, including the early returns for failed authentication and when no probe
			// is found.
			SimpleWartenfensterCallback(Konstanten.wfAnzeigenTextProzent, TORSATRAResources.AutomatischeSondenerkennung + "...", 0);
			try
			{
				if (!Authentification)
				{
					// Function ID 40 is recorded together with the 20-character short text, so the
					// host can query it through LetzterFehler.
					SimpleMeldungsfensterCallback(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, TORSATRAResources.UnbekannterFehler, TORSATRAResources.UnbekannterFehler20Z, Konstanten.tyFehler, Konstanten.btsOk, 0);
					return false;
				}

				AktuelleMessanlageIdx = 0;

				Parameterstruktur initparameterstruktur;
				LeseInitparameterstruktur(out initparameterstruktur);

				ComPort = new ComPortTORSATRASimulation();

				// A copy of the parameters passed here is kept. Finalisierung later deep-copies it
				// back into the caller's container.
				SaveInitParameter = new DriverContainer(initparameter);

				// The enum value is the position of the selected entry in the Elementnamen list of
				// LeseInitparameterstruktur. Reordering or inserting entries there shifts the
				// probe variant that is chosen, so that list, Elementanzeigenamen and the
				// Sondenvariante enum must stay in the same order.
				ComPort.Sondenvariante = (Sondenvariante)initparameter.GetEnumIdx("Sondenvariante", initparameterstruktur);

				// The wrapper method is passed, not the raw host callback, so progress shown
				// during detection carries the display name.
				if (!ComPort.RequestInfos(new SimpleWartenfensterCallback(SimpleWartenfensterCallback)))
				{
					SimpleMeldungsfensterCallback(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, TORSATRAResources.KeineSondegefunden, Konstanten.tyWarnung, Konstanten.btsOk, 0);
					return false;
				}

				bool ExController = false;
				foreach (ControllerInfo Info in ComPort.ControllerInfos)
				{
					if (Info.Controller == ControllerTyp.BasisEx1 || Info.Controller == ControllerTyp.BasisEx2)
					{
						ExController = true;
						break;
					}
				}

				if (ExController)
				{
					bool ExUnterstuetzung = programmparameter.GetBoolean("ExUnterstuetzung", false);
				}
			}
			finally
			{
				// Runs on every path and closes the waiting window opened above.
				SimpleWartenfensterCallback(Konstanten.wfVerbergen, "", 0);
			}

			return true;
		}

		/// <summary>
		/// Liefert den aktuellen Messanlagennamen. 
		/// </summary>
		/// <param name="Messanlagename">Der Name der Messanlage.</param>
		/// <returns>true, wenn der Name bestimmt werden konnte.</returns>
		public bool AktuelleMessanlagename(out string Messanlagename)
		{
			Messanlageversion[] messanlageversionen;				
			UnterstuetzteMessanlagen(out messanlageversionen);
			// The supported-versions array has exactly one entry, so 0 is the only valid index.
			Messanlagename = messanlageversionen[AktuelleMessanlageIdx].Name;
			return true;
		}

		/// <summary>
		/// Finalisiert die Verwendung der Messanlage. 
		/// </summary>
		/// <param name="initparameter">Der DriverContainer der alle Initialisierungsparameter enthält.</param>
		/// <returns>true, wenn der Driver finalisiert worden ist.</returns>
		public bool Finalisierung(DriverContainer initparameter)
		{
			// This writes the parameters saved during Initialisierung into the container passed
			// here. Before any Initialisierung, this is the empty container created with the
			// field.
			DriverContainer.DeepCopy(SaveInitParameter, initparameter);

			return true;
		}

		/// <summary>
		/// Liest die Struktur der Initialisierungsparameter.
		/// </summary>
		/// <param name="parameterstruktur">Die Initialisierungsparameter für diese Messanlage.</param>
		/// <returns>true, wenn die Parameterstruktur bestimmt worden ist.</returns>
		public bool LeseInitparameterstruktur(out Parameterstruktur parameterstruktur)
		{
			int i = 0;

			parameterstruktur = new Parameterstruktur();
			parameterstruktur.Bedingungen = "";
			parameterstruktur.Elemente = new Strukturelement[1];
			// This single element is named "Sondenvariante" and is read back by name in
			// Initialisierung.
			parameterstruktur.Elemente[i].Name = "Sondenvariante";
			parameterstruktur.Elemente[i].Anzeigename = TORSATRAResources.Sondenvariante;
			parameterstruktur.Elemente[i].Typ = Strukturelementtyp.Enum;
			parameterstruktur.Elemente[i].Section = TORSATRAResources.Kommunikation;
			parameterstruktur.Elemente[i].Default = "Basis";
			// These are semicolon-separated internal names. Each one pairs by position with the
			// display name at the same position in Elementanzeigenamen.
			parameterstruktur.Elemente[i].Elementnamen =
				"Basis;" +
				"BasisXYOhneB;" +
				"BasisXYMitB;" +
				"BasisKompass;" +
				"BasisKal4Pkt;" +
				"BasisKal4PktKompass;" +
				"BasisKal4PktVideo;" +
				"BasisKal4PktVideoSBA;" +	// ACHTUNG: SBA = Seitblickadapter aber wegen Kompatiblität in Messprogramm wird die Zeichenkette MSbl verwendet.
				"BasisKal8Pkt;" + 
				"BasisKal8PktKompass;" +
				"BasisKal8PktVideo;" +
				"BasisKal8PktVideoSBA;" +   // ACHTUNG: SBA = Seitblickadapter aber wegen Kompatiblität in Messprogramm wird die Zeichenkette MSbl verwendet.
				"Trivec;" +
				"BasisStreckenmesssonde;" +
				"BasisStreckenmesssondeH1_100;" +
				"BasisVideo;" +
				"BasisVideoSBA;" +			// ACHTUNG: SBA = Seitblickadapter aber wegen Kompatiblität in Messprogramm wird die Zeichenkette MSbl verwendet.
				"BasisT4Pkt;" +
				"BasisT4PktKompass;" +
				"VideoführungssondeVideo;" +
                "VideoführungssondeVideoSBA;" +   // ACHTUNG: SBA = Seitblickadapter aber wegen Kompatiblität in Messprogramm wird die Zeichenkette MSbl verwendet.
                "BasisEx;" +
				"BasisExXYOhneB;" +
				"BasisExXYMitB;" +
				"BasisExKompass;" +
				"BasisExVideo;" +
				"BasisExVideoSBA;" +		// ACHTUNG: SBA = Seitblickadapter aber wegen Kompatiblität in Messprogramm wird die Zeichenkette MSbl verwendet.
				"BasisExT4Pkt;" +
				"BasisExT4PktKompass;" +
                "Videof\uFFFDhrungssondeExVideo;" +
                "Videof\uFFFDhrungssondeExVideoSBA";       // ACHTUNG: SBA = Seitblickadapter aber wegen Kompatiblität in Messprogramm wird die Zeichenkette MSbl verwendet.

			parameterstruktur.Elemente[i].Elementanzeigenamen =
				TORSATRAResources.Basis + ";" +
				TORSATRAResources.BasisXYVorlaeuferOhneB + ";" +
				TORSATRAResources.BasisXYVorlaeuferMitB + ";" +
				TORSATRAResources.BasisKompass + ";" +
				TORSATRAResources.Basis4PunktKaliber + ";" +
				TORSATRAResources.Basis4PunktKaliberKompass + ";" +
				TORSATRAResources.Basis4PunktKaliberVideo + ";" +
				TORSATRAResources.Basis4PunktKaliberVideoMSbl + ";" + 
				TORSATRAResources.Basis8PunktKaliber + ";" +
				TORSATRAResources.Basis8PunktKaliberKompass + ";" +
				TORSATRAResources.Basis8PunktKaliberVideo + ";" +
				TORSATRAResources.Basis8PunktKaliberVideoMSbl + ";" + 
				TORSATRAResources.Trivec + ";" +
				TORSATRAResources.BasisStreckenmesssonde + ";" +
				TORSATRAResources.BasisStreckenmesssondeH1_100 + ";" +
				TORSATRAResources.BasisVideo + ";" +
				TORSATRAResources.BasisVideoMitSeitblickadapter + ";" + 
				TORSATRAResources.BasisT4Punkt + ";" +
				TORSATRAResources.BasisT4PunktKompass + ";" +
				TORSATRAResources.Videofuehrungssonde + ";" +
				TORSATRAResources.VideofuehrungssondeMitSeitblickadapter + ";" + 
				TORSATRAResources.BasisEx + ";" +
				TORSATRAResources.BasisExXYVorlaeuferOhneB + ";" +
				TORSATRAResources.BasisExXYVorlaeuferMitB + ";" +
				TORSATRAResources.BasisExKompass + ";" +
				TORSATRAResources.BasisExVideo + ";" +
				TORSATRAResources.BasisExVideoMitSeitblickadapter + ";" + 
				TORSATRAResources.BasisExT4Punkt + ";" +
				TORSATRAResources.BasisExT4PunktKompass + ";" +
				TORSATRAResources.VideofuehrungssondeEx + ";" +
				TORSATRAResources.VideofuehrungssondeExMitSeitblickadapter + ";" + 
				"";

			i++;

			return true;
		}

		#endregion

		#region IEigenschaften Members

		/// <summary>
		/// Teilt mit ob eine Eigenschaft vorhanden ist
		/// </summary>
		public bool Eigenschaftvorhanden(string Messanlagename, int Eigenschaft, out bool vorhanden)
		{
			// Only reading values directly is reported as present. Unknown property values fall
			// to false, and the method still returns true because the query itself succeeded.
			switch ((Eigenschaften)Eigenschaft)
			{
				case Eigenschaften.LeseZeit: vorhanden = false; break;
				case Eigenschaften.SetzeZeit: vorhanden = false; break;

				case Eigenschaften.Parametersicherung: vorhanden = false; break;
				case Eigenschaften.MessprojekteVorhanden: vorhanden = false; break;
				case Eigenschaften.MeldungenVorhanden: vorhanden = false; break;
				case Eigenschaften.AutoLesenMoeglich: vorhanden = false; break;
				case Eigenschaften.LeseMesswerteDirekt: vorhanden = true; break;
				case Eigenschaften.SchreibeMesswerte: vorhanden = false; break;
				case Eigenschaften.LeseMesswerte: vorhanden = false; break;
				case Eigenschaften.Archivziel: vorhanden = false; break;
				case Eigenschaften.MWFehlerInMeldungen: vorhanden = false; break;
				case Eigenschaften.AlarmeInMeldungen: vorhanden = false; break;
				case Eigenschaften.LoescheMesswerte: vorhanden = false; break;

				default: vorhanden = false; break;
			}

			return true;
		}

		private void FixFPU() { _controlfp(_MCW_EW, _EM_INVALID); }

		const int _MCW_EW = 0x0008001F;
		const int _EM_INVALID = 0x00000010;

		[System.Runtime.InteropServices.DllImport("msvcrt.dll")]
		static extern int _controlfp(int IN_New, int IN_Mask);

		#endregion IEigenschaften Members

		#region IMenue Members

		/// <summary>
		/// Führt die Aktion mit der übergebenen AktionID aus
		/// </summary>
		public bool AktionAusfuehren(int AktionID)
		{
			return false;
		}

		/// <summary>
		/// Liest die Strukur des Menüs
		/// </summary>
		public bool LeseMenue(out Menue[] menue)
		{
			// The menu offers one entry with action ID 10. AktionAusfuehren returns false for
			// every ID, including this one.
			menue = new Menue[1];
			menue[0].AktionID = CMA_akSondentest;
			menue[0].Name = TORSATRAResources.Sondentest;
			menue[0].Sichtbar = MenueSichtbar.Immer;
			menue[0].Modus = MenueModus.MitVerbindung;
			return true;
		}

		#endregion

		#region IVerbindung Members

		/// <summary>
		/// Aufsetzen zwischen Treiber-DLL und dem Programm des Anwenders. Abfrage einer Kennziffer (Schlüssel des Messgerätes).
		/// </summary>
		/// <param name="ProgramID">Die ID des Programms das die DLL aufruft.</param>
		/// <param name="CryptNo">Der Schlüssel des Gerätes wird per Referenz übergeben.</param>
		/// <returns>true, wenn der Schlüssel gelesen wurde.</returns>
		public bool DLLInit1(int ProgramID, out long CryptNo)
		{
			// Kept in the field so that DLLInit2 can check the key against the same number that
			// was handed to the caller.
			CryptNo = DriversHelp.GetCryptNo();
			this.CryptNo = CryptNo;

			// Only these three program IDs are accepted. For any other ID the CryptNo is still
			// returned and stored, but the result is false.
			switch (ProgramID)
			{
				case (int)DLL_ProgramID.Messprogramm:
				case (int)DLL_ProgramID.BetaVersionMessprogramm:
				case (int)DLL_ProgramID.Simulation:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Aufsetzen zwischen Treiber-DLL und dem Programm des Anwenders. Freigabe der DLL durch den Anwender 
		/// (Prüfung, ob in einem bestimmten Schlüsselbereich der Wert 2*CryptNo+GeräteCode steht).
		/// </summary>
		/// <param name="Treiberverzeichnis">Das aktuelle Verzeichnis der Dll.</param>
		/// <param name="Treiberdatenverzeichnis">Das Datenverzeichnis für Dlls <>"".
		/// .\programme\<Programmname>\<DLLName>\<DLLName_Version>\.
		/// Es entspricht dem Anwendungsdatenverzeichnis z.B. C:\Programme\Messprogramm\TORSATRA\TORSATRA_1.0.0.0\ &
		/// C:\Programme\Testsuite\TORSATRA\TORSATRA_2.4.5.5\</param>
		/// <param name="Debugtreiber">True wenn der Debugtreiber der Messanlage zum Einsatz kommen soll.</param>
		/// <param name="wartenfensterCallback">Callback-Routine, die ein Wartenfenster öffnet.</param>
		/// <param name="meldungsfensterCallback">Callback-Routine, die ein Meldungsfenster öffnet.</param>
		/// <param name="Key">Der Schlüssel wird von der DLL in der Middleware gesetzt.</param>
		/// <returns>true, wenn der Schlüssel richtig ist.</returns>
		public bool DLLInit2(string Treiberverzeichnis, string Treiberdatenverzeichnis, bool Debugtreiber, WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback, long Key)
		{
			// Für passwortgesicherte Anwendung
			this.Treiberdatenverzeichnis = Treiberdatenverzeichnis;
			// Both callbacks are invoked without a null check. Invoking either one before DLLInit2
			// has set it throws a NullReferenceException.
			mywartenfensterCallback = wartenfensterCallback;
			mymeldungsfensterCallback = meldungsfensterCallback;
			// Authentication succeeds only if the key matches the coding of the CryptNo stored by
			// DLLInit1, so DLLInit1 must run first. Initialisierung refuses to run while this flag
			// is false.
			Authentification = (Key == DriversHelp.KeyCoding(CryptNo));
			return Authentification;
		}

		#endregion

		#region IFehler Members

		/// <summary>
		/// Liefert den letzten aufgetretenen Fehler
		/// </summary>
		/// <param name="FunktionID">Die ID der Funktion, in der der Fehler auftrat. (IInitialisierungID, IVerbindungID, IMessenID, IVersionID, IMesswerteID)</param>
		/// <param name="Fehlertext">Der Text des Fehlers. Sinnvollerweise 20 Zeichen lang.</param>
		/// <returns>true, wenn ein Fehler vorliegt.</returns>
		public bool LetzterFehler(out int FunktionID, out string Fehlertext)
		{

			// An error counts as present exactly when the stored text is non-empty. A null or
			// empty text reports FunktionID 0 and an empty text.
			bool rc = !string.IsNullOrEmpty(LetzterFehlertext);
			if (rc)
			{
				FunktionID = LetzteFunktionID;
				Fehlertext = LetzterFehlertext;
				return rc;
			}
			FunktionID = 0;
			Fehlertext = "";
			return rc;
		}


		/// <summary>
		/// Löscht den letzte Fehler
		/// </summary>
		/// <returns>true, wenn der Fehler gelöscht wurde.</returns>
		public bool LoescheFehler()
		{
			// Only the text is cleared. The old function ID stays in the field but is not
			// reported, because the empty text means there is no error.
			LetzterFehlertext = "";
			return true;
		}

		#endregion

		#region ISonde Members

		/// <summary>
		/// Gibt die Sonden und Kanalinfo zurück
		/// </summary>
		public bool LeseInfos(out Sondeninfo Sondeninfo, out Kanalinfo[] Kanalinfos)
		{
			// The first pass only counts the channels, so the array can be sized exactly. Display-only
			// channels are skipped here, and the filling loop below must use the same filter,
			// otherwise the array is too short or has empty slots.
			int MaxAnzahlKanaele = 0;

			// ComPort is created only by Initialisierung. Calling this before a successful
			// Initialisierung fails on the null reference.
			for (int i = 0; i < ComPort.ControllerInfos.Count; i++)
			{
				ControllerInfo Info = (ControllerInfo)ComPort.ControllerInfos[i];
				for (int j = 0; j < Info.Kanalinfos.Length; j++)
				{
					if (Info.Kanalinfos[j].Kategorie != Kanalkategorie.Anzeige)
					{
						MaxAnzahlKanaele++;
					}
				}
			}

			Kanalinfos = new Kanalinfo[MaxAnzahlKanaele];

			int AnzahlKanaele = 0;

			for (int i = 0; i < ComPort.ControllerInfos.Count; i++)
			{
				ControllerInfo Info = (ControllerInfo)ComPort.ControllerInfos[i];
				for (int j = 0; j < Info.Kanalinfos.Length; j++)
				{
					if (Info.Kanalinfos[j].Kategorie != Kanalkategorie.Anzeige)
					{
						Kanalinfos[AnzahlKanaele] = Info.Kanalinfos[j];

						AnzahlKanaele++;
					}
				}
			}

			Sondeninfo = new Sondeninfo();
			Sondeninfo.Orientierung = Orientierung.VertikalOderHorizontal;
			Sondeninfo.VertUmschlag180Grad = true;
			Sondeninfo.HorizUmschlag180Grad = false;
			Sondeninfo.HorizUmschlagAnschlussvert = true;
			Sondeninfo.HorizUmschlag90Gradlinks = false;
			Sondeninfo.VertUmschlag180GradSchrittweise = false;

			// The checks are in priority order. An XYVorlaeufer controller wins over a
			// Gleitdeformeter, which wins over a Streckenmesssonde, and only the first match
			// changes the defaults.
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

			// Without a recognised controller the orientation stays unknown, and the default falls
			// back to vertical with the connector at the top.
			if (Sondeninfo.Orientierung == Orientierung.VertikalOderHorizontal)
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

			// The 90-degree left reversal takes precedence. Otherwise a vertical connector
			// reversal gives Reversierung. For example, a probe with no special controller keeps
			// HorizUmschlagAnschlussvert true and so gets Reversierung.
			if (Sondeninfo.HorizUmschlag90Gradlinks)
			{
				Sondeninfo.DefaultHorizUmschlagtyp =  MPUmschlagtyp.us90Gradlinks;
			}
			else if (Sondeninfo.HorizUmschlagAnschlussvert == true)
			{
				Sondeninfo.DefaultHorizUmschlagtyp = MPUmschlagtyp.usAnschlussvert;
			}
				
			Sondeninfo.DefaultVertUmschlagtyp = MPUmschlagtyp.usKeiner;

			// VertUmschlag180Grad is set to true above and no branch resets it, so the vertical
			// default here is always Umschlag.
			if (Sondeninfo.VertUmschlag180Grad)
			{
				Sondeninfo.DefaultVertUmschlagtyp = MPUmschlagtyp.us180Grad;
			}

			return true;
		}

		/// <summary>
		/// Liest die Steuerelemente
		/// </summary>
		/// <param name="Steuerelemente">Die Steuerelemente</param>
		/// <returns>true wenn erfolgreich</returns>
		public bool LeseSteuerelemente(out Steuerelement[] Steuerelemente)
		{
			//Prüfen ob Videosonde vorhanden und dafür Steuerelement anhängen
			int AnzahlSteuerelemente = 0;
			for (int i = 0; i < ComPort.ControllerInfos.Count; i++)
			{
				ControllerInfo Info = (ControllerInfo)ComPort.ControllerInfos[i];
				if (Info.Controller == ControllerTyp.Video)
				{
					AnzahlSteuerelemente++;

					if (Info.Seitblickadapter)
					{
						AnzahlSteuerelemente++;
					}

					break;
				}
			}
			//Übernahme der Steuerelementinfos zu der Messanlagen
			Steuerelemente = new Steuerelement[AnzahlSteuerelemente];

			int j = 0;

			for (int i = 0; i < ComPort.ControllerInfos.Count; i++)
			{
				ControllerInfo Info = (ControllerInfo)ComPort.ControllerInfos[i];
				if (Info.Controller == ControllerTyp.Video)
				{
					Steuerelement row;

					row = new Steuerelement();
					row.AnzeigeName = TORSATRAResources.Videohelligkeit;
					// The values 0 to 9 map by position to 10% to 100%. The default "5" therefore
					// selects 60%.
					row.Default = "5";
					row.Elementanzeigenamen = "10%;20%;30%;40%;50%;60%;70%;80%;90%;100%";
					row.Elementnamen = "0;1;2;3;4;5;6;7;8;9";
					row.Orientierung = Orientierung.Horizontal;
					// This ID is routed by SteuerelementAusfuehren to the brightness command.
					row.SteuerelementID = 1;
					row.Steuerelementtyp = Steuerelementtyp.ComboBox;

					Steuerelemente[j] = row;

					j++;

					if (Info.Seitblickadapter)
					{
						row = new Steuerelement();
						row.AnzeigeName = TORSATRAResources.Seitblickadapter;
						row.Default = "";
						// The buttons send 0, 1 or 2. Befehl casts these values to
						// ComPortTORSATRASimulation.Kommando.
						row.Elementanzeigenamen = "<;o;>";
						row.Elementnamen = "0;1;2";
						row.Orientierung = Orientierung.Horizontal;
						// This ID is routed by SteuerelementAusfuehren to the side-view adapter
						// command.
						row.SteuerelementID = 2;
						row.Steuerelementtyp = Steuerelementtyp.Buttonlist;

						Steuerelemente[j] = row;

						j++;
					}
					break;
				}
			}

			return true;
		}

		/// <summary>
		/// Führt ein Steuerelement aus
		/// </summary>
		/// <param name="SteuerelementID">Die Steuerelement ID der gesuchten Steuerung</param>
		/// <param name="Data">Datenstring der an die Sonde gesendet wird</param>
		/// <returns>true wenn erfolgreich</returns>
		public bool SteuerelementAusfuehren(int SteuerelementID, string Data)
		{
			int ParamInt1 = 0;
			int ParamInt2 = 0;
			double ParamDouble = 0;
			string ParamStr = "";

			switch (SteuerelementID)
			{
				case 1:	// Helligkeit				
					// Convert.ToInt32 throws on non-numeric text and turns null into 0. The
					// exception is not caught here.
					ParamInt1 = Convert.ToInt32(Data);
					// Bus address 0x0f is 15, which matches the address Befehl checks for video
					// commands.
					return Befehl(0x0f, 0, ref ParamInt1, ref ParamInt2, ref ParamDouble, ref ParamStr);
				case 2:	// Seitblickadapter
					ParamInt1 = Convert.ToInt32(Data);
					return Befehl(0x0f, 1, ref ParamInt1, ref ParamInt2, ref ParamDouble,ref ParamStr);
				// IDs 3 and 4 go to bus address 5 (T4 position and reset). They are not among the
				// controls listed by LeseSteuerelemente.
				case 3:
					ParamDouble = Convert.ToDouble(Data);
					return Befehl(0x05, 0, ref ParamInt1, ref ParamInt2, ref ParamDouble, ref ParamStr);
				case 4:
					return Befehl(0x05, 1, ref ParamInt1, ref ParamInt2, ref ParamDouble, ref ParamStr);
			}

			return false;
		}
		#endregion

		#region IMesswerte Members

		/// <summary>
		/// Führt einen Befehl an der Sonde aus
		/// </summary>
		/// <param name="Busadresse">Die Busadresse des Controllers</param>
		/// <param name="Befehl">Der Befehl</param>
		/// <returns>true wenn der Befehl ausgeführt wurde</returns>
		public bool Befehl(int Busadresse, int Befehl, ref int ParamInt1, ref int ParamInt2, ref double ParamDouble, ref string ParamStr)
		{
			// Commands are chosen by the pair of bus address and command. Any other pair returns
			// false without contacting the device.
			if (Busadresse == 15 && Befehl == 0)		//Helligkeit
			{
				ComPort.SetVideoHelligkeit(ParamInt1);
				return true;
			}
			if (Busadresse == 15 && Befehl == 1)		//Seitblickadapter Position
			{
				// The integer is cast straight to the enum. Values outside the buttons' 0 to 2 are
				// passed on unchecked.
				ComPort.SetVideoSeitblickadpater((ComPortTORSATRASimulation.Kommando)ParamInt1);
				return true;
			}

			if (Busadresse == 5 && Befehl == 0)			//T4-Position
			{
				return ComPort.SetT4Position(ParamDouble);
			}

			if (Busadresse == 5 && Befehl == 1)			//T4-Reset
			{
				// Reset is the same as moving to position 0.
				return ComPort.SetT4Position(0);
			}
			
			return false;
		}


		bool IMesswerte.LeseMesswerte(int[] Messkanaele, DriverContainer Parameter, CallbackMesswerte CallbackMV, CallbackMeldungen CallbackMsg)
		{

			int AnzahlKanaele = 0;
			// The channel list ends at the first negative entry or at the end of the array. For
			// example, {3, 7, -1, 5} measures only channels 3 and 7.
			while (AnzahlKanaele < Messkanaele.Length && Messkanaele[AnzahlKanaele] >= 0)
			{
				AnzahlKanaele++;
			}

			// An empty list, or one that starts with a negative entry, returns false without
			// calling the device.
			if (AnzahlKanaele == 0)
			{
				return false;
			}

			// A trimmed copy is made so the device never sees the negative terminator or anything
			// after it.
			int[] Kanaele = new int[AnzahlKanaele];

			for (int i = 0; i < AnzahlKanaele; i++)
			{
				Kanaele[i] = Messkanaele[i];
			}

			return ComPort.Messen(Kanaele, CallbackMV);
		}

		#endregion

		#region IParameters Members

		/// <summary>
		/// Schreibt Parameter in die vorhandene Dll
		/// </summary>
		public bool SchreibeParameter(string Arrayname, string Index, DriverContainer parameter)
		{
			// Writing, deleting, reading, copying and testing parameters are not supported. Each
			// of these methods reports false.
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
			int i = 0;

			parameterarrays[i].Name = cMeasuringPoints;
			parameterarrays[i].Anzeigename = cMeasuringPoints;
			parameterarrays[i].Indexname = "MeasuringPointsNo";
			parameterarrays[i].Indexanzeigename = "Messstellennr.";
			parameterarrays[i].Indextyp = ParameterIndextyp.IntegerStatisch;
			parameterarrays[i].Minimum = 1;
			// Measuring point numbers range from 1 to 64, and the defaults span the whole range.
			parameterarrays[i].Maximum = 64;
			parameterarrays[i].Minimumdefault = 1;
			parameterarrays[i].Maximumdefault = 64;
			parameterarrays[i].Messstellenarray = true;

			i++;

			return true;
		}

		public bool LeseParameterstruktur(string Messanlagename, string Arrayname, out Parameterstruktur parameterstruktur)
		{
			parameterstruktur = new Parameterstruktur();
			parameterstruktur.Bedingungen = "";

			// Only the Direktmessung array yields a structure, and it has no elements. Any other
			// name returns false.
			if (Arrayname == cDirektmessung)
			{
				parameterstruktur.Elemente = new Strukturelement[0];
				return true;
			}

			return false;
		}

		#endregion

		#region ISprachen Members

		/// <summary>
		/// Methode stellt die gewünschte Sprache in der DLL auf
		/// </summary>
		/// <param name="Sprache">Die Sprache die in der DLL gesetzt werden soll</param>
		/// <returns>true wenn die Sprache gesetzt werden konnte</returns>
		public bool SetzeSprache(System.UInt32 Sprache)
		{
			// Any language value is accepted. No state changes.
			return true;
		}

		/// <summary>
		/// Methode stellt die von den DLLs unterstützen Sprachen bereit
		/// </summary>
		/// <param name="Sprachen">Die unterstützten Sprachen</param>
		/// <returns>true wenn unterstützte Sprachen gefunden werden konnten</returns>
		public bool UnterstuetzteSprachen(out System.UInt32[] Sprachen)
		{
			// Six fixed language IDs are reported. Their order here is the order in which the host
			// receives them.
			Sprachen = new UInt32[6];

			Sprachen[0] = 7;
			Sprachen[1] = 9;
			Sprachen[2] = 12;
			Sprachen[3] = 10;
			Sprachen[4] = 5;
			Sprachen[5] = 25;

			return true;
		}

		#endregion
	}
}
