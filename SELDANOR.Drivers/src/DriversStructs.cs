/*
 * Defines the value types exchanged with drivers: measured values and messages, measuring
 * projects, station family and version names, parameter array descriptions, menu entries, and
 * probe, channel and control descriptions. Because they are structs, each assignment or by-value
 * argument copies the fields, while string and array fields still refer to the same objects.
 */
using System;

namespace SELDANOR.Drivers
{
	// Allgemeine Enum-Typen

	public enum MRecUrwertformat			{ Longint, Smallint, Single, Double };
	/// <summary>
	/// Used by the three alarm fields of MesswertRec. Innerhalb is 0 and is therefore the value in
	/// a default-initialized record.
	/// </summary>
	public enum MRecAlarm					{ Innerhalb, Groesser, Kleiner };

	// Allgemeine Struktur-Typen

	public struct MeldungRec
	{
		public DateTime MeldungZeit;         /* Zeitpunkt */
		public int      MeldungID;           /* Eintragsart */
		public string   Beschreibung;	     /* Klartext der Meldung dtl. Informationen zu Datenquelle */
		/// <summary>
		/// The three data source fields are bytes, so each is limited to 0 to 255.
		/// </summary>
		public byte		DataSource;
		public byte		PrevDataSource1;
		public byte		PrevDataSource2;
		public int      ParamInt1;           /* 1 Integer-Eintrag */
		public int      ParamInt2;           /* 1 Integer-Eintrag */
		public int      ParamInt3;           /* 1 Integer-Eintrag */
		public double   ParamDouble;         /* 1 Double-Eintrag */
		public string   ParamStr;		     /* 1 String-Eintrag */
	}

	/// <summary>
	/// Passed by value to CallbackMesswerte and produced through the out parameter of
	/// CallbackSchreibeMesswerte.
	/// </summary>
	public struct MesswertRec
	{
		public DateTime     Messzeit;       /* Zeitpunkt */
		public double       Tiefe;          /* Tiefe des Messwertes */
		public int          Messungtyp;     /* steigend/fallend/laufendeMessung */
		public double       Messwert;       /* Messwert */
		public double       Urwert;         /* urspruenglicher physikalischer Messwert */
		public MRecUrwertformat	Urwertformat; /* urspruenglicher physikalischer Messwert-Typ */
		public int          UrwertEingangstyp; /* analog/digital */
		public int          Messkanal;      /* Messkanalnummer */
		public string       Einheit;        /* Einheit des Messwertes */
		public string       Status;         /* Statusanzeige */
		public MRecAlarm 	Hauptalarm;     /* Alarm auf Hauptgrenzwert */
		public MRecAlarm 	Alarm;          /* Alarm auf Grenzwert */
		public MRecAlarm 	Voralarm;       /* Alarm auf Voreilgrenzwert */
		public int          Fehlerklasse;   /* Fehlerklasse falls Fehler ermittelt */
		public int          Kategorie;      /* fuer Bargraph-Anzeige */
		public int          Archivziel;     /* Je 31 lsb-Bits bilden die Archiv-Nr */
		public int          Nachkommastellen; /* Nachkommastellenzahl des Wertes */
	}

	/// <summary>
	/// Returned as an array by IMessprojekte.LeseMessprojekte; its enum fields use the MP enum
	/// types.
	/// </summary>
	public struct Messprojekt
	{
		public string Name;
		public DateTime Zeit;
		public MPDatentyp Datentyp;
		public MPMessfolge Messfolge;
		public MPNullmessung Nullmessung;
		public double Schrittlaenge;
		public double Messlaenge;
		public MPUmschlagtyp Umschlagtyp;
		public bool Umschlagmessung;
		public MPMessprojektStatus MessprojektStatus;
		/// <summary>
		/// AnzahlUebertragen and Anzahl are int here, while IMesswertspeicher counts with long.
		/// </summary>
		public int AnzahlUebertragen;
		public int Anzahl;
		public string ProjektName;
		public string ProjektBeschreibung;
		public string MesspegelName;
		public string RFID;
		public Orientierung MesspegelOrientierung;
		public string MesspegelPraefix;
		public string MesspegelBeschreibung;
		public string Ortsbeschreibung;
		public int OrtskoordinatenTyp;
		public double OrtskoordinatenX;
		public double OrtskoordinatenY;
		public double OrtskoordinatenZ;
		public Orientierung MessreiheOrientierung;
		public string MessreiheBeschreibung;
		public string MessreiheSachbearbeiter;
		/// <summary>
		/// This is an array reference, so copies of the struct share the same sensor array.
		/// </summary>
		public short[] Sensoren; // Längenanforderung [32] erfolgt nicht mehr

	}

