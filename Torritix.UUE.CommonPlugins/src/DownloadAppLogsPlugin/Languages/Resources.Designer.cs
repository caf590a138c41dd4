namespace Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Languages {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Languages.Resources", typeof(Resources).Assembly);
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
        
        public static string Download_InProgress_Description {
            get {
                return ResourceManager.GetString("Download_InProgress_Description", resourceCulture);
            }
        }
        
        public static string Download_Log_Description {
            get {
                return ResourceManager.GetString("Download_Log_Description", resourceCulture);
            }
        }
        
        public static string Download_Log_File_Type {
            get {
                return ResourceManager.GetString("Download_Log_File_Type", resourceCulture);
            }
        }
        
        public static string Download_Log_Window_Title {
            get {
                return ResourceManager.GetString("Download_Log_Window_Title", resourceCulture);
            }
        }
        
        public static string NoDiskSpaceError {
            get {
                return ResourceManager.GetString("NoDiskSpaceError", resourceCulture);
            }
        }
        
        public static string UnknownError {
            get {
                return ResourceManager.GetString("UnknownError", resourceCulture);
            }
        }
    }
}
