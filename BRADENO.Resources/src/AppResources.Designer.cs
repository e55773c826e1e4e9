namespace BRADENO.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BRADENO.Resources.AppResources", typeof(AppResources).Assembly);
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

        public static string Calibration {
            get {
                return ResourceManager.GetString("Calibration", resourceCulture);
            }
        }

        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        public static string Canceled {
            get {
                return ResourceManager.GetString("Canceled", resourceCulture);
            }
        }

        public static string Companies {
            get {
                return ResourceManager.GetString("Companies", resourceCulture);
            }
        }

        public static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }

        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }

        public static string DiffererentNames {
            get {
                return ResourceManager.GetString("DiffererentNames", resourceCulture);
            }
        }

        public static string EditCompany {
            get {
                return ResourceManager.GetString("EditCompany", resourceCulture);
            }
        }

        public static string EditDoubleMSeries {
            get {
                return ResourceManager.GetString("EditDoubleMSeries", resourceCulture);
            }
        }

        public static string EditMeasurement {
            get {
                return ResourceManager.GetString("EditMeasurement", resourceCulture);
            }
        }

        public static string EditMeasuringPoint {
            get {
                return ResourceManager.GetString("EditMeasuringPoint", resourceCulture);
            }
        }

        public static string EditProject {
            get {
                return ResourceManager.GetString("EditProject", resourceCulture);
            }
        }

        public static string EditVerticalTunnel {
            get {
                return ResourceManager.GetString("EditVerticalTunnel", resourceCulture);
            }
        }

        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }

        public static string ErrorShort {
            get {
                return ResourceManager.GetString("ErrorShort", resourceCulture);
            }
        }

        public static string ExportFailed {
            get {
                return ResourceManager.GetString("ExportFailed", resourceCulture);
            }
        }

        public static string ExportFinished {
            get {
                return ResourceManager.GetString("ExportFinished", resourceCulture);
            }
        }

        public static string Failed {
            get {
                return ResourceManager.GetString("Failed", resourceCulture);
            }
        }

        public static string ImportFinished {
            get {
                return ResourceManager.GetString("ImportFinished", resourceCulture);
            }
        }

        public static string ImportFinishedWithErrors {
            get {
                return ResourceManager.GetString("ImportFinishedWithErrors", resourceCulture);
            }
        }

        public static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }

        public static string LoadCompanyCollectionError {
            get {
                return ResourceManager.GetString("LoadCompanyCollectionError", resourceCulture);
            }
        }

        public static string LoadMLevelCollectionError {
            get {
                return ResourceManager.GetString("LoadMLevelCollectionError", resourceCulture);
            }
        }

        public static string LoadMSeriesCollectionError {
            get {
                return ResourceManager.GetString("LoadMSeriesCollectionError", resourceCulture);
            }
        }

        public static string LoadProjectCollectionError {
            get {
                return ResourceManager.GetString("LoadProjectCollectionError", resourceCulture);
            }
        }

        public static string MaximumDepth {
            get {
                return ResourceManager.GetString("MaximumDepth", resourceCulture);
            }
        }

        public static string MeasureNow {
            get {
                return ResourceManager.GetString("MeasureNow", resourceCulture);
            }
        }

        public static string Measurement {
            get {
                return ResourceManager.GetString("Measurement", resourceCulture);
            }
        }

        public static string MeasurementFinished {
            get {
                return ResourceManager.GetString("MeasurementFinished", resourceCulture);
            }
        }

        public static string Measurements {
            get {
                return ResourceManager.GetString("Measurements", resourceCulture);
            }
        }

        public static string MeasuringPoints {
            get {
                return ResourceManager.GetString("MeasuringPoints", resourceCulture);
            }
        }

        public static string Messwerttabelle {
            get {
                return ResourceManager.GetString("Messwerttabelle", resourceCulture);
            }
        }

        public static string MotorMeasurementError {
            get {
                return ResourceManager.GetString("MotorMeasurementError", resourceCulture);
            }
        }

        public static string MotorMovingBackCanceled {
            get {
                return ResourceManager.GetString("MotorMovingBackCanceled", resourceCulture);
            }
        }

        public static string MotorMovingToDepthCanceled {
            get {
                return ResourceManager.GetString("MotorMovingToDepthCanceled", resourceCulture);
            }
        }

        public static string MotorStartMovingBackError {
            get {
                return ResourceManager.GetString("MotorStartMovingBackError", resourceCulture);
            }
        }

        public static string MotorStartMovingToDepthError {
            get {
                return ResourceManager.GetString("MotorStartMovingToDepthError", resourceCulture);
            }
        }

        public static string MotorStatusCurrent {
            get {
                return ResourceManager.GetString("MotorStatusCurrent", resourceCulture);
            }
        }

        public static string MotorStatusEmergency {
            get {
                return ResourceManager.GetString("MotorStatusEmergency", resourceCulture);
            }
        }

        public static string MotorStatusMotorStopBrakeApplied {
            get {
                return ResourceManager.GetString("MotorStatusMotorStopBrakeApplied", resourceCulture);
            }
        }

        public static string MotorStatusMotorStopBrakeAppliedSoon {
            get {
                return ResourceManager.GetString("MotorStatusMotorStopBrakeAppliedSoon", resourceCulture);
            }
        }

        public static string MotorStatusMotorUnwind {
            get {
                return ResourceManager.GetString("MotorStatusMotorUnwind", resourceCulture);
            }
        }

        public static string MotorStatusMotorWind {
            get {
                return ResourceManager.GetString("MotorStatusMotorWind", resourceCulture);
            }
        }

        public static string MotorStatusTemperatureDriver {
            get {
                return ResourceManager.GetString("MotorStatusTemperatureDriver", resourceCulture);
            }
        }

        public static string MotorStatusTemperatureMotor {
            get {
                return ResourceManager.GetString("MotorStatusTemperatureMotor", resourceCulture);
            }
        }

        public static string MultipleDevicesFound {
            get {
                return ResourceManager.GetString("MultipleDevicesFound", resourceCulture);
            }
        }

        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }

        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }

        public static string NoDeviceFound {
            get {
                return ResourceManager.GetString("NoDeviceFound", resourceCulture);
            }
        }

        public static string NotSpecified {
            get {
                return ResourceManager.GetString("NotSpecified", resourceCulture);
            }
        }

        public static string NotSupported {
            get {
                return ResourceManager.GetString("NotSupported", resourceCulture);
            }
        }

        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }

        public static string OneDeviceFound {
            get {
                return ResourceManager.GetString("OneDeviceFound", resourceCulture);
            }
        }

        public static string ProbeCouldNotInitialize {
            get {
                return ResourceManager.GetString("ProbeCouldNotInitialize", resourceCulture);
            }
        }

        public static string ProgramLanguageEnglish {
            get {
                return ResourceManager.GetString("ProgramLanguageEnglish", resourceCulture);
            }
        }

        public static string ProgramLanguageGerman {
            get {
                return ResourceManager.GetString("ProgramLanguageGerman", resourceCulture);
            }
        }

        public static string Projects {
            get {
                return ResourceManager.GetString("Projects", resourceCulture);
            }
        }

        public static string Properties {
            get {
                return ResourceManager.GetString("Properties", resourceCulture);
            }
        }

        public static string ReadoutFailed {
            get {
                return ResourceManager.GetString("ReadoutFailed", resourceCulture);
            }
        }

        public static string Responsible {
            get {
                return ResourceManager.GetString("Responsible", resourceCulture);
            }
        }

        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }

        public static string SetZero {
            get {
                return ResourceManager.GetString("SetZero", resourceCulture);
            }
        }

        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }

        public static string StartMeasurement {
            get {
                return ResourceManager.GetString("StartMeasurement", resourceCulture);
            }
        }

        public static string Stop {
            get {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }

        public static string SyncingData {
            get {
                return ResourceManager.GetString("SyncingData", resourceCulture);
            }
        }

        public static string SyncingProjects {
            get {
                return ResourceManager.GetString("SyncingProjects", resourceCulture);
            }
        }

        public static string T4ConfirmCalibration {
            get {
                return ResourceManager.GetString("T4ConfirmCalibration", resourceCulture);
            }
        }

        public static string T4EnterDepth1 {
            get {
                return ResourceManager.GetString("T4EnterDepth1", resourceCulture);
            }
        }

        public static string T4EnterDepth2 {
            get {
                return ResourceManager.GetString("T4EnterDepth2", resourceCulture);
            }
        }

        public static string TableMeasuredValues {
            get {
                return ResourceManager.GetString("TableMeasuredValues", resourceCulture);
            }
        }

        public static string Timeout2 {
            get {
                return ResourceManager.GetString("Timeout2", resourceCulture);
            }
        }

        public static string UseSystemLanguage {
            get {
                return ResourceManager.GetString("UseSystemLanguage", resourceCulture);
            }
        }

        public static string ValueSurveillanceCheckingValues {
            get {
                return ResourceManager.GetString("ValueSurveillanceCheckingValues", resourceCulture);
            }
        }

        public static string VariableStepLengthNotAllowed {
            get {
                return ResourceManager.GetString("VariableStepLengthNotAllowed", resourceCulture);
            }
        }

        public static string VerticalTunnels {
            get {
                return ResourceManager.GetString("VerticalTunnels", resourceCulture);
            }
        }

        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }

        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
