namespace SINCResources {
    using System;
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte vom ResourceManager verwendete ResourceManager-Instanz zurück.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SINCResources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcen-Lookups, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bluetooth ähnelt.
        /// </summary>
        public static string Bluetooth {
            get {
                return ResourceManager.GetString("Bluetooth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bluetooth-Adresse ähnelt.
        /// </summary>
        public static string BluetoothAddress {
            get {
                return ResourceManager.GetString("BluetoothAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die BluetoothTrommel ähnelt.
        /// </summary>
        public static string BluetoothTrommel {
            get {
                return ResourceManager.GetString("BluetoothTrommel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Comport ähnelt.
        /// </summary>
        public static string Comport {
            get {
                return ResourceManager.GetString("Comport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Verbindungsart ähnelt.
        /// </summary>
        public static string ConnectionType {
            get {
                return ResourceManager.GetString("ConnectionType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Glötzl GALRALIO K2Sonde ähnelt.
        /// </summary>
        public static string BelrenexGALRALIO_K2Sonde {
            get {
                return ResourceManager.GetString("BelrenexGALRALIO_K2Sonde", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Glötzl SINC Sonde ähnelt.
        /// </summary>
        public static string BelrenexSINCSonde {
            get {
                return ResourceManager.GetString("BelrenexSINCSonde", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kommunikation ähnelt.
        /// </summary>
        public static string Kommunikation {
            get {
                return ResourceManager.GetString("Kommunikation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kommunikationsfehler beim Verbindungsaufbau ähnelt.
        /// </summary>
        public static string MessanlageSINC_GetVersion_Kommunikationsfehler_beim_Verbindungsaufbau {
            get {
                return ResourceManager.GetString("MessanlageSINC_GetVersion_Kommunikationsfehler_beim_Verbindungsaufbau", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kommunikationsfhl  ähnelt.
        /// </summary>
        public static string MessanlageSINC_GetVersion_Kommunikationsfhl_ {
            get {
                return ResourceManager.GetString("MessanlageSINC_GetVersion_Kommunikationsfhl_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Es konnte keine Verbindung aufgebaut werden ähnelt.
        /// </summary>
        public static string MessanlageSINC_Init_Es_konnte_keine_Verbindung_aufgebaut_werden_ {
            get {
                return ResourceManager.GetString("MessanlageSINC_Init_Es_konnte_keine_Verbindung_aufgebaut_werden_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Verbindungsfehler ähnelt.
        /// </summary>
        public static string MessanlageSINC_Init_Verbindungsfehler {
            get {
                return ResourceManager.GetString("MessanlageSINC_Init_Verbindungsfehler", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Initialisierung: {0} nicht unterstützt ähnelt.
        /// </summary>
        public static string MessanlageSINC_Initialisierung__0__n_unterstützt {
            get {
                return ResourceManager.GetString("MessanlageSINC_Initialisierung__0__n_unterstützt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Initialisierung: Die Version [{0}] wird vom Treiber nicht unterstützt! ähnelt.
        /// </summary>
        public static string MessanlageSINC_Initialisierung_Die_Version___0___wird_vom_Treiber_nicht_unterstützt_ {
            get {
                return ResourceManager.GetString("MessanlageSINC_Initialisierung_Die_Version___0___wird_vom_Treiber_nicht_unterstützt_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Initialisierung: Familie {0} nicht unterstützt ähnelt.
        /// </summary>
        public static string MessanlageSINC_Initialisierung_Familie__0__n_unterstützt {
            get {
                return ResourceManager.GetString("MessanlageSINC_Initialisierung_Familie__0__n_unterstützt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Initialisierung: Familiengattung [{0}] wird vom Treiber nicht unterstützt! ähnelt.
        /// </summary>
        public static string MessanlageSINC_Initialisierung_Familiengattung__0__wird_vom_Treiber_nicht_unterstützt_ {
            get {
                return ResourceManager.GetString("MessanlageSINC_Initialisierung_Familiengattung__0__wird_vom_Treiber_nicht_unterstützt_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Initialisierung: Kommunikationsfehler ähnelt.
        /// </summary>
        public static string MessanlageSINC_Initialisierung_Kommunikationsfehler {
            get {
                return ResourceManager.GetString("MessanlageSINC_Initialisierung_Kommunikationsfehler", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Initialisierung: Unbekannter Fehler ähnelt.
        /// </summary>
        public static string MessanlageSINC_Initialisierung_Unbekannter_Fehler {
            get {
                return ResourceManager.GetString("MessanlageSINC_Initialisierung_Unbekannter_Fehler", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Initialisierung: Unbekannter Fehler  ähnelt.
        /// </summary>
        public static string MessanlageSINC_Initialisierung_Unbekannter_Fehler_ {
            get {
                return ResourceManager.GetString("MessanlageSINC_Initialisierung_Unbekannter_Fehler_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Initialisierung: Verbindung wird aufgebaut... ähnelt.
        /// </summary>
        public static string MessanlageSINC_Initialisierung_Verbindung_wird_aufgebaut___ {
            get {
                return ResourceManager.GetString("MessanlageSINC_Initialisierung_Verbindung_wird_aufgebaut___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LeseInitparameterstruktur: Anschluss ähnelt.
        /// </summary>
        public static string MessanlageSINC_LeseInitparameterstruktur_Anschluss {
            get {
                return ResourceManager.GetString("MessanlageSINC_LeseInitparameterstruktur_Anschluss", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LeseInitparameterstruktur: AnschlussItems ähnelt.
        /// </summary>
        public static string MessanlageSINC_LeseInitparameterstruktur_AnschlussItems {
            get {
                return ResourceManager.GetString("MessanlageSINC_LeseInitparameterstruktur_AnschlussItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LeseInitparameterstruktur: Baudrate ähnelt.
        /// </summary>
        public static string MessanlageSINC_LeseInitparameterstruktur_Baudrate {
            get {
                return ResourceManager.GetString("MessanlageSINC_LeseInitparameterstruktur_Baudrate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LeseInitparameterstruktur: MagneticDeclinationAtMeasurementLocation ähnelt.
        /// </summary>
        public static string MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationAtMeasurementLocation {
            get {
                return ResourceManager.GetString("MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationAtMeasurementLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LeseInitparameterstruktur: MagneticDeclinationX ähnelt.
        /// </summary>
        public static string MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationX {
            get {
                return ResourceManager.GetString("MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LeseInitparameterstruktur: MagneticDeclinationY ähnelt.
        /// </summary>
        public static string MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationY {
            get {
                return ResourceManager.GetString("MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LeseInitparameterstruktur: MagneticDeclinationZ ähnelt.
        /// </summary>
        public static string MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationZ {
            get {
                return ResourceManager.GetString("MessanlageSINC_LeseInitparameterstruktur_MagneticDeclinationZ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LeseInitparameterstruktur: MovingAverage ähnelt.
        /// </summary>
        public static string MessanlageSINC_LeseInitparameterstruktur_MovingAverage {
            get {
                return ResourceManager.GetString("MessanlageSINC_LeseInitparameterstruktur_MovingAverage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LeseInitparameterstruktur: NetworkNo ähnelt.
        /// </summary>
        public static string MessanlageSINC_LeseInitparameterstruktur_NetworkNo {
            get {
                return ResourceManager.GetString("MessanlageSINC_LeseInitparameterstruktur_NetworkNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die LeseInitparameterstruktur: Schnittstelle ähnelt.
        /// </summary>
        public static string MessanlageSINC_LeseInitparameterstruktur_Schnittstelle {
            get {
                return ResourceManager.GetString("MessanlageSINC_LeseInitparameterstruktur_Schnittstelle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die GALRALIO V1.0 ähnelt.
        /// </summary>
        public static string GALRALIO1_0 {
            get {
                return ResourceManager.GetString("GALRALIO1_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die GALRALIO V1.1 ähnelt.
        /// </summary>
        public static string GALRALIO1_1 {
            get {
                return ResourceManager.GetString("GALRALIO1_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die GALRALIO V2.0 ähnelt.
        /// </summary>
        public static string GALRALIO2_0 {
            get {
                return ResourceManager.GetString("GALRALIO2_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die GALRALIO_Simulation V1.0 ähnelt.
        /// </summary>
        public static string GALRALIOSimulation1_0 {
            get {
                return ResourceManager.GetString("GALRALIOSimulation1_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SINC V1.0 ähnelt.
        /// </summary>
        public static string SINC1_0 {
            get {
                return ResourceManager.GetString("SINC1_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SINC V1.1 ähnelt.
        /// </summary>
        public static string SINC1_1 {
            get {
                return ResourceManager.GetString("SINC1_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SINC V2.0 ähnelt.
        /// </summary>
        public static string SINC2_0 {
            get {
                return ResourceManager.GetString("SINC2_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die SINC_Simulation V1.0 ähnelt.
        /// </summary>
        public static string SINCSimulation1_0 {
            get {
                return ResourceManager.GetString("SINCSimulation1_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sonde ähnelt.
        /// </summary>
        public static string Sonde {
            get {
                return ResourceManager.GetString("Sonde", resourceCulture);
            }
        }
    }
}
