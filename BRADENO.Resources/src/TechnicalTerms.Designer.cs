namespace BRADENO.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class TechnicalTerms {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TechnicalTerms() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BRADENO.Resources.TechnicalTerms", typeof(TechnicalTerms).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string ContinualMotorMeasurement {
            get {
                return ResourceManager.GetString("ContinualMotorMeasurement", resourceCulture);
            }
        }

        public static string ContinuousMeasurementVelocity {
            get {
                return ResourceManager.GetString("ContinuousMeasurementVelocity", resourceCulture);
            }
        }

        public static string CurrentDepth {
            get {
                return ResourceManager.GetString("CurrentDepth", resourceCulture);
            }
        }

        public static string CurrentMeasurementRound {
            get {
                return ResourceManager.GetString("CurrentMeasurementRound", resourceCulture);
            }
        }

        public static string Datenlogger {
            get {
                return ResourceManager.GetString("Datenlogger", resourceCulture);
            }
        }

        public static string Linienmessung {
            get {
                return ResourceManager.GetString("Linienmessung", resourceCulture);
            }
        }

        public static string MLevel {
            get {
                return ResourceManager.GetString("MLevel", resourceCulture);
            }
        }

        public static string MSeriesSingular {
            get {
                return ResourceManager.GetString("MSeriesSingular", resourceCulture);
            }
        }

        public static string MaxDepth {
            get {
                return ResourceManager.GetString("MaxDepth", resourceCulture);
            }
        }

        public static string Measurement {
            get {
                return ResourceManager.GetString("Measurement", resourceCulture);
            }
        }

        public static string MeasuringSequence {
            get {
                return ResourceManager.GetString("MeasuringSequence", resourceCulture);
            }
        }

        public static string MinDepth {
            get {
                return ResourceManager.GetString("MinDepth", resourceCulture);
            }
        }

        public static string NominalBoreDiameter {
            get {
                return ResourceManager.GetString("NominalBoreDiameter", resourceCulture);
            }
        }

        public static string Orientation {
            get {
                return ResourceManager.GetString("Orientation", resourceCulture);
            }
        }

        public static string Project {
            get {
                return ResourceManager.GetString("Project", resourceCulture);
            }
        }

        public static string Readout {
            get {
                return ResourceManager.GetString("Readout", resourceCulture);
            }
        }

        public static string Sensors {
            get {
                return ResourceManager.GetString("Sensors", resourceCulture);
            }
        }

        public static string Sollwert {
            get {
                return ResourceManager.GetString("Sollwert", resourceCulture);
            }
        }

        public static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }

        public static string StatusT4Messung {
            get {
                return ResourceManager.GetString("StatusT4Messung", resourceCulture);
            }
        }

        public static string Step {
            get {
                return ResourceManager.GetString("Step", resourceCulture);
            }
        }

        public static string StepLength {
            get {
                return ResourceManager.GetString("StepLength", resourceCulture);
            }
        }

        public static string StepLengthFixed {
            get {
                return ResourceManager.GetString("StepLengthFixed", resourceCulture);
            }
        }

        public static string StepLengthVariable {
            get {
                return ResourceManager.GetString("StepLengthVariable", resourceCulture);
            }
        }

        public static string Tiefe {
            get {
                return ResourceManager.GetString("Tiefe", resourceCulture);
            }
        }

        public static string Turnover {
            get {
                return ResourceManager.GetString("Turnover", resourceCulture);
            }
        }

        public static string UmschlagAnschlussvert {
            get {
                return ResourceManager.GetString("UmschlagAnschlussvert", resourceCulture);
            }
        }

        public static string UmschlagDrehung180 {
            get {
                return ResourceManager.GetString("UmschlagDrehung180", resourceCulture);
            }
        }

        public static string UmschlagDrehung180GradSchrittw {
            get {
                return ResourceManager.GetString("UmschlagDrehung180GradSchrittw", resourceCulture);
            }
        }

        public static string UmschlagDrehung90 {
            get {
                return ResourceManager.GetString("UmschlagDrehung90", resourceCulture);
            }
        }

        public static string UmschlagKeiner {
            get {
                return ResourceManager.GetString("UmschlagKeiner", resourceCulture);
            }
        }

        public static string VariableStepLengthEmpty {
            get {
                return ResourceManager.GetString("VariableStepLengthEmpty", resourceCulture);
            }
        }

        public static string VariableStepLengthNotEmpty {
            get {
                return ResourceManager.GetString("VariableStepLengthNotEmpty", resourceCulture);
            }
        }

        public static string ZeroMeasurement {
            get {
                return ResourceManager.GetString("ZeroMeasurement", resourceCulture);
            }
        }

        public static string abgebrochen {
            get {
                return ResourceManager.GetString("abgebrochen", resourceCulture);
            }
        }

        public static string horizontal {
            get {
                return ResourceManager.GetString("horizontal", resourceCulture);
            }
        }

        public static string leer {
            get {
                return ResourceManager.GetString("leer", resourceCulture);
            }
        }

        public static string nmBeginn {
            get {
                return ResourceManager.GetString("nmBeginn", resourceCulture);
            }
        }

        public static string nmBeginnEnde {
            get {
                return ResourceManager.GetString("nmBeginnEnde", resourceCulture);
            }
        }

        public static string nmEnde {
            get {
                return ResourceManager.GetString("nmEnde", resourceCulture);
            }
        }

        public static string vertikal {
            get {
                return ResourceManager.GetString("vertikal", resourceCulture);
            }
        }

        public static string vollstaendig {
            get {
                return ResourceManager.GetString("vollstaendig", resourceCulture);
            }
        }
    }
}