	/// <summary>
	/// Filled by IMessanlagen.Messanlagenfamilie; DriverProxy reads only Anzeigename from it.
	/// </summary>
	public struct Messanlagenfamilieninfo
	{
		public string Name;
		public string Anzeigename;
		public string Beschreibung;
		public string Hersteller;
		public string Geraetebezeichnung;
	}

	/// <summary>
	/// One entry from IMessanlagen.UnterstuetzteMessanlagen; DriverProxy maps between Name and
	/// Anzeigename without regard to case.
	/// </summary>
	public struct Messanlageversion
	{
		public string Name;
		public string Anzeigename;
	}

	/// <summary>
	/// Describes one parameter array returned by IParameters.LeseParameterarrays. Indextyp is
	/// either IntegerStatisch or StringDynamisch.
	/// </summary>
	public struct Parameterarray
	{
		public string Name;
		public string Anzeigename;
		public string Indexname;
		public string Indexanzeigename;
		public ParameterIndextyp Indextyp;
		public int MaximaleAnzahl;
		public bool Messprojektarray;
		public bool Messstellenarray;
		public int Minimum;
		public int Maximum;
		public int Minimumdefault;
		public int Maximumdefault;
		public string ExistsFormel;
		public bool Kopieren;
		public bool Loeschen;
		public bool Schreiben;

		public string Listelement;
		public int Laenge;
		public int MaxAnzahlZeilen;
	}

	/// <summary>
	/// One entry of the array returned by IMenue.LeseMenue; Sichtbar and Modus take the
	/// MenueSichtbar and MenueModus values.
	/// </summary>
	public struct Menue
	{
		public string Name;
		public int AktionID;
		public MenueSichtbar Sichtbar;
		public MenueModus Modus;
	}

	/// <summary>
	/// Returned by ISonde.LeseInfos together with an array of Kanalinfo. The Default fields use the
	/// MPMessfolge and MPUmschlagtyp enums also found in Messprojekt.
	/// </summary>
	public struct Sondeninfo
	{
		public Orientierung Orientierung;
		public bool VertUmschlag180Grad;
		public bool HorizUmschlag180Grad;
		public bool HorizUmschlagAnschlussvert;
		public bool HorizUmschlag90Gradlinks;
		public bool VertUmschlag180GradSchrittweise;
		public Orientierung DefaultOrientierung;
		public double DefaultSchrittlaenge;
		public MPMessfolge DefaultVertMessfolge;
		public MPUmschlagtyp DefaultHorizUmschlagtyp;
		public MPMessfolge DefaultHorizMessfolge;
		public MPUmschlagtyp DefaultVertUmschlagtyp;
	}

	/// <summary>
	/// Element of the Kanalinfo array from ISonde.LeseInfos. It carries two sets of scaling values,
	/// Offset/Faktor and AnzeigeOffset/AnzeigeFaktor, each with its own unit and decimal places.
	/// </summary>
	public struct Kanalinfo
	{
		public string AnzeigeName;
		public Orientierung Orientierung;
		public int Messkanal;
		public int Kategorie;
		public double Minimum;
		public double Maximum;
		public string Einheit;
		public int Nachkommastellen;
		public double Offset;
		public double Faktor;
		public string AnzeigeEinheit;
		public int AnzeigeNachkommastellen;
		public double AnzeigeOffset;
		public double AnzeigeFaktor;
		public int VertUmschlag180GradVorzeichen;
		public int HorizUmschlag180GradVorzeichen;
		public int HorizUmschlagAnschlussvertVorzeichen;
		public int HorizUmschlag90GradlinksVorzeichen;
		public int HorizUmschlag90GradlinksKategorie1;
		public int HorizUmschlag90GradlinksKategorie2;
		public int VertUmschlag180GradSchrittwVorzeichen;
		public int Busadresse;
		public int Kanalnr;
		public string Kennung;
		public string Version;
	}

	/// <summary>
	/// Returned as an array by ISonde.LeseSteuerelemente; Steuerelementtyp is either ComboBox or
	/// Buttonlist.
	/// </summary>
	public struct Steuerelement
	{
		public string AnzeigeName;
		public Orientierung Orientierung;
		public int SteuerelementID;
		public Steuerelementtyp Steuerelementtyp;
		public string Elementnamen;
		public string Elementanzeigenamen;
		public string Default;
	}

}
