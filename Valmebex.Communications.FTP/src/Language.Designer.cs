namespace Valmebex.Communications.FTP {
    using System.Diagnostics;
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Language {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Language() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valmebex.Communications.FTP.Language", typeof(Language).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string srConnectedToServer {
            get { 
                return ResourceManager.GetString("srConnectedToServer", resourceCulture);
            }
        }
        
        internal static string srDoesntConformToFTP {
            get { 
                return ResourceManager.GetString("srDoesntConformToFTP", resourceCulture);
            }
        }
        
        internal static string srErrorOccuredOnAutoDownload {
            get { 
                return ResourceManager.GetString("srErrorOccuredOnAutoDownload", resourceCulture);
            }
        }
        
        internal static string srFailedToConnect {
            get { 
                return ResourceManager.GetString("srFailedToConnect", resourceCulture);
            }
        }
        
        internal static string srFailedToDelete {
            get { 
                return ResourceManager.GetString("srFailedToDelete", resourceCulture);
            }
        }
        
        internal static string srFailedToDownload {
            get { 
                return ResourceManager.GetString("srFailedToDownload", resourceCulture);
            }
        }
        
        internal static string srFailedToList {
            get { 
                return ResourceManager.GetString("srFailedToList", resourceCulture);
            }
        }
        
        internal static string srFailedToMove {
            get { 
                return ResourceManager.GetString("srFailedToMove", resourceCulture);
            }
        }
        
        internal static string srFailedToRetrieve {
            get { 
                return ResourceManager.GetString("srFailedToRetrieve", resourceCulture);
            }
        }
        
        internal static string srInconsistentRange {
            get { 
                return ResourceManager.GetString("srInconsistentRange", resourceCulture);
            }
        }
        
        internal static string srNewMessage {
            get { 
                return ResourceManager.GetString("srNewMessage", resourceCulture);
            }
        }
        
        internal static string srStartCheckingServer {
            get { 
                return ResourceManager.GetString("srStartCheckingServer", resourceCulture);
            }
        }
        
        internal static string srStartShutdown {
            get { 
                return ResourceManager.GetString("srStartShutdown", resourceCulture);
            }
        }
        
        internal static string srUploadFailed {
            get { 
                return ResourceManager.GetString("srUploadFailed", resourceCulture);
            }
        }
        
        internal static string srUploadSuccessful {
            get { 
                return ResourceManager.GetString("srUploadSuccessful", resourceCulture);
            }
        }
    }
}
