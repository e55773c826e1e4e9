/*
 * Drives a VMG14 measuring device through the Win32Interface serial calls and exposes it to a host
 * program through the SELDANOR.Drivers interfaces. The host first calls DLLInit1, which produces a
 * crypt number, and then DLLInit2, which stores the window callbacks and checks the key against
 * that number. Initialisierung then opens the COM port, sends the device password, checks the
 * device family and firmware, and sets Zustand to online. LeseMessprojekte loads the device's
 * project list once and caches it, SetzeMessprojekt chooses a project by name, and
 * LeseAnzahlMesswerte and LeseMesswerte answer from that cache, reading the values in blocks and
 * passing each one to a callback. Finalisierung closes the port, and errors are stored in two
 * fields that LetzterFehler reads back.
 */
using System;
using SELDANOR.Drivers;

namespace VMG14; 

/// <summary>
/// Most public members report success as a bool and keep the reason in _letzterFehlertext, which
/// the host reads back through LetzterFehler.
/// </summary>
public class MessgeraetVMG14: IInitialisierung, IVersion, IMessanlagen, IVerbindung, IEigenschaften, IMessprojekte, IMesswertspeicher, IFehler, ISprachen {
    /// <summary>
    /// Major and minor driver version, both returned by DLL_Version_Belrenex.
    /// </summary>
    private const int       CTreiberhauptversion = 5;
    private const int       CTreiberunterversion = 2;
    /// <summary>
    /// DLL_Version_Belrenex converts this text with DateTime.Parse under the current culture, so it
    /// must be in a date format that culture accepts.
    /// </summary>
    private const string    CTreiberdatum        = "09.08.2025";
    /// <summary>
    /// Equals the number of entries that UnterstuetzteMessanlagen fills.
    /// </summary>
    private const int       AnzahlUnterstuetzteMessanlagen = 5;

    /// <summary>
    /// Copy of the init parameters taken in Initialisierung and handed back to
    /// DriverContainer.DeepCopy together with the caller's container in Finalisierung.
    /// </summary>
    private DriverContainer _saveInitParameter;

    /// <summary>
    /// Holds the same five names, in the same order, as UnterstuetzteMessanlagen, followed by an
    /// empty string.
    /// </summary>
    private string[] UnterstuetzteMessanlagenamen = 
    [ "VMG14.1 V1", "VMG14.1 V2", "VMG14.1 V3", "VMG14.1 V4", "VMG14.2 V1",""];
    /// <summary>
    /// GetAktMessanlagename casts this to int and uses it as an index into the
    /// UnterstuetzteMessanlagen array, so the enum order must match that array's order.
    /// Initialisierung overwrites it with the detected type.
    /// </summary>
    private VMG14Versionen _aktuelleMessanlage = VMG14Versionen.maVMG142_V1;

    /// <summary>
    /// Separate from the private AktuellesMessprojekt, which is the name SetzeMessprojekt sets and
    /// the read methods use.
    /// </summary>
    public  string  AktMessprojektname {
        get;
        set;
    }

    private const string DeviceName  = "VMG14";
    private const int    CMA_akStatuslesen = 10;
    private const int    TimeOut = 1000;
    /// <summary>
    /// Fallback that MessanlageversionToMessanlage returns when the device reports a type name that
    /// is not in the list.
    /// </summary>
    private const VMG14Versionen DefaultMessanlage = VMG14Versionen.maVMG142_V1;

    private const string cMeasuringPoints = "MeasuringPoints";
    
    private const string cDirektmessung   = "Direktmessung";

    /// <summary>
    /// Both callbacks are set only in DLLInit2. Invoking a null delegate throws
    /// NullReferenceException, so any method that shows a window depends on DLLInit2 having run
    /// first.
    /// </summary>
    private MeldungsfensterCallback _mymeldungsfensterCallback;
    private WartenfensterCallback   _mywartenfensterCallback;

    /// <summary>
    /// Last error: a function id and a text. LetzterFehler treats an empty text as "no error",
    /// whatever the id is.
    /// </summary>
    private int _letzteFunktionId;
    private string _letzterFehlertext;

    private string _treiberdatenverzeichnis;
    /// <summary>
    /// When true, Meldungsfenster still records errors but shows no window. SetzeFehlerMitMsgDlg
    /// does not check it.
    /// </summary>
    private bool _stumm;
    /// <summary>
    /// Produced in DLLInit1 and needed by DLLInit2 to check the key, so the two calls must come in
    /// that order.
    /// </summary>
    private long _cryptNo;
    /// <summary>
    /// Initialisierung refuses to connect while this is false, so a failed or missing DLLInit2
    /// blocks every connection.
    /// </summary>
    private bool _authentification;

    private Interface _interface;
    /// <summary>
    /// COM port number. For USB it may be replaced by the port that AutoDetectUSBComNr finds.
    /// </summary>
    private int _interfaceNo;
    private int _baudrate;

    public  int NetworkNo = 0;
    
    private string AktuellesMessprojekt;

    /// <summary>
    /// Becomes online only at the end of a successful Initialisierung and goes back to offline in
    /// Finalisierung. LeseAnzahlMesswerte requires it to be online.
    /// </summary>
    private Zustand     Zustand;
    /// <summary>
    /// True when the family record's Zustand field is below 12.
    /// </summary>
    private bool        TypMitNur4NkStellen;

    /// <summary>
    /// Cache of the device's project records, including the final record that ends the list.
    /// </summary>
    private Projektliste  Projektliste;
    /// <summary>
    /// Set only by LeseMessprojekte after a successful read. Nothing in the class resets it to
    /// false afterwards, so later calls reuse the cached list.
    /// </summary>
    private bool          ProjektlisteGeladen;

    private string _aktProjektName;
    private string _aktMesspegelName;

    private MesswertRec _messwertRec;
    private CallbackMesswerte _callbackMesswerte;

    /// <summary>
    /// Largest number of records requested from Get_M2 in one call.
    /// </summary>
    private const int cBlockgroesse = 10;
    /// <summary>
    /// Matches the 13 entries of PotenzStr.
    /// </summary>
    private const int AnzPotenzen = 13;
    /// <summary>
    /// Matches the 36 entries of EinheitStr, indexes 0 to 35, which is the range LeseMesswerte
    /// checks MEinheit against.
    /// </summary>
    private const int AnzEinheiten = 36;
    private readonly System.Collections.Hashtable _content = new();


    /// <summary>
    /// Starts offline with no error and an empty project list. Registering
    /// CodePagesEncodingProvider is needed so that Encoding.GetEncoding(437) in OemToAnsi works on
    /// .NET Core and later, where that code page is not built in.
    /// </summary>
    public MessgeraetVMG14() {
        Zustand = Zustand.zsOffline;
        LoescheFehler();
        Projektliste        = new Projektliste();
        ProjektlisteGeladen = false;
        // arrange for OEM codepage:
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
    }

    /// <summary>
    /// Records the error without showing anything.
    /// </summary>
    private void SetzeFehler(int FunktionId, string Fehlertext) {
        _letzteFunktionId = FunktionId;
        _letzterFehlertext = Fehlertext;
    }

