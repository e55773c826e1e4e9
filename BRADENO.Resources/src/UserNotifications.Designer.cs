namespace BRADENO.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class UserNotifications {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal UserNotifications() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BRADENO.Resources.UserNotifications", typeof(UserNotifications).Assembly);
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

        public static string AbweichungIgnorieren {
            get {
                return ResourceManager.GetString("AbweichungIgnorieren", resourceCulture);
            }
        }

        public static string CalibrateProbe {
            get {
                return ResourceManager.GetString("CalibrateProbe", resourceCulture);
            }
        }
        
        public static string CalibrationCancelled {
            get {
                return ResourceManager.GetString("CalibrationCancelled", resourceCulture);
            }
        }
        
        public static string CalibrationFinished {
            get {
                return ResourceManager.GetString("CalibrationFinished", resourceCulture);
            }
        }
        
        public static string CharNotAllowed {
            get {
                return ResourceManager.GetString("CharNotAllowed", resourceCulture);
            }
        }
        
        public static string CompanyLoeschen {
            get {
                return ResourceManager.GetString("CompanyLoeschen", resourceCulture);
            }
        }
        
        public static string CreateMLevel {
            get {
                return ResourceManager.GetString("CreateMLevel", resourceCulture);
            }
        }

        public static string CreateProject {
            get {
                return ResourceManager.GetString("CreateProject", resourceCulture);
            }
        }

        public static string DruckWiederherstellen {
            get {
                return ResourceManager.GetString("DruckWiederherstellen", resourceCulture);
            }
        }
        
        public static string ErrorExecuteProbeCommand {
            get {
                return ResourceManager.GetString("ErrorExecuteProbeCommand", resourceCulture);
            }
        }
        
        public static string ErrorFiles {
            get {
                return ResourceManager.GetString("ErrorFiles", resourceCulture);
            }
        }
        
        public static string ErrorKALCalibration {
            get {
                return ResourceManager.GetString("ErrorKALCalibration", resourceCulture);
            }
        }
        
        public static string ErrorLoadingConfigFile {
            get {
                return ResourceManager.GetString("ErrorLoadingConfigFile", resourceCulture);
            }
        }
        
        public static string ErrorLoadingThisItem {
            get {
                return ResourceManager.GetString("ErrorLoadingThisItem", resourceCulture);
            }
        }
        
        public static string ErrorMessage {
            get {
                return ResourceManager.GetString("ErrorMessage", resourceCulture);
            }
        }
        
        public static string ErsteMessdurchgang {
            get {
                return ResourceManager.GetString("ErsteMessdurchgang", resourceCulture);
            }
        }
        
        public static string ErsteMessungDialogAnschlussvert {
            get {
                return ResourceManager.GetString("ErsteMessungDialogAnschlussvert", resourceCulture);
            }
        }
        
        public static string ErsteMessungDialogDrehung180 {
            get {
                return ResourceManager.GetString("ErsteMessungDialogDrehung180", resourceCulture);
            }
        }
        
        public static string ErsteMessungDialogDrehung90 {
            get {
                return ResourceManager.GetString("ErsteMessungDialogDrehung90", resourceCulture);
            }
        }
        
        public static string ErsteMessungDialogKeiner1 {
            get {
                return ResourceManager.GetString("ErsteMessungDialogKeiner1", resourceCulture);
            }
        }
        
        public static string ErsteMessungDialogKeiner2 {
            get {
                return ResourceManager.GetString("ErsteMessungDialogKeiner2", resourceCulture);
            }
        }
        
        public static string ExBetriebAbschalten {
            get {
                return ResourceManager.GetString("ExBetriebAbschalten", resourceCulture);
            }
        }
        
        public static string ExBetriebWirklichAbschalten1 {
            get {
                return ResourceManager.GetString("ExBetriebWirklichAbschalten1", resourceCulture);
            }
        }
        
        public static string ExBetriebWirklichAbschalten2 {
            get {
                return ResourceManager.GetString("ExBetriebWirklichAbschalten2", resourceCulture);
            }
        }
        
        public static string FatalError {
            get {
                return ResourceManager.GetString("FatalError", resourceCulture);
            }
        }
        
        public static string FehlerInExSonde {
            get {
                return ResourceManager.GetString("FehlerInExSonde", resourceCulture);
            }
        }
        
        public static string GeraetefamilieNichtGefunden {
            get {
                return ResourceManager.GetString("GeraetefamilieNichtGefunden", resourceCulture);
            }
        }
        
        public static string ImportFinished {
            get {
                return ResourceManager.GetString("ImportFinished", resourceCulture);
            }
        }
        
        public static string InputRequired {
            get {
                return ResourceManager.GetString("InputRequired", resourceCulture);
            }
        }
        
        public static string ItemAlreadyExists {
            get {
                return ResourceManager.GetString("ItemAlreadyExists", resourceCulture);
            }
        }
        
        public static string ItemNotSaved {
            get {
                return ResourceManager.GetString("ItemNotSaved", resourceCulture);
            }
        }
        
        public static string ItemSaved {
            get {
                return ResourceManager.GetString("ItemSaved", resourceCulture);
            }
        }
        
        public static string KeineMessprojekteVorhanden {
            get {
                return ResourceManager.GetString("KeineMessprojekteVorhanden", resourceCulture);
            }
        }
        
        public static string KellerdruckAbweichung {
            get {
                return ResourceManager.GetString("KellerdruckAbweichung", resourceCulture);
            }
        }
        
        public static string KellerdruckUnzulaessig {
            get {
                return ResourceManager.GetString("KellerdruckUnzulaessig", resourceCulture);
            }
        }
        
        public static string LaserCaliberNotInitiated {
            get {
                return ResourceManager.GetString("LaserCaliberNotInitiated", resourceCulture);
            }
        }

        public static string LaserCaliberReadingError {
            get {
                return ResourceManager.GetString("LaserCaliberReadingError", resourceCulture);
            }
        }
        
        public static string ManualZeroPositionMotor {
            get {
                return ResourceManager.GetString("ManualZeroPositionMotor", resourceCulture);
            }
        }
        
        public static string MeasurementAlreadyStarted {
            get {
                return ResourceManager.GetString("MeasurementAlreadyStarted", resourceCulture);
            }
        }
        
        public static string MeasurementComplete {
            get {
                return ResourceManager.GetString("MeasurementComplete", resourceCulture);
            }
        }
        
        public static string MesspegelLoeschen {
            get {
                return ResourceManager.GetString("MesspegelLoeschen", resourceCulture);
            }
        }
        
        public static string MessprojektLoeschen {
            get {
                return ResourceManager.GetString("MessprojektLoeschen", resourceCulture);
            }
        }
        
        public static string MessreiheLoeschen {
            get {
                return ResourceManager.GetString("MessreiheLoeschen", resourceCulture);
            }
        }
        
        public static string MessreiheNichtKompatibel1 {
            get {
                return ResourceManager.GetString("MessreiheNichtKompatibel1", resourceCulture);
            }
        }
        
        public static string MessreiheNichtKompatibel2 {
            get {
                return ResourceManager.GetString("MessreiheNichtKompatibel2", resourceCulture);
            }
        }
        
        public static string MessreiheNichtKompatibel3 {
            get {
                return ResourceManager.GetString("MessreiheNichtKompatibel3", resourceCulture);
            }
        }
        
        public static string MessreiheNichtVollstaendig1 {
            get {
                return ResourceManager.GetString("MessreiheNichtVollstaendig1", resourceCulture);
            }
        }
        
        public static string MessreiheNichtVollstaendig2 {
            get {
                return ResourceManager.GetString("MessreiheNichtVollstaendig2", resourceCulture);
            }
        }
        
        public static string MessreiheNichtVollstaendigtLoeschen1 {
            get {
                return ResourceManager.GetString("MessreiheNichtVollstaendigtLoeschen1", resourceCulture);
            }
        }
        
        public static string MessreiheNichtVollstaendigtLoeschen2 {
            get {
                return ResourceManager.GetString("MessreiheNichtVollstaendigtLoeschen2", resourceCulture);
            }
        }
        
        public static string MessreihenLoeschen {
            get {
                return ResourceManager.GetString("MessreihenLoeschen", resourceCulture);
            }
        }
        
        public static string MessungVollstaendigEnde {
            get {
                return ResourceManager.GetString("MessungVollstaendigEnde", resourceCulture);
            }
        }
        
        public static string MessungWirklichBeenden {
            get {
                return ResourceManager.GetString("MessungWirklichBeenden", resourceCulture);
            }
        }
        
        public static string Motor {
            get {
                return ResourceManager.GetString("Motor", resourceCulture);
            }
        }
        
        public static string MotorBeingInitiated {
            get {
                return ResourceManager.GetString("MotorBeingInitiated", resourceCulture);
            }
        }
        
        public static string MotorCableDrumMandatory {
            get {
                return ResourceManager.GetString("MotorCableDrumMandatory", resourceCulture);
            }
        }
        
        public static string MotorMeasurementNotFinished {
            get {
                return ResourceManager.GetString("MotorMeasurementNotFinished", resourceCulture);
            }
        }
        
        public static string MotorNotConnected {
            get {
                return ResourceManager.GetString("MotorNotConnected", resourceCulture);
            }
        }
        
        public static string MotorSetZeroError {
            get {
                return ResourceManager.GetString("MotorSetZeroError", resourceCulture);
            }
        }
        
        public static string MotorSetZeroQuestion {
            get {
                return ResourceManager.GetString("MotorSetZeroQuestion", resourceCulture);
            }
        }
        
        public static string MotorStartMeasurementError {
            get {
                return ResourceManager.GetString("MotorStartMeasurementError", resourceCulture);
            }
        }
        
        public static string MotorStopError {
            get {
                return ResourceManager.GetString("MotorStopError", resourceCulture);
            }
        }
        
        public static string NameAlreadyExists {
            get {
                return ResourceManager.GetString("NameAlreadyExists", resourceCulture);
            }
        }
        
        public static string NameMustBeANumber {
            get {
                return ResourceManager.GetString("NameMustBeANumber", resourceCulture);
            }
        }
        
        public static string NewFiles {
            get {
                return ResourceManager.GetString("NewFiles", resourceCulture);
            }
        }
        
        public static string OhneExBetrieb {
            get {
                return ResourceManager.GetString("OhneExBetrieb", resourceCulture);
            }
        }
        
        public static string PositionProbe {
            get {
                return ResourceManager.GetString("PositionProbe", resourceCulture);
            }
        }
        
        public static string ProbeCommunicationFailed {
            get {
                return ResourceManager.GetString("ProbeCommunicationFailed", resourceCulture);
            }
        }
        
        public static string ProbeCommunicationFailedHeader {
            get {
                return ResourceManager.GetString("ProbeCommunicationFailedHeader", resourceCulture);
            }
        }
        
        public static string ProbeSwitchedOff {
            get {
                return ResourceManager.GetString("ProbeSwitchedOff", resourceCulture);
            }
        }
        
        public static string Proceed {
            get {
                return ResourceManager.GetString("Proceed", resourceCulture);
            }
        }
        
        public static string ReferenzpannungenWeichenAb {
            get {
                return ResourceManager.GetString("ReferenzpannungenWeichenAb", resourceCulture);
            }
        }
        
        public static string ReferenzpannungUnzulaessig {
            get {
                return ResourceManager.GetString("ReferenzpannungUnzulaessig", resourceCulture);
            }
        }
        
        public static string RestartAndCheckLogs {
            get {
                return ResourceManager.GetString("RestartAndCheckLogs", resourceCulture);
            }
        }
        
        public static string RetryProbeCommunication {
            get {
                return ResourceManager.GetString("RetryProbeCommunication", resourceCulture);
            }
        }
        
        public static string SaveFailed {
            get {
                return ResourceManager.GetString("SaveFailed", resourceCulture);
            }
        }
        
        public static string SensorenNichtPassend1 {
            get {
                return ResourceManager.GetString("SensorenNichtPassend1", resourceCulture);
            }
        }
        
        public static string SensorenNichtPassend2 {
            get {
                return ResourceManager.GetString("SensorenNichtPassend2", resourceCulture);
            }
        }
        
        public static string SensorenNichtPassend3 {
            get {
                return ResourceManager.GetString("SensorenNichtPassend3", resourceCulture);
            }
        }
        
        public static string SensorenNichtPassend4 {
            get {
                return ResourceManager.GetString("SensorenNichtPassend4", resourceCulture);
            }
        }
        
        public static string SkippedFiles {
            get {
                return ResourceManager.GetString("SkippedFiles", resourceCulture);
            }
        }
        
        public static string SondeAbgeschaltet {
            get {
                return ResourceManager.GetString("SondeAbgeschaltet", resourceCulture);
            }
        }
        
        public static string SondeEinschalten {
            get {
                return ResourceManager.GetString("SondeEinschalten", resourceCulture);
            }
        }
        
        public static string StartDialog1 {
            get {
                return ResourceManager.GetString("StartDialog1", resourceCulture);
            }
        }
        
        public static string StartDialog2Anschlussvert {
            get {
                return ResourceManager.GetString("StartDialog2Anschlussvert", resourceCulture);
            }
        }
        
        public static string StartDialog2Drehung180 {
            get {
                return ResourceManager.GetString("StartDialog2Drehung180", resourceCulture);
            }
        }
        
        public static string StartDialog2Drehung90 {
            get {
                return ResourceManager.GetString("StartDialog2Drehung90", resourceCulture);
            }
        }
        
        public static string StartDialog2Keiner {
            get {
                return ResourceManager.GetString("StartDialog2Keiner", resourceCulture);
            }
        }
        
        public static string StartDialogHPG {
            get {
                return ResourceManager.GetString("StartDialogHPG", resourceCulture);
            }
        }
        
        public static string StartDialogKAL {
            get {
                return ResourceManager.GetString("StartDialogKAL", resourceCulture);
            }
        }
        
        public static string StartDialogVariableStepMode {
            get {
                return ResourceManager.GetString("StartDialogVariableStepMode", resourceCulture);
            }
        }
        
        public static string StartMeasurement {
            get {
                return ResourceManager.GetString("StartMeasurement", resourceCulture);
            }
        }

        public static string SyncBothMessage {
            get {
                return ResourceManager.GetString("SyncBothMessage", resourceCulture);
            }
        }

        public static string SyncBothTitle {
            get {
                return ResourceManager.GetString("SyncBothTitle", resourceCulture);
            }
        }

        public static string Syncing {
            get {
                return ResourceManager.GetString("Syncing", resourceCulture);
            }
        }

        public static string SyncLocal2Remote {
            get {
                return ResourceManager.GetString("SyncLocal2Remote", resourceCulture);
            }
        }

        public static string SyncMessage {
            get {
                return ResourceManager.GetString("SyncMessage", resourceCulture);
            }
        }

        public static string SyncNote {
            get {
                return ResourceManager.GetString("SyncNote", resourceCulture);
            }
        }

        public static string SyncRemote2Local {
            get {
                return ResourceManager.GetString("SyncRemote2Local", resourceCulture);
            }
        }

        public static string TotalFiles {
            get {
                return ResourceManager.GetString("TotalFiles", resourceCulture);
            }
        }
        
        public static string UpdatedFiles {
            get {
                return ResourceManager.GetString("UpdatedFiles", resourceCulture);
            }
        }
        
        public static string ValBetweenTwoAndTen {
            get {
                return ResourceManager.GetString("ValBetweenTwoAndTen", resourceCulture);
            }
        }
        
        public static string ValDepthGreaterThanStepLength {
            get {
                return ResourceManager.GetString("ValDepthGreaterThanStepLength", resourceCulture);
            }
        }
        
        public static string ValDepthWholeNumberMutliple {
            get {
                return ResourceManager.GetString("ValDepthWholeNumberMutliple", resourceCulture);
            }
        }
        
        public static string ValDiveDepthGreaterThanOne {
            get {
                return ResourceManager.GetString("ValDiveDepthGreaterThanOne", resourceCulture);
            }
        }
        
        public static string ValGreaterEqual50 {
            get {
                return ResourceManager.GetString("ValGreaterEqual50", resourceCulture);
            }
        }
        
        public static string ValGreaterEqualFour {
            get {
                return ResourceManager.GetString("ValGreaterEqualFour", resourceCulture);
            }
        }
        
        public static string ValGreaterEqualMin100 {
            get {
                return ResourceManager.GetString("ValGreaterEqualMin100", resourceCulture);
            }
        }
        
        public static string ValGreaterEqualOne {
            get {
                return ResourceManager.GetString("ValGreaterEqualOne", resourceCulture);
            }
        }
        
        public static string ValGreaterEqualTwo {
            get {
                return ResourceManager.GetString("ValGreaterEqualTwo", resourceCulture);
            }
        }
        
        public static string ValGreaterEqualZero {
            get {
                return ResourceManager.GetString("ValGreaterEqualZero", resourceCulture);
            }
        }
        
        public static string ValGreaterZero {
            get {
                return ResourceManager.GetString("ValGreaterZero", resourceCulture);
            }
        }
        
        public static string ValMinDepthSmallerThanMaxDepth {
            get {
                return ResourceManager.GetString("ValMinDepthSmallerThanMaxDepth", resourceCulture);
            }
        }
        
        public static string ValSmallerEqual1000 {
            get {
                return ResourceManager.GetString("ValSmallerEqual1000", resourceCulture);
            }
        }

        public static string ValSmallerEqual12 {
            get {
                return ResourceManager.GetString("ValSmallerEqual12", resourceCulture);
            }
        }

        public static string ValSmallerEqual255 {
            get {
                return ResourceManager.GetString("ValSmallerEqual255", resourceCulture);
            }
        }

        public static string ValSmallerEqual300 {
            get {
                return ResourceManager.GetString("ValSmallerEqual300", resourceCulture);
            }
        }

        public static string ValSmallerEqualFour {
            get {
                return ResourceManager.GetString("ValSmallerEqualFour", resourceCulture);
            }
        }

        public static string ValSmallerEqualPlus100 {
            get {
                return ResourceManager.GetString("ValSmallerEqualPlus100", resourceCulture);
            }
        }
        
        public static string ValWrongNumberFormat {
            get {
                return ResourceManager.GetString("ValWrongNumberFormat", resourceCulture);
            }
        }
        
        public static string VertTunnelLoeschen {
            get {
                return ResourceManager.GetString("VertTunnelLoeschen", resourceCulture);
            }
        }
        
        public static string WaitingT4 {
            get {
                return ResourceManager.GetString("WaitingT4", resourceCulture);
            }
        }
        
        public static string ZweiteMessdurchgang {
            get {
                return ResourceManager.GetString("ZweiteMessdurchgang", resourceCulture);
            }
        }

        public static string ZweiteMessungDialogAnschlussvert {
            get {
                return ResourceManager.GetString("ZweiteMessungDialogAnschlussvert", resourceCulture);
            }
        }
        
        public static string ZweiteMessungDialogDrehung180 {
            get {
                return ResourceManager.GetString("ZweiteMessungDialogDrehung180", resourceCulture);
            }
        }
        
        public static string ZweiteMessungDialogDrehung90 {
            get {
                return ResourceManager.GetString("ZweiteMessungDialogDrehung90", resourceCulture);
            }
        }
        
        public static string ZweiteMessungDialogKeiner1 {
            get {
                return ResourceManager.GetString("ZweiteMessungDialogKeiner1", resourceCulture);
            }
        }
        
        public static string ZweiteMessungDialogKeiner2 {
            get {
                return ResourceManager.GetString("ZweiteMessungDialogKeiner2", resourceCulture);
            }
        }
    }
}
