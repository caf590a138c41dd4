namespace Torritix.UUE.PresenceDetectionPlugin.UI.WakeOnApproach.Languages {
    using System.Globalization;
    
    
    /// <summary>
    /// Defines a strongly typed resource class for retrieving localized strings defined in Resources.resx file.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Creates a new instance of the Resources class.
        /// </summary>
        internal Resources() {
        }
        
        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Torritix.UUE.PresenceDetectionPlugin.UI.WakeOnApproach.Languages.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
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
        /// Looks up a localized string similar to {PREFERRED_USER_NAME}, set up facial recognition.
        /// </summary>
        public static string A11y_Setup_Facial_Recognition_Hyperlink {
            get {
                return ResourceManager.GetString("A11y_Setup_Facial_Recognition_Hyperlink", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Turn on Wake on Approach.
        /// </summary>
        public static string A11y_Wake_On_Approach_Toggle {
            get {
                return ResourceManager.GetString("A11y_Wake_On_Approach_Toggle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Set up facial recognition.
        /// </summary>
        public static string ProximitySensor_SetupFacialRecognition_Link {
            get {
                return ResourceManager.GetString("ProximitySensor_SetupFacialRecognition_Link", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to {PREFERRED_USER_NAME}, Please Setup Windows Hello Facial Recognition to turn on Wake on Approach.
        /// </summary>
        public static string ProximitySensor_WakeOnApproach_Description {
            get {
                return ResourceManager.GetString("ProximitySensor_WakeOnApproach_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to WAKE ON APPROACH.
        /// </summary>
        public static string ProximitySensor_WakeOnApproach_Title {
            get {
                return ResourceManager.GetString("ProximitySensor_WakeOnApproach_Title", resourceCulture);
            }
        }
    }
}