    /// <summary>
    /// Shows the message box through the callback even when _stumm is set, then records the error.
    /// </summary>
    private void SetzeFehlerMitMsgDlg(int FunktionId, string Fehlertext) {
        _mymeldungsfensterCallback(DeviceName , Fehlertext, Konstanten.tyFehler, Konstanten.btsOk, 0);
        SetzeFehler(FunktionId, Fehlertext);
    }

    /// <summary>
    /// Searches the supported list for an exact name match, and the index found becomes the enum
    /// value. For example, "VMG14.1 V3" is found at i = 2 and gives (VMG14Versionen)2. When nothing
    /// matches, the out value is DefaultMessanlage and the method returns false.
    /// </summary>
    private bool MessanlageversionToMessanlage(string messanlagename, out VMG14Versionen aktuelleMessanlage) {
        UnterstuetzteMessanlagen(out Messanlageversion[] ma);

        int i = 0;
        bool gefunden = false;
        while (!gefunden && i < ma.Length) {
            gefunden = ma[i].Name == messanlagename;
            if (!gefunden)
                i++;
        }
        if (gefunden) {
            aktuelleMessanlage = (VMG14Versionen)i;
        }
        else {
            aktuelleMessanlage = DefaultMessanlage;
        }

        return gefunden;
    }

    /// <summary>
    /// Passes the action code through to the host's wait-window callback and returns the callback's
    /// answer.
    /// </summary>
    public bool Wartenfenster(int Aktion, string Text, double Prozent) {
        return _mywartenfensterCallback(Aktion, DeviceName, Text, Prozent);
    }

    /// <summary>
    /// AnzeigenFehlersetzen shows the message and records it, Anzeigen only shows it, and
    /// Fehlersetzen only records it.
    /// </summary>
    public enum MeldungsfensterAktion {
        AnzeigenFehlersetzen = 0,
        Anzeigen = 1,
        Fehlersetzen = 2
    }
    /// <summary>
    /// Uses the same text for the window and for the recorded error.
    /// </summary>
    public int Meldungsfenster(MeldungsfensterAktion Aktion, int FunktionId, string Text, int Typ, int Buttons, int HelpCtx) {
        return Meldungsfenster(Aktion, FunktionId, Text, Text, Typ, Buttons, HelpCtx);
    }

    /// <summary>
    /// Records Kurztext as the error and shows Text. It returns the callback's answer, or 0 when
    /// nothing is shown because of _stumm or Fehlersetzen.
    /// </summary>
    public int Meldungsfenster(MeldungsfensterAktion Aktion, int FunktionId, string Text, string Kurztext, int Typ, int Buttons, int HelpCtx) {
        int antwort = 0;
        if (Aktion != MeldungsfensterAktion.Anzeigen)
            SetzeFehler(FunktionId, Kurztext);
        if (!_stumm && Aktion != MeldungsfensterAktion.Fehlersetzen)
            antwort = _mymeldungsfensterCallback(DeviceName, Text, Typ, Buttons, HelpCtx);
        return antwort;
    }

    /// <summary>
    /// Builds the name list again on each call and picks the entry at the current enum index.
    /// </summary>
    private string GetAktMessanlagename() {
        UnterstuetzteMessanlagen(out Messanlageversion[] ma);
        return ma[(int)_aktuelleMessanlage].Name;
    }

    // Hersteller und DLL-Versionsnummer
    // ---------------------------------
    public bool DLL_Version_Belrenex(out DLL_SchnittstelleID SchnittstelleID, out int SchnittstelleHauptversion, out int SchnittstelleUnterversion, out int DLLHauptversion, out int DLLUnterversion, out DateTime DLLVersionsdatum) {
        // Reports the interface id and version from Konstanten together with this driver's own
        // version constants. It always returns true.
        SchnittstelleID = DLL_SchnittstelleID.Messanlage;
        SchnittstelleHauptversion = Konstanten.Schnittstellehauptversion;
        SchnittstelleUnterversion = Konstanten.Schnittstelleunterversion;
        DLLHauptversion = CTreiberhauptversion;
        DLLUnterversion = CTreiberunterversion;
        DLLVersionsdatum = DateTime.Parse(CTreiberdatum);
        return true;
    }

    /// <summary>
    /// The index of each entry here is the VMG14Versionen value that MessanlageversionToMessanlage
    /// produces, so reordering these entries changes the type mapping. Name is compared against the
    /// type string built in Initialisierung.
    /// </summary>
    public bool UnterstuetzteMessanlagen(out Messanlageversion[] messanlageversionen) {
        messanlageversionen = new Messanlageversion[5];
        messanlageversionen[0].Name         = "VMG14.1 V1";
        messanlageversionen[0].Anzeigename  = "VMG14.1 V1";
        messanlageversionen[1].Name         = "VMG14.1 V2";
        messanlageversionen[1].Anzeigename  = "VMG14.1 V2";
        messanlageversionen[2].Name         = "VMG14.1 V3";
        messanlageversionen[2].Anzeigename  = "VMG14.1 V3";
        messanlageversionen[3].Name         = "VMG14.1 V4";
        messanlageversionen[3].Anzeigename  = "VMG14.1 V4";
        messanlageversionen[4].Name         = "VMG14.2 V1";
        messanlageversionen[4].Anzeigename  = "VMG14.2 V1";
        return true;
    }
      
    /// <summary>
    /// Name is DeviceName, the same string that Initialisierung requires the device's family name
    /// and version to form.
    /// </summary>
    public bool Messanlagenfamilie(out Messanlagenfamilieninfo messanlagenfamilieninfo) {
        messanlagenfamilieninfo = new Messanlagenfamilieninfo {
            Name = DeviceName,
            Anzeigename = "VMG 14",
            Beschreibung = VMG14Resources.Resources.Beschreibung,
            Hersteller = "Zalvivia Software GmbH",
            Geraetebezeichnung = VMG14Resources.Resources.Geraetebezeichnung
        };
        return true;
    }
    
    #region Init
    
