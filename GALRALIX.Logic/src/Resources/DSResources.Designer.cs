namespace GALRALIX.Resources {
    using System;
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um Änderungen hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class DSResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DSResources() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DS.Resources.DSResources", typeof(DSResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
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
        
        public static string ABSonde {
            get {
                return ResourceManager.GetString("ABSonde", resourceCulture);
            }
        }
        
        public static string ABVSondeDrehwinkelsonde {
            get {
                return ResourceManager.GetString("ABVSondeDrehwinkelsonde", resourceCulture);
            }
        }
        
        public static string AutomatischeSondenerkennung {
            get {
                return ResourceManager.GetString("AutomatischeSondenerkennung", resourceCulture);
            }
        }
        
        public static string Bluetooth {
            get {
                return ResourceManager.GetString("Bluetooth", resourceCulture);
            }
        }
        
        public static string BluetoothTrommel {
            get {
                return ResourceManager.GetString("BluetoothTrommel", resourceCulture);
            }
        }
        
        public static string Comport {
            get {
                return ResourceManager.GetString("Comport", resourceCulture);
            }
        }
        
        public static string ConnectionType {
            get {
                return ResourceManager.GetString("ConnectionType", resourceCulture);
            }
        }
        
        public static string Datum {
            get {
                return ResourceManager.GetString("Datum", resourceCulture);
            }
        }
        
        public static string Einheit {
            get {
                return ResourceManager.GetString("Einheit", resourceCulture);
            }
        }
        
        public static string Fehlerklasse {
            get {
                return ResourceManager.GetString("Fehlerklasse", resourceCulture);
            }
        }
        
        public static string BelrenexDigitalsonde {
            get {
                return ResourceManager.GetString("BelrenexDigitalsonde", resourceCulture);
            }
        }
        
        public static string Grad {
            get {
                return ResourceManager.GetString("Grad", resourceCulture);
            }
        }
        
        public static string HHSonde {
            get {
                return ResourceManager.GetString("HHSonde", resourceCulture);
            }
        }
        
        public static string HPGcmSTSonde {
            get {
                return ResourceManager.GetString("HPGcmSTSonde", resourceCulture);
            }
        }
        
        public static string HPGmmSTSonde {
            get {
                return ResourceManager.GetString("HPGmmSTSonde", resourceCulture);
            }
        }
        
        public static string HSonde {
            get {
                return ResourceManager.GetString("HSonde", resourceCulture);
            }
        }
        
        public static string HSondeMitTemperatur {
            get {
                return ResourceManager.GetString("HSondeMitTemperatur", resourceCulture);
            }
        }
        
        public static string Kennung {
            get {
                return ResourceManager.GetString("Kennung", resourceCulture);
            }
        }
        
        public static string Kommunikation {
            get {
                return ResourceManager.GetString("Kommunikation", resourceCulture);
            }
        }
        
        public static string Messkanal {
            get {
                return ResourceManager.GetString("Messkanal", resourceCulture);
            }
        }
        
        public static string Messwert {
            get {
                return ResourceManager.GetString("Messwert", resourceCulture);
            }
        }
        
        public static string NMGDHPG {
            get {
                return ResourceManager.GetString("NMGDHPG", resourceCulture);
            }
        }
        
        public static string NMGDHPG1_0 {
            get {
                return ResourceManager.GetString("NMGDHPG1_0", resourceCulture);
            }
        }
        
        public static string NMGDHPG2_0 {
            get {
                return ResourceManager.GetString("NMGDHPG2_0", resourceCulture);
            }
        }
        
        public static string NMGDHPGSimulation {
            get {
                return ResourceManager.GetString("NMGDHPGSimulation", resourceCulture);
            }
        }
        
        public static string NMGDHPGSimulation1_0 {
            get {
                return ResourceManager.GetString("NMGDHPGSimulation1_0", resourceCulture);
            }
        }
        
        public static string Rohwert {
            get {
                return ResourceManager.GetString("Rohwert", resourceCulture);
            }
        }
        
        public static string Schnittstelle {
            get {
                return ResourceManager.GetString("Schnittstelle", resourceCulture);
            }
        }
        
        public static string Seriennummer {
            get {
                return ResourceManager.GetString("Seriennummer", resourceCulture);
            }
        }
        
        public static string SimulationBelrenexDigitalsonde {
            get {
                return ResourceManager.GetString("SimulationBelrenexDigitalsonde", resourceCulture);
            }
        }
        
        public static string Sonde {
            get {
                return ResourceManager.GetString("Sonde", resourceCulture);
            }
        }
        
        public static string Sondentest {
            get {
                return ResourceManager.GetString("Sondentest", resourceCulture);
            }
        }
        
        public static string Sondenvariante {
            get {
                return ResourceManager.GetString("Sondenvariante", resourceCulture);
            }
        }
        
        public static string Unbekannt {
            get {
                return ResourceManager.GetString("Unbekannt", resourceCulture);
            }
        }
        
        public static string UnbekannterFehler {
            get {
                return ResourceManager.GetString("UnbekannterFehler", resourceCulture);
            }
        }
        
        public static string UnbekannterFehler20Z {
            get {
                return ResourceManager.GetString("UnbekannterFehler20Z", resourceCulture);
            }
        }
        
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
    }
}
