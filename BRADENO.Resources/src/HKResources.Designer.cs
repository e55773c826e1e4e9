namespace BRADENO.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class HKResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal HKResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BRADENO.Resources.HKResources", typeof(HKResources).Assembly);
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

        public static string ExportOPCUAActivateSessionFailed {
            get {
                return ResourceManager.GetString("ExportOPCUAActivateSessionFailed", resourceCulture);
            }
        }

        public static string ExportOPCUAConnectFailed {
            get {
                return ResourceManager.GetString("ExportOPCUAConnectFailed", resourceCulture);
            }
        }

        public static string ExportOPCUACreateSessionFailed {
            get {
                return ResourceManager.GetString("ExportOPCUACreateSessionFailed", resourceCulture);
            }
        }

        public static string ExportOPCUAEndpointSyntaxError {
            get {
                return ResourceManager.GetString("ExportOPCUAEndpointSyntaxError", resourceCulture);
            }
        }

        public static string ExportOPCUAException {
            get {
                return ResourceManager.GetString("ExportOPCUAException", resourceCulture);
            }
        }

        public static string ExportOPCUAFindServersFailed {
            get {
                return ResourceManager.GetString("ExportOPCUAFindServersFailed", resourceCulture);
            }
        }

        public static string ExportOPCUAFinished {
            get {
                return ResourceManager.GetString("ExportOPCUAFinished", resourceCulture);
            }
        }

        public static string ExportOPCUAGetEndpoints {
            get {
                return ResourceManager.GetString("ExportOPCUAGetEndpoints", resourceCulture);
            }
        }

        public static string ExportOPCUANoEndpointFound {
            get {
                return ResourceManager.GetString("ExportOPCUANoEndpointFound", resourceCulture);
            }
        }

        public static string ExportOPCUASecureChannelFailed {
            get {
                return ResourceManager.GetString("ExportOPCUASecureChannelFailed", resourceCulture);
            }
        }

        public static string ExportOPCUAWriteError {
            get {
                return ResourceManager.GetString("ExportOPCUAWriteError", resourceCulture);
            }
        }

        public static string ExportOPCUAWriteFailed {
            get {
                return ResourceManager.GetString("ExportOPCUAWriteFailed", resourceCulture);
            }
        }
    }
}