    /// <summary>
    /// Shows and records the error under fktInitialisierung, including when it is called from
    /// connection-time helpers such as AutoDetectUSBComNr.
    /// </summary>
    private void Fehler(string Fehlertext)
    {
        Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, Fehlertext, Konstanten.tyFehler, Konstanten.btsOk, 0);
    }
    /// <summary>
    /// Keeps every digit and drops every other character, so "COM14" gives "14" and "USBSER000"
    /// gives "000". A name with no digits gives "". The result is a string, so "000" and "0" do not
    /// compare equal.
    /// </summary>
    private string ComPortNameToComNo(string ComportName)
    {
        // Demo "USBSER000", "COM14"
        string Result = "";
        for (int i = 0; i < ComportName.Length; i++)
        {
            if (char.IsDigit(ComportName[i])) 
                Result += ComportName[i];
        }
        return Result;
    }

    /// <summary>
    /// Intersects two registry views. First it collects the COM numbers mapped under
    /// HARDWARE\DEVICEMAP\SERIALCOMM from entries whose names start with \Device\VCP. Then it
    /// collects the PortName numbers of devices under SYSTEM\CurrentControlSet\Enum\FTDIBUS. Only
    /// numbers found in both views are candidates. On input ComNo is the preferred port, and on
    /// success it holds the chosen port. Each failure shows ErrorUSBVMG14Notfound with its own step
    /// number, from 1 to 12.
    /// </summary>
    private bool AutoDetectUSBComNr(ref int ComNo)
    {
        try
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;
            key = key.OpenSubKey("HARDWARE");
            if (key ==null)
            {		
                Fehler(string.Format(VMG14Resources.Resources.ErrorUSBVMG14Notfound,1));			
                return false;
            }
            key = key.OpenSubKey("DEVICEMAP");
            if (key ==null)
            {		
                Fehler(string.Format(VMG14Resources.Resources.ErrorUSBVMG14Notfound,2));			
                return false;
            }
            key = key.OpenSubKey("SERIALCOMM");
            if (key ==null)
            {		
                Fehler(string.Format(VMG14Resources.Resources.ErrorUSBVMG14Notfound,3));			
                return false;
            }
            System.Collections.ArrayList USBList = new System.Collections.ArrayList();	
            foreach(string myKey in key.GetValueNames())
            {			
                // Only values whose names start with the virtual COM port prefix count as USB
                // ports, so plain serial ports in the same key are ignored.
                if (myKey.StartsWith("\\Device\\VCP"))
                {
                    string myComNo = ComPortNameToComNo(key.GetValue(myKey).ToString());
                    if (myComNo != "")  
                        USBList.Add(myComNo);
                }
            }
            
            if (USBList.Count == 0)
            {		
                Fehler(string.Format(VMG14Resources.Resources.ErrorUSBVMG14Notfound, 4));			
                return false;
            }		
            
            key = Microsoft.Win32.Registry.LocalMachine;
            key = key.OpenSubKey("SYSTEM");
            if (key == null)
            {		
                Fehler(string.Format(VMG14Resources.Resources.ErrorUSBVMG14Notfound, 5));			
                return false;
            }
            key = key.OpenSubKey("CurrentControlSet");
            if (key == null)
            {		
                Fehler(string.Format(VMG14Resources.Resources.ErrorUSBVMG14Notfound, 6));			
                return false;
            }
            key = key.OpenSubKey("Enum");
            if (key == null)
            {		
                Fehler(string.Format(VMG14Resources.Resources.ErrorUSBVMG14Notfound, 7));			
                return false;
            }
            key = key.OpenSubKey("FTDIBUS");
            if (key==null)
            {		
                Fehler(string.Format(VMG14Resources.Resources.ErrorUSBVMG14Notfound, 8));			
                return false;
            }
            System.Collections.ArrayList USBConnected = new System.Collections.ArrayList();
            
            // Each subkey is one FTDI device instance. Only its "0000" instance subkey is looked
            // at for a port name.
            foreach(string subkey in key.GetSubKeyNames())
            {			
                Microsoft.Win32.RegistryKey key2 = key.OpenSubKey(subkey);

                if (key2 != null)
                {
                    key2 = key2.OpenSubKey("0000");
                    if (key2 != null)
                    {
                        Microsoft.Win32.RegistryKey key3 = key2.OpenSubKey("Device Parameters", false);
                        if (key3 != null)
                        {
                            string myComNo  = ComPortNameToComNo(key3.GetValue("PortName").ToString());
                            // Both sides are digit strings from ComPortNameToComNo, so the match
                            // is an exact string comparison.
                            if (myComNo != "" && USBList.IndexOf(myComNo) >= 0)
                                USBConnected.Add(myComNo);
                        }
                    }
                }
            }
            // Choice rules: with one candidate, that port is taken. With several, the incoming
            // ComNo is kept if it is among them, and otherwise the first candidate is taken. For
            // example, with candidates "3" and "7", a ComNo of 7 stays 7 and a ComNo of 1 becomes
            // 3.
            if (USBConnected.Count == 0)
            {		
                Fehler(string.Format(VMG14Resources.Resources.ErrorUSBVMG14Notfound, 9));			
                return false;			
            }		
            else
                if (USBConnected.Count == 1)
            {
                try
                {
                    ComNo = Convert.ToInt32(USBConnected[0].ToString());
                    return true;
                }
                catch
                {
                    Fehler(string.Format(VMG14Resources.Resources.ErrorUSBVMG14Notfound, 10));			
                    return false;
                }
            }
            else
                if ( USBConnected.IndexOf(ComNo.ToString()) >= 0)
            {
                ComNo = ComNo; 
                return true;
            }
            else
            {
                try
                {
                    ComNo = Convert.ToInt32(USBConnected[0].ToString());
                    return true;
                }
                catch
                {
                    Fehler(string.Format(VMG14Resources.Resources.ErrorUSBVMG14Notfound, 11));			
                    return false;
                }
            }
        }
        catch
        {
            Fehler(string.Format(VMG14Resources.Resources.ErrorUSBVMG14Notfound, 12));			
            return false;
        }			
    }

    #endregion

    /// <summary>
    /// Does no work and always returns true. Finalisierung calls Done as part of its shutdown.
    /// </summary>
    public bool Init() {
        return true;
    }

    public bool Done() {
        return true;
    }

    /// <summary>
    /// Connection sequence: authentication check, saving the parameters, choosing the port,
    /// InitCom, password, family check, firmware read, type lookup and project index query. Each
    /// step after InitCom calls DoneCom before returning false, so the port is not left open.
    /// Zustand becomes online only when every step succeeds. Any exception, for example an
    /// OverflowException when the port number does not fit in a byte, ends in the communication
    /// error message and false.
    /// </summary>
    public bool Initialisierung(DriverContainer initparameter, DriverContainer programmparameter) {
        try
        {
	        // Verbindung wird aufgebaut...
            Wartenfenster(69, VMG14Resources.Resources.Initialisierung_Verbindung_wird_aufgebaut___, 0); 
            try
            {
                // Stops before touching any parameter or port when DLLInit2 did not accept the
                // key.
                if (!_authentification)
                {
                    // Unbekannter Fehler
                    Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, VMG14Resources.Resources.Initialisierung_Unbekannter_Fehler, VMG14Resources.Resources.Initialisierung_Unbekannter_Fehler, Konstanten.tyFehler, Konstanten.btsOk, 0); 
		            return false;	
	            }	
	            _saveInitParameter = new DriverContainer(initparameter);
    	        
                LeseInitparameterstruktur(out Parameterstruktur mystruc);
    
                _interfaceNo = initparameter.GetInt32("InterfaceNo",  mystruc);
                // Any value other than "asUSB", including a missing one, selects the serial
                // interface.
                if (initparameter.GetString("Interface",  mystruc) == "asUSB")
                    _interface = Interface.USB;
                else
                    _interface = Interface.Serial;
                // AutoDetectUSBComNr has already shown its own error when it fails, so the method
                // simply returns here.
                if (_interface == Interface.USB && !AutoDetectUSBComNr(ref _interfaceNo))
                    return false;
                
                _baudrate      = initparameter.GetInt32("Baudrate",  mystruc);
    		
                NetworkNo = 1;
    		
		        _stumm  = programmparameter.GetBoolean("Stumm",  false);
		        int aktionId = programmparameter.GetInt32("AktionID",  0);
        
		        T_Schnittstelle ps = new T_Schnittstelle();
		        // Convert.ToByte throws for port numbers above 255. The outer catch turns that
		        // into the communication error.
		        ps.COMNr = Convert.ToByte(_interfaceNo);
		        // Reads the same "Baudrate" parameter as _baudrate, but as text with a default of
		        // "38400", which Convert.ToInt32 then parses.
		        ps.Baudrate  = Convert.ToInt32(initparameter.GetString("Baudrate", "38400"));
		        ps.Betriebsart = 2; // lokal
		        ps.LocAdr  = 1;
		        ps.Modeminitstring  = "";
		        ps.Telefonnummer  = "";
    			
    		    byte iCode = 0;
		        Win32Interface.InitCom(ps, ref iCode);
		        if (iCode != Constants.FeOk)
		        {
		            // Schnittstelle ist reserviert oder nicht verfügbar
		            Fehler(string.Format(VMG14Resources.Resources.SFSchnittstelleNOeffnen, iCode));
		            return false;
		        }
		        // Prüfen auf Verbindung
		        // Verbindung wird aufgebaut...
		        Win32Interface.PUT_PW(System.Text.Encoding.ASCII.GetBytes("DEVICE_PASSWORD_PLACEHOLDER\0"), 0, ref iCode);
		        if (iCode != Constants.FeOk) 
		        {
			        Win32Interface.DoneCom(ps);
			        // Keine Antwort...
			        Fehler(string.Format(VMG14Resources.Resources.SEKeineAntwort1, iCode) + "\r\n" + VMG14Resources.Resources.SEKeineAntwort2);
			        return false;
		        }

		        T_FAMinfo FAMt = new T_FAMinfo();
		        Win32Interface.GET_FAM(ref FAMt, ref iCode);
		        if (iCode != Constants.FeOk) 
		        {
			        Win32Interface.DoneCom(ps);
			        // Fehler beim Abfragen des Gerätetyps
			        Fehler(string.Format(VMG14Resources.Resources.SEAbfrageFamilie, iCode));
			        return false;
		        }
        		
		        // Name is trimmed before the version is appended. Anything other than exactly
		        // DeviceName rejects the device.
		        string typestr = FAMt.Name.Trim() + FAMt.Version;
    		    if (typestr != DeviceName)
		        {
			        // Falscher Geräte-Typ
			        Win32Interface.DoneCom(ps);
			        Fehler(VMG14Resources.Resources.SEFalscheFamilie);
			        return false;
		        }

		        T_SWIinfo SWIt = new T_SWIinfo();
		        Win32Interface.GET_SWI(ref SWIt, ref iCode);
		        if (iCode != Constants.FeOk) 
		        {
			        Win32Interface.DoneCom(ps);
			        // Fehler beim Lesen der Firmware
			        Fehler(string.Format(VMG14Resources.Resources.SELesenFirmware, iCode));
			        return false;
		        }

		        // Builds a string such as "VMG14.1 V3" from the family, the revision and the
		        // firmware release, then looks it up in the supported list. If it is not there,
		        // the connection is rejected.
		        string myTyp = typestr + "." + FAMt.Revision + " V" + SWIt.Versionsrelease;
		        if (!MessanlageversionToMessanlage(myTyp , out this._aktuelleMessanlage))
		        {			
			        Win32Interface.DoneCom(ps);
				    // Dieser Typ wird nicht unterstützt!
			        Fehler(VMG14Resources.Resources.SENUnterstuetzt);
			        return false;
		        }
		        TypMitNur4NkStellen =  FAMt.Zustand < 12;
    
		        byte PIndex = 0;
		        byte PMaxAnz = 0;
                // Only iCode is evaluated here. A failure means the device cannot report its
                // project index.
                Win32Interface.GET_P_IDX(ref PIndex, ref PMaxAnz, ref iCode);
                if (iCode != Constants.FeOk) 
		        {
			        Win32Interface.DoneCom(ps);
			        // Fehler beim Abfragen der Projektanzahl
			        Fehler(VMG14Resources.Resources.SEAbfrageProjektMaxAnz);
			        return false;
		        }

                Zustand = Zustand.zsOnline;
            }
            finally
            {
	            // Runs on every exit path, including the early returns, so the wait window is
	            // always hidden again.
	            Wartenfenster(Konstanten.wfVerbergen, "", 0);
            }
        }
        catch ( Exception )
        {
	        // Kommunikationsfehler
	        Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktInitialisierung, VMG14Resources.Resources.Initialisierung_Kommunikationsfehler, VMG14Resources.Resources.Initialisierung_Kommunikationsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
	        return false;
        }
        return true;
    }

    /// <summary>
    /// Before any successful Initialisierung this reports the name for the field's initial value.
    /// </summary>
    public bool AktuelleMessanlagename(out string messanlagename) {
        messanlagename = GetAktMessanlagename();
        return true;
    }

    #region Finalisierung

    /// <summary>
    /// If copying the parameters throws, the method returns false before DoneCom, so the port stays
    /// open and Zustand stays unchanged.
    /// </summary>
    public bool Finalisierung(DriverContainer initparameter) {
        try {
            DriverContainer.DeepCopy(_saveInitParameter, initparameter);
            Done();
        }
        catch ( Exception )
        {
	        return false;
        }
        // Rebuilds the same port record that Initialisierung used. Baudrate is read from the
        // caller's container after the copy.
        T_Schnittstelle ps = new T_Schnittstelle();
        ps.COMNr = Convert.ToByte(_interfaceNo);
        ps.Baudrate  = Convert.ToInt32(initparameter.GetString("Baudrate", "38400"));
        ps.Betriebsart  = 2; // lokal
        ps.LocAdr  = 1;
        ps.Modeminitstring  = "";
        ps.Telefonnummer  = "";
        Win32Interface.DoneCom(ps);
        Zustand = Zustand.zsOffline;
        return true;

    }
    #endregion
    #region LeseInitparameterstruktur
    /// <summary>
    /// Declares the three setup parameters: interface, port number and baud rate. The array is
    /// sized for exactly these three, so adding a parameter means enlarging it. Elementnamen lists
    /// the values separated by semicolons, and the Visible expression shows the port number only
    /// when the interface is "asSerial".
    /// </summary>
    public bool LeseInitparameterstruktur(out Parameterstruktur parameterstruktur)
    {
	    int  count;		

	    count =0;
	    parameterstruktur = new Parameterstruktur();
	    parameterstruktur.Bedingungen = "";
        parameterstruktur.Elemente = new Strukturelement[3];
	    parameterstruktur.Elemente[count].Name = "Interface";
	    parameterstruktur.Elemente[count].Anzeigename = VMG14Resources.Resources.LeseInitparameterstruktur_Anschluss;
	    parameterstruktur.Elemente[count].Typ = Strukturelementtyp.Enum;
	    parameterstruktur.Elemente[count].Default = "asSerial";
	    parameterstruktur.Elemente[count].Elementnamen = "asUSB;asSerial";
	    parameterstruktur.Elemente[count].Elementanzeigenamen = VMG14Resources.Resources.LeseInitparameterstruktur_AnschlussItems;
	    parameterstruktur.Elemente[count].Section = VMG14Resources.Resources.LeseInitparameterstruktur_Kommunikation;
	    count += 1;
	    parameterstruktur.Elemente[count].Name = "InterfaceNo";
	    parameterstruktur.Elemente[count].Anzeigename = VMG14Resources.Resources.LeseInitparameterstruktur_Schnittstelle;
	    parameterstruktur.Elemente[count].Typ = Strukturelementtyp.Integer;
	    parameterstruktur.Elemente[count].Default = "1";
	    parameterstruktur.Elemente[count].Minimum = "1";
	    parameterstruktur.Elemente[count].Maximum = "32";
	    parameterstruktur.Elemente[count].Section = VMG14Resources.Resources.LeseInitparameterstruktur_Kommunikation;
	    parameterstruktur.Elemente[count].Visible = "#Interface=\"asSerial\"";
	    count += 1;
	    parameterstruktur.Elemente[count].Name = "Baudrate";
	    parameterstruktur.Elemente[count].Anzeigename = VMG14Resources.Resources.LeseInitparameterstruktur_Baudrate;
	    parameterstruktur.Elemente[count].Typ = Strukturelementtyp.Enum;
	    parameterstruktur.Elemente[count].Default = "38400";
	    parameterstruktur.Elemente[count].Elementnamen = "9600;38400";
	    parameterstruktur.Elemente[count].Elementanzeigenamen = "9600;38400";
	    parameterstruktur.Elemente[count].Section = VMG14Resources.Resources.LeseInitparameterstruktur_Kommunikation;
	    parameterstruktur.Elemente[count].Visible = "TRUE";
	    count += 1;
	    
	    return true;
    }
    #endregion
    #region Eigenschaftvorhanden
    /// <summary>
    /// The answer does not depend on messanlagename. Only the project, automatic reading, value
    /// reading and value deletion properties report true, and any unknown property reports false.
    /// The method itself always returns true.
    /// </summary>
    public bool Eigenschaftvorhanden(string messanlagename, int eigenschaft, out bool vorhanden)
    {
	    switch (eigenschaft)
	    {
	    case Konstanten.egLeseZeit:
		    vorhanden = false;;
		    break;
	    case Konstanten.egSetzeZeit:
		    vorhanden = false;
		    break;
        case Konstanten.egParametersicherung:
		    vorhanden  = false;
		    break;
	    case Konstanten.egMessprojekteVorhanden:
		    vorhanden  = true;
		    break;
	    case Konstanten.egMeldungenVorhanden:
		    vorhanden  = false;
		    break;
	    case Konstanten.egLeseMesswerteDirekt:
		    vorhanden  = false;
		    break;
	    case Konstanten.egAutoLesenMoeglich:
		    vorhanden  = true;
		    break;
	    case Konstanten.egSchreibeMesswerte:
		    vorhanden  = false;
		    break;
	    case Konstanten.egLeseMesswerte:
		    vorhanden  = true;
		    break;
	    case Konstanten.egArchivziel:
		    vorhanden  = false;
		    break;
	    case Konstanten.egMWFehlerInMeldungen:
		    vorhanden  = false;
		    break;
	    case Konstanten.egAlarmeInMeldungen:
		    vorhanden  = false;
		    break;
	    case Konstanten.egLoescheMesswerte:
		    vorhanden  = true;
		    break;
	    case Konstanten.egSchreibeMeldungen:
		    vorhanden  = false;
		    break;
	    default:
		    vorhanden = false;
		    break;
	    }
	    return true;
    }
    #endregion

    

    // Programmebene
    public bool DLLInit1(int programID, out long cryptNo)
    {
	    // The crypt number is stored even when the program id is rejected below.
	    cryptNo = DriversHelp.GetCryptNo();
	    _cryptNo = cryptNo;
	    // Program ids 0 to 3 are accepted, and any other id makes the call fail.
	    switch (programID)
	    {
	    case 0: // isDemo:
		    break;
	    case 2: // isSimulator:
		    break;
	    case 1:	// isPrograph:                             
	    case 3: // IsWellCAD: 
		    break;
	    default:
		    return false;
	    }
	    return true;
    }

    /// <summary>
    /// Stores the data directory and callbacks, then accepts the key only if it equals the coding
    /// of the crypt number from DLLInit1. The result also decides whether Initialisierung may
    /// connect.
    /// </summary>
    public bool DLLInit2(string treiberverzeichnis, string treiberdatenverzeichnis, bool debugtreiber, WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback, long key)
    {
	    _treiberdatenverzeichnis = treiberdatenverzeichnis;
	    _mywartenfensterCallback = wartenfensterCallback;
	    _mymeldungsfensterCallback = meldungsfensterCallback;
	    _authentification = key == DriversHelp.KeyCoding(_cryptNo);
	    return _authentification;
    }
    /// <summary>
    /// Returns false, with id 0 and an empty text, when no error text is stored.
    /// </summary>
    public bool LetzterFehler(out int funktionID, out string fehlertext) 
    {
	    if (!string.IsNullOrEmpty(_letzterFehlertext)) 
	    {						
		    funktionID  = _letzteFunktionId;
		    fehlertext = _letzterFehlertext;
		    return true;
	    }
	    else 
	    {
		    funktionID = 0;
		    fehlertext = "";
		    return false;
	    }
    }
    /// <summary>
    /// Clears only the text. The old function id stays but is never reported, because LetzterFehler
    /// checks the text.
    /// </summary>
    public bool LoescheFehler() 
    {
	    _letzterFehlertext = "";
	    return true;
    }
    
    /// <summary>
    /// Encodes the text into code page 437 bytes and decodes those bytes with Encoding.Default.
    /// Characters that code page 437 cannot represent are replaced by that encoding's fallback
    /// character.
    /// </summary>
    public static string OemToAnsi(string oemString) {
        byte[]    oem   = System.Text.Encoding.GetEncoding(437).GetBytes(oemString);
        return System.Text.Encoding.Default.GetString(oem);
    }

    /// <summary>
    /// Trims before converting, so padded device names come out without surrounding blanks.
    /// </summary>
    private string VmgToGlaStr(string s) {
        return (OemToAnsi(s.Trim()));
    }
    
    /// <summary>
    /// Device times count seconds from midnight on 1 January 1980. For example, 86400 gives 2
    /// January 1980 at 00:00. The result has unspecified DateTimeKind.
    /// </summary>
    private DateTime IBMZeitToDateTime(int IBMZeit) {
        DateTime result = new DateTime(1980, 1, 1).AddSeconds(IBMZeit);
        return result;
    }

    /// <summary>
    /// Two independent mappings: PLUSM selects only the wrap-around type, and MF selects the
    /// measurement order, the zero measurement and the diaphragm-wall flag.
    /// </summary>
    private void KonvertVMGMessfolgeUmschlag(byte MF, byte PLUSM, out MPMessfolge Messfolge, out MPNullmessung Nullmessung, out bool IstSchlitzwandmessung, out MPUmschlagtyp Umschlag) {
	    // PLUSM values outside 0..3 fall back to us180Grad (with lowering); 3 (without lowering) is
	    // usKeiner. SELDANOR.Drivers has one member for all lowering variants.
	    switch (PLUSM)
	    {
	    case 0:
		    Umschlag = MPUmschlagtyp.us180Grad;
		    break;
	    case 1:
		    Umschlag = MPUmschlagtyp.us180Grad;
		    break;
	    case 2:
		    Umschlag = MPUmschlagtyp.us180Grad;
		    break;
	    case 3:
		    Umschlag = MPUmschlagtyp.usKeiner;
		    break;
        default:
            Umschlag = MPUmschlagtyp.us180Grad;
            break;
        }
	    
	    // These defaults stay in place for any MF value above 17, so such a project is reported as
	    // mf01u01 with no zero measurement and not as a diaphragm-wall project.
	    Messfolge = MPMessfolge.mf01u01;
	    Nullmessung =  default;
	    IstSchlitzwandmessung = false;
	    // Example: MF 7 gives mf01u01 with nmEnde and marks the project as a diaphragm-wall
	    // measurement, while MF 4 gives mf10u10 with the defaults.
	    switch (MF)
	    {
	    case 0:
		    Messfolge = MPMessfolge.mf01u01;
		    break;
	    case 1:
		    Messfolge = MPMessfolge.mf01u10;
		    break;
	    case 2:	/* ABW_NACH_MIT_NM */
		    Messfolge = MPMessfolge.mf01u01;
		    Nullmessung =  MPNullmessung.nmBeginn;
		    IstSchlitzwandmessung = true;
		    break;
	    case 3:	/* ABW_AUF_MIT_NM */
		    Messfolge = MPMessfolge.mf01u10;
		    Nullmessung = default;
		    IstSchlitzwandmessung = true;
		    break;
	    case 4:
		    Messfolge = MPMessfolge.mf10u10;
		    break;
	    case 5:
		    Messfolge = MPMessfolge.mf01;
		    break;
	    case 6:	/* NULL_NACH_MIT_NM */
		    Messfolge = MPMessfolge.mf01;
		    Nullmessung =  MPNullmessung.nmBeginn;
		    IstSchlitzwandmessung = true;
		    break;
	    case 7:	/* ABW_OHNE_US_MIT_NM */
		    Messfolge = MPMessfolge.mf01u01;
		    Nullmessung =  MPNullmessung.nmEnde;
		    IstSchlitzwandmessung = true;
		    break;
	    case 8:	/* ABW_VOR */
		    Messfolge = MPMessfolge.mf01;
		    break;
	    case 9:	/* AUF_VOR */
		    Messfolge = MPMessfolge.mf10;
		    break;
	    case 10:	/* AUF_NACH_MIT_NM */
		    Messfolge = MPMessfolge.mf10u10;
		    Nullmessung = default;
		    IstSchlitzwandmessung = true;
		    break;
	    case 11:	/* ABW_OHNE_US_MIT_NM_OHNE_NMZ */
		    Messfolge = MPMessfolge.mf01u01;
		    Nullmessung =  default;
		    IstSchlitzwandmessung = true;
		    break;
	    case 12:	/* ABW_AUF_MIT_NM_NM */
		    Messfolge = MPMessfolge.mf01u10;
		    Nullmessung =  MPNullmessung.nmBeginn;
		    IstSchlitzwandmessung = true;
		    break;
	    case 13:
		    Messfolge = MPMessfolge.mf01;
		    Nullmessung =  MPNullmessung.nmEnde;
		    IstSchlitzwandmessung = true;
		    break;
	    case 14:	/* HERBST_MIT_AUFSTIEG */
		    Messfolge = MPMessfolge.mf01u10;
		    break;
	    case 15:	/* DREHSPUELUNG */
		    // For cases 15 to 17 a wrap-around with lowering becomes the contour variant, which
		    // SELDANOR.Drivers also names us180Grad; usKeiner is kept as it is.
		    Messfolge = MPMessfolge.mf0101u0101;
		    if (Umschlag == MPUmschlagtyp.us180Grad)
			    Umschlag = MPUmschlagtyp.us180Grad;
		    break;
	    case 16:	/* DREHSPUELUNG_AUF */
		    Messfolge = MPMessfolge.mf10u10;
		    if (Umschlag == MPUmschlagtyp.us180Grad)
			    Umschlag = MPUmschlagtyp.us180Grad;
		    break;
	    case 17:
		    Messfolge = MPMessfolge.mf10;
		    if (Umschlag == MPUmschlagtyp.us180Grad)
			    Umschlag = MPUmschlagtyp.us180Grad;
		    break;
	    }
    }


    /// <summary>
    /// Variant that uses the wait-window mode without cancelling.
    /// </summary>
    private bool LeseProjektliste(out bool Benutzerabbruch) {
        return LeseProjektliste(false, out Benutzerabbruch);
    }

    /// <summary>
    /// The flag only chooses the wait-window action code. Benutzerabbruch is set to false and not
    /// changed afterwards.
    /// </summary>
    private bool LeseProjektliste(bool BenutzerabbruchEnabled, out bool Benutzerabbruch)
    {

        Benutzerabbruch = false;

        if (BenutzerabbruchEnabled)
        {
            Wartenfenster(85, VMG14Resources.Resources.SLeseInhaltsverzeichnis, 0);
        }
        else
        {
            Wartenfenster(69, VMG14Resources.Resources.SLeseInhaltsverzeichnis, 0);
        }

        try
        {
            T_ProjektListeSatz DevProjektListenSatz = new T_ProjektListeSatz();
            byte iCode = 0;
            // via DLL Projektliste lesen.

            Projektliste.Clear();
            byte PLindex = 0;
            bool SatzEnde;
            // Reads records by index until one has PLPID 255. That final record is converted and
            // added too, because the end test is stored before the add.
            do
            {

                /* Messprogramm zum Lesen */
                Win32Interface.Get_PL(PLindex, ref DevProjektListenSatz, ref iCode);
                SatzEnde = DevProjektListenSatz.PLPID == 255;
                if (iCode != Constants.FeOk)
                {
                    SetzeFehlerMitMsgDlg(Konstanten.fktLeseMessprojekte, string.Format(VMG14Resources.Resources.SEUebertragenListe, iCode));
                    // Fehler beim Übertragen der Projektliste.
                    return false;
                }
                else
                {
                    // Device names arrive in code page 437 with padding and are converted before
                    // being cached.
                    DevProjektListenSatz.PLName = VmgToGlaStr(DevProjektListenSatz.PLName);
                    Projektliste.Add(DevProjektListenSatz);
                    PLindex++;
                }
            } while (!SatzEnde);
        }
         finally 
        {
            Wartenfenster(Konstanten.wfVerbergen, "", 0);
        }			
        return true;
    }

    /// <summary>
    /// Loads the list only on the first successful call. After a failure Messprojekte stays null,
    /// ProjektlisteGeladen stays false, and the next call tries the device again.
    /// </summary>
    public bool LeseMessprojekte(out Messprojekt[] Messprojekte)
    {
        Messprojekte = null;
        bool OK = true;
        if (!ProjektlisteGeladen)
        {			
            ProjektlisteGeladen = LeseProjektliste(out bool _);
            OK = ProjektlisteGeladen;
        }

        if (OK) 
        {
            Messprojekte = new Messprojekt[Projektliste.Count];
            for (int i = 0; i < Projektliste.Count; i ++)
            {
                T_ProjektListeSatz Projektlistensatz = Projektliste[i];
                Messprojekte[i].Name = Projektlistensatz.PLName;
                Messprojekte[i].Zeit = IBMZeitToDateTime(Projektlistensatz.PLDatum);
                // PLMPT 0 and 2 are data-logger projects and 1 is a line program. Any other value
                // leaves Datentyp at the default of the new array element.
                switch (Projektlistensatz.PLMPT)
                {
                    case 0:
                    case 2: // Bypass-System
                        Messprojekte[i].Datentyp = MPDatentyp.Datalogger;
                        break;
                    case 1:
                        Messprojekte[i].Datentyp = MPDatentyp.Linienmessprogramm;
                        break;
                }
                // Total number of values, and number already saved, exactly as the device list
                // reports them.
                Messprojekte[i].Anzahl  = (int) Projektlistensatz.PLMWAnzahl;
                Messprojekte[i].AnzahlUebertragen  = (int) Projektlistensatz.PLMWSicherung;
			
                // Bit 0 of PLStatus marks the project as changed.
                if ((Projektlistensatz.PLStatus & 1) != 0)
                    Messprojekte[i].MessprojektStatus = MPMessprojektStatus.msVeraendert;
                else        
                    Messprojekte[i].MessprojektStatus = MPMessprojektStatus.msUnveraendert;
                if (Messprojekte[i].Datentyp == MPDatentyp.Linienmessprogramm)
                {
                    // Only line programs carry a measurement order and a wrap-around type. A
                    // diaphragm-wall result switches the data type to the Schlitzwand variant.
                    KonvertVMGMessfolgeUmschlag(Projektlistensatz.PLMF, Projektlistensatz.PLUSM, out Messprojekte[i].Messfolge, out Messprojekte[i].Nullmessung, out bool IstSchlitzwandmessung, out Messprojekte[i].Umschlagtyp); 
                    if (IstSchlitzwandmessung) 
                        Messprojekte[i].Datentyp = MPDatentyp.LinienmessprogrammSchlitzwand;
                    // The device's tenth-units are divided by 10, so PLSL 5 gives 0.5.
                    Messprojekte[i].Schrittlaenge  = Projektlistensatz.PLSL / 10.0; // '[dm]
                    Messprojekte[i].Messlaenge  = Projektlistensatz.PLTF / 10.0; // '[dm]

                    // Every wrap-around type except usKeiner counts as a wrap-around
                    // measurement.
                    Messprojekte[i].Umschlagmessung = Messprojekte[i].Umschlagtyp != MPUmschlagtyp.usKeiner;
                } 
                else
                {
                    // Non-line projects get fixed neutral values, so stale fields from another
                    // type never show through.
                    Messprojekte[i].Messfolge = MPMessfolge.mf01u01; 
                    Messprojekte[i].Nullmessung = default;
                    Messprojekte[i].Schrittlaenge  = 0; 
                    Messprojekte[i].Messlaenge  = 0.0;  
                    Messprojekte[i].Umschlagtyp  = MPUmschlagtyp.usKeiner;
			        Messprojekte[i].Umschlagmessung = false;
                }
            }								
        }
        return OK;
    }

    /// <summary>
    /// Only the project name is kept, and the project and level names are ignored. Nothing checks
    /// that the project exists: LeseMesswerte later returns true without values when it does not.
    /// </summary>
    public bool SetzeMessprojekt(string Projektname, string Messpegelname, string Messprojektname)
    {
        AktuellesMessprojekt = Messprojektname;	
        return true;
    }	


    // Anzahl der Messwerte des gesetzten Messprojektname ermitteln
    // ------------------------------------------------------------
    public bool LeseAnzahlMesswerte(out long AnzahlUebertragen, out long Anzahl)
    {
        AnzahlUebertragen = 0;
        Anzahl = 0;

        string Projektname = AktuellesMessprojekt;
        if (Zustand != Zustand.zsOnline)
        {			
            // Nicht Online		
            SetzeFehler(Konstanten.fktLeseAnzahlMesswerte, VMG14Resources.Resources.SNichtOnline);
            return false ;			
        }

        // Searches the list that LeseProjektliste filled, by the name stored in SetzeMessprojekt.
        if (Projektliste.MessprojektVorhanden(Projektname, out T_ProjektListeSatz ProjektListenZeileSelected))
        {
            AnzahlUebertragen = ProjektListenZeileSelected.PLMWSicherung;
            Anzahl = ProjektListenZeileSelected.PLMWAnzahl;
            return true;
        }
        else
        {			
            // Fehler beim Lesen der Messwerte
            Meldungsfenster(MeldungsfensterAktion.AnzeigenFehlersetzen, Konstanten.fktLeseAnzahlMesswerte, VMG14Resources.Resources.SELesenMW, VMG14Resources.Resources.SEUebertragungsfehler, Konstanten.tyFehler, Konstanten.btsOk, 0);
            return false;
        }
    }

    // LesenMesswerte
    // --------------
    // Anzahl = -1:	 alle  Messwerte des gesetzten Messprojektname
    public bool LeseMesswerte(long Start, long Anzahl, CallbackMesswerte Callback)
    {

        string Projektname = AktuellesMessprojekt;

        Wartenfenster(93, string.Format(VMG14Resources.Resources.SMessprojektUebertragen, Projektname), 0); 
        try
        {
            bool OK = true;
            // A failed count lookup leaves OK false, so the method returns false without reading.
            if (Anzahl == -1)
            {
                OK = LeseAnzahlMesswerte(out long _, out Anzahl);
                Start = 0;
            }
            if (OK)
            {

                // A project missing from the cache counts as success with no values sent.
                if (!Projektliste.MessprojektVorhanden(Projektname, out T_ProjektListeSatz Projektlistensatz))
                    return true;

                int Zeilen = 0;

                // Start is 0-based here, while Get_M2 receives SendIndex + 1 as a 1-based device
                // index. Convert.ToInt32 throws when Start exceeds the int range.
                int SendIndex = Convert.ToInt32(Start); // Start ab 0...>(AnzahlUebertragen - 1)
                var loop = Start+Anzahl-1;
                byte Blockgroesse = 0;
                while (OK && SendIndex <= loop)
                {
                    if (loop + 1 - SendIndex >= cBlockgroesse)
                    {
                        Blockgroesse = (byte) cBlockgroesse;
                    }
                    else 
                    {
                        Blockgroesse = Convert.ToByte(loop + 1 - SendIndex);
                    }
                    T_MesswertSatz[] MyMesswert = new T_MesswertSatz[Blockgroesse];
                    byte iCode = 0;
                    // Get_M2 may lower Blockgroesse. The record loop below uses the returned
                    // count, and SendIndex advances once per record received, so the next request
                    // continues right after the last record.
                    Win32Interface.Get_M2(Projektlistensatz.PLPID, ref Blockgroesse, SendIndex + 1, ref MyMesswert, ref iCode);

                    // Get_M2 may return fewer records than requested; a block size of zero is then
                    // checked with Check, and if that reports no error the transfer ends at this
                    // position.
                    OK = iCode == Constants.FeOk;
                    // If Check also reports an error, OK becomes false and the loop ends, so the
                    // method returns false.
                    if (OK && Blockgroesse == 0)
                    {
                        Win32Interface.Check(ref iCode);
                        OK = iCode == Constants.FeOk;
                        if (OK)
                            break;
                    }

                    if (OK)
                    {
                        double Pegeloffset = 0;
                        for (int i = 0; OK && i < Blockgroesse; i++)
                        {
                            MesswertRec AktMesswert = new MesswertRec();
                            // Only line programs (PLMPT 1) carry a depth, in tenths, a measurement
                            // type and a sensor category, which is offset by 1000. Other projects
                            // get zeros.
                            if (Projektlistensatz.PLMPT == 1)
                            {							
                                AktMesswert.Tiefe = MyMesswert[i].MMesstiefe / 10.0;
                                AktMesswert.Messungtyp = MyMesswert[i].MMesstyp;
                                AktMesswert.Kategorie = MyMesswert[i].MSennsorktagorie + 1000;
                            }
                            else
                            {
                                AktMesswert.Tiefe = 0.0;
                                AktMesswert.Messungtyp = 0; // FTYPTEFE;
                                AktMesswert.Kategorie = 0; // sktMesspegel;
                            }

                            // Pegeloffset wird bei Kanalkurven gesetzt.
                            if (AktMesswert.Kategorie == 1016)
                            {
                                Pegeloffset = Zeilen;
                            }
                            else
                            {
                                Pegeloffset = 0.0;
                            }
                            AktMesswert.Messzeit = IBMZeitToDateTime(MyMesswert[i].MMesszeitpunkt);
                            AktMesswert.Messwert = MyMesswert[i].MMesswert + Pegeloffset;
                            // Bit 6 of MStatus selects the raw-value field: when it is clear the
                            // integer MUrwertl is used, and when it is set the single-precision
                            // MUrwerts is used.
                            if ((MyMesswert[i].MStatus & 64) == 0)
                                AktMesswert.Urwertformat = MRecUrwertformat.Longint;
                            else
                                AktMesswert.Urwertformat = MRecUrwertformat.Single;

                            if (AktMesswert.Urwertformat == MRecUrwertformat.Longint)
                                AktMesswert.Urwert = MyMesswert[i].MUrwertl;
                            else // wenn AktMesswert.Urwertformat == urReal)		
                                AktMesswert.Urwert = MyMesswert[i].MUrwerts;

                            AktMesswert.Messkanal = MyMesswert[i].MSensornummer;
                            string einheitstr;
                            // Unit codes above 35 have no table entry and become "???" followed by
                            // the code, so 40 gives "???40".
                            if (MyMesswert[i].MEinheit > 35) 
                                einheitstr  = "???" + MyMesswert[i].MEinheit; 
                            else
                                einheitstr = EinheitStr[MyMesswert[i].MEinheit];
                            // Prefix and unit are joined. For example, MPotenz 9 and MEinheit 0
                            // give "km", and MPotenz 7 (a space) with MEinheit 18 gives " V".
                            AktMesswert.Einheit = PotenzStr[MyMesswert[i].MPotenz] + einheitstr;
                            AktMesswert.Status = ""; 
                            AktMesswert.Alarm = 0;
                            AktMesswert.Voralarm  = 0;
                            AktMesswert.Fehlerklasse = 0;
                            AktMesswert.Status = "";
                            AktMesswert.Archivziel = 0;
                            // Bit 7 of MStatus flags a measurement error. When it is clear, the
                            // low six bits are the input type. When it is set, they are added to
                            // 3100 as the error class, so MStatus 133 gives 3105, and the status
                            // text is filled from the error resource.
                            if ((MyMesswert[i].MStatus & 128) == 0)
                            {
                                AktMesswert.Fehlerklasse = 0;
                                AktMesswert.UrwertEingangstyp = MyMesswert[i].MStatus & 0x3F;
                            }
                            else
                            {
                                AktMesswert.Fehlerklasse = 3100 + (MyMesswert[i].MStatus & 0x3F);
                                AktMesswert.UrwertEingangstyp = 0;
                                AktMesswert.Status = string.Format(VMG14Resources.Resources.SEFehler, MyMesswert[i].MStatus & 31);
                            }
                            AktMesswert.Nachkommastellen = -1;
                            // Each record is passed on as soon as it is converted, so the callback
                            // may already have received some values when a later block fails.
                            Callback( AktMesswert, true);
                            SendIndex++;
                        }
                    }
                }
            }
            return OK;
        }		
        finally
        {
            Wartenfenster(Konstanten.wfVerbergen, "", 0);  
        }
    } 

    /// <summary>
    /// Always reports failure without contacting the device.
    /// </summary>
    public bool LoescheMesswerte(long Anzahl)
    {
        return false;
    }

    /// <summary>
    /// Always reports failure without calling Callback.
    /// </summary>
    public bool SchreibeMesswerte(long Anzahl, CallbackSchreibeMesswerte Callback)
    {
        return false;
    }
    
    /// <summary>
    /// Changes the UI culture of the calling thread only. An id that CultureInfo rejects throws,
    /// and that is reported as false.
    /// </summary>
    public bool SetzeSprache(uint Sprache)
    {
	    try 
	    {
		    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo((int) Sprache, false);
	    } catch {
		    return false;
	    }
	    return true;
    }

    /// <summary>
    /// The culture ids listed here are meant to be passed to SetzeSprache.
    /// </summary>
    public bool UnterstuetzteSprachen(out uint[] Sprachen)
    {
	    Sprachen = new uint[2];
	    Sprachen[0] = 7;
	    Sprachen[1] = 9;
	    return true;
    }

    /// <summary>
    /// Indexed by MPotenz, 13 prefixes in all. Index 7 is a space and stands for no prefix.
    /// </summary>
    private string[] PotenzStr = [ "f", "p", "n", "\xb5", "m", "c", "d", " ", "h", "k", "M", "G", "T" ];
    /// <summary>
    /// Indexed by MEinheit, from 0 to 35, and appended after the prefix from PotenzStr.
    /// </summary>
    private string[] EinheitStr =
    [
        "m", "g",  "t",     "s", "A", "K",  "rad", "grad", "Hz",  "Bq", "N", "p", "Pa",   "bar",
        "mHg", "p/m^2", "J", "W", "V", "F", "Ohm", "S",    "\u00b0C", "N/m^2", "Cb", "%", "mWS",  "l/s",
        "l/m", "cd", "gon", "sin", " ", "mNN", "NW", "f2"
    ];
    
   }
