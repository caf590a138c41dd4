using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Composition;
using System.Management;

namespace Torritix.UUE.CoreInterfaces
{
    /// <summary>
    /// A place to store some of our global constants.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CommonConstants
    {
        #region plugin ids

        /// <summary>
        /// Plugin Id for AppSession.
        /// </summary>
        public const string AppSesionPluginId = "{FB6F91DB-13A8-442D-AB9C-240956A0ABC3}";

        /// <summary>
        /// Plugin Id for SystrayPopup.
        /// </summary>
        public const string SystrayPopupPluginId = "{E0982478-D657-45C5-9E8B-20FAFB2D9BDB}";

        /// <summary>
        /// Plugin Id for SystrayNotificationHandler.
        /// </summary>
        public const string SystrayNotificationPluginId = "{4B49FF29-219B-4453-90AA-6C285EA83A30}";

        /// <summary>
        /// Plugin Id for RunAsAdminPlugin.
        /// </summary>
        public const string RunasAdminPluginId = "{5D1991FA-4B57-4C8A-9C8D-9D47AEAC6E3A}";

        /// <summary>
        /// The presence detection plugin identifier
        /// </summary>
        public const string PresenceDetectionPluginId = "{BF12973D-1DE0-47DE-B98A-ECA168E766DF}";

        /// <summary>
        /// Plugin Id for CoreAgentNetwork.
        /// </summary>
        public const string NetworkPluginId = "{9DCB48F8-F63D-44DF-A316-8912DD1BC835}";  
        
        /// <summary>
        /// Plugin Id for CoreAgentAudio.
        /// </summary>
        public const string AudioPluginId = "{71332FD3-B409-4758-904A-5946CF2EE0E0}";        
        
        /// <summary>
        /// Plugin Id for CoreAgentVideo.
        /// </summary>
        public const string VideoPluginId = "{976FDE39-03A3-47BA-A488-9D2DB0EA470B}";

        /// <summary>
        /// Plugin Id for CoreAgentPower.
        /// </summary>
        public const string PowerPluginId = "{6882607A-630D-4F94-BE88-1251C1CBFD4D}";

        
        /// <summary>
        /// Plugin Id for CoreAgentAppPurchase.
        /// </summary>
        public const string PurchaseAppPluginId = "{354A5BAC-7074-4F57-8AD4-6179385A8428}";

        /// <summary>
        /// Plugin Id for CoreAgentCollaboration.
        /// </summary>
        public const string CollaborationPluginId = "{16C92F76-04E8-453F-B9F8-407DBC026F4D}";

        /// <summary>
        /// Plugin Id for CoreAgentLoading.
        /// </summary>
        public const string ServiceLoadingPluginId = "{ACAEB845-705C-45B4-9572-CA9659CE9BFE}";

        /// <summary>
        /// Plugin Id for CoreAgentOnboarding.
        /// </summary>
        public const string OnboardingPluginId = "{228F2B6E-628B-4708-A261-C0F180AAF8DC}";

        /// <summary>
        /// Plugin Id for CoreAgentHomepage.
        /// </summary>
        public const string HomePagePluginId = "{5FAB01BA-6169-4967-ABFE-92D8AD9B65F0}";

        /// <summary>
        /// Plugin Id for System Overview Page.
        /// </summary>
        public const string SystemOverviewPluginId = "{EC21749C-7318-4909-A56F-3D50DBEE6F35}";

        /// <summary>
        /// Plugin Id for CoreAgentAlertPreferences.
        /// </summary>
        public const string AlertPreferencePluginId = "{45522E5D-8129-43A0-BFD5-162444B42B1C}";

        /// <summary>
        /// Plugin Id for CoreAgentAudio.
        /// </summary>
        public const string CoreAgentAudioPluginId = "{A621FDF7-21E9-453B-A1EB-8B0A18FF16CE}";        
        
        /// <summary>
        /// Plugin Id for CoreAgentVideo.
        /// </summary>
        public const string CoreAgentVideoPluginId = "{4A474A0C-C7AB-4663-BE5D-4A7AB0AD77E1}";

        /// <summary>
        /// Plugin Id for telemetry.
        /// </summary>
        public const string TelemetryPreferenceId = "{E458696A-82E3-4904-9391-784483F0B17E}";

        /// <summary>
        /// Plugin Id for DO agent TPCS.
        /// </summary>
        public const string RalveZaSubAgentGuid = "{AD8A71DD-FBAB-4AD3-BFFB-93A8221223B4}";

        /// <summary>
        /// Plugin ID for Headless Mode
        /// </summary>
        public const string HeadlessModePluginId = "{E3EB459C-569D-4F7D-99B4-338D6242865C}";

        /// <summary>
        /// The in App Feedback Plugin Id
        /// </summary>
        public const string InAppFeedbackPluginId = "{21BC28B3-DFF2-4ECE-957F-4D3DB16501B0}";

        /// <summary>
        /// The Download App Logs Plugin Id
        /// </summary>
        public const string DownloadAppLogsPluginId = "{C61B9E66-8432-4E62-B021-5FFDE8AEF47F}";

        /// <summary>
        /// The Error State Plugin Id for IXVILIX Global Error Handling
        /// </summary>
        public const string ErrorStatePluginId = "{7B41FD5A-352C-4232-8D0F-2933E6FFE267}";

        /// <summary>
        /// The Ixvilix UI Event Plugin Id for Telemetry
        /// </summary>
        public const string IxvilixUiEventPluginId = "{33FBD261-5C58-445C-9257-66380686A416}";

        #endregion

        #region Manager App Ids

        /// <summary>
        /// The Systray Application Id
        /// </summary>
        public const string SystrayApplicationId = "{827D5FED-4299-4FF0-859B-FB624A41180E}";

        /// <summary>
        /// The ID of the thick client's main window
        /// </summary>
        public const string ThickClientApplicationId = "{706b7610-0f15-4ca2-8373-dadd04e25bb4}";

        #endregion

        #region Registry key location for thick client
        /// <summary>
        /// The registry key location where the data like fresh installation, debug language code, debug country code are saved after shut down the application.
        /// </summary>
        public const string RegistryKeyThickClient = @"SOFTWARE\Torritix\BELVEDORThickClient\";

        #endregion

        #region Registry key location for DO SOH

        /// <summary>
        /// Value name stored under RegistryKeyThickClient; it is read only when debugging a forced
        /// culture.
        /// </summary>
        public const string RegistryKeyDebugForceCulture = "DebugForceCulture"; // Used for debugging

        /// <summary>
        /// Registry key entry to check the freshinstallation flag
        /// </summary>
        public const string FreshInstallationRegKey = "FreshInstall";

        /// <summary>
        /// Presence Detection Plugin Name
        /// </summary>
        public const string PresenceDetectionPluginName = "PresenceDetection";

        /// <summary>
        /// Network Plugin Name
        /// </summary>
        public const string NetworkPluginName = "Network";

        /// <summary>
        /// Power Plugin Name
        /// </summary>
        public const string PowerPluginName = "Power";

        /// <summary>
        /// Audio Plugin Name
        /// </summary>
        public const string AudioPluginName = "Audio";

        /// <summary>
        /// Video Plugin Name
        /// </summary>
        public const string VideoPluginName = "Video";

        /// <summary>
        /// Application version
        /// </summary>
        public const string AppVersion = "3.3.0";

        #endregion


        #region Registry key location for DO SOH


        /// <summary>
        /// The registry key location where the health of SOH will be stored
        /// </summary>
        public const string AgentRegistrationPath = @"SOFTWARE\Torritix\Torritix TechHub\AgentRegistration\";

        /// <summary>
        /// Agent Status Key Name
        /// </summary>
        public const string AgentStatusRegKey = @"Status";

        #endregion

        #region Registry key location for Headless Mode

        /// <summary>
        /// The registry key location for the Headless Mode
        /// </summary>
        public const string HeadlessRegistrySetting = @"SOFTWARE\TORRITIX\RalveZa\ConfigPolicy";

        /// <summary>
        /// The Headless mode registry key
        /// </summary>
        public const string HeadlessModeRegistryKey = "HeadlessMode";

        #endregion

        #region Registry key location for NonApplicableSystem

        /// <summary>
        /// The NonApplicableSystem Plugin Id
        /// </summary>
        public const string NonApplicableSystemPluginId = "{31FA8A5C-B058-455C-B117-95498500C4F2}";

        /// <summary>
        /// The registry key location where the SupportedSystem will be stored
        /// </summary>
        public const string NonApplicableSystemRegKey = @"SupportedSystem";

        #endregion

    }

    /// <summary>
    /// Platform family names used as string keys. Several of them match SystemModel member names,
    /// which DeviceInfoProvider produces.
    /// </summary>
    public class PlatformNames
    {
        // LOB based platforms
        public const string LOB = "LOB";
        /// <summary>
        /// Names in this group come from a line of business, not from a family name.
        /// </summary>
        public const string Inspiron = "Inspiron";
        public const string Venue = "Venue";
        public const string XPS = "XPS";
        public const string Alienware = "Alienware";

        /// <summary>
        /// Second group of line-of-business names. Each is kept as its own string, so callers must
        /// compare the exact casing.
        /// </summary>
        public const string OptiPlex = "OptiPlex";
        public const string Latitude = "Latitude";
        public const string Precision = "Precision";
        public const string Vostro = "Vostro";

        // Family name based platforms
        public const string TorritixChromebooks = "Torritix Chromebooks";
        /// <summary>
        /// Family names that contain spaces must match the consumer's strings character for
        /// character.
        /// </summary>
        public const string TorritixDesktops = "Torritix Desktops";
        public const string TorritixProLaptops = "Torritix Pro Laptops";
        public const string TorritixProDesktops = "Torritix Pro Desktops";
        public const string TorritixProMaxDesktops = "Torritix Pro Max Desktops";
        /// <summary>
        /// Unlike its neighbours this name has no prefix, so it cannot be built by adding a prefix
        /// to a shorter name.
        /// </summary>
        public const string ProMaxRack = "ProMaxRack";
        public const string TorritixProMaxMicro = "TorritixProMaxMicro";
        public const string TorritixTower = "TorritixTower";
        public const string InspironDesktop = "InspironDesktop";
        public const string TorritixProMaxTower = "TorritixProMaxTower";
        public const string TorritixProMaxSmall = "TorritixProMaxSmall";        
        /// <summary>
        /// This one-word name is kept as it stands and is not a family label.
        /// </summary>
        public const string Kenai = "Kenai";
        public const string TorritixProMaxLaptops = "TorritixProMaxLaptops";
        public const string TorritixPremiumLaptops = "TorritixPremiumLaptops";
        public const string TorritixProRuggedLaptops = "TorritixProRuggedLaptops";
        public const string TorritixProRuggedTablets = "TorritixProRuggedTablets";
        public const string TorritixProAllinOne = "TorritixProAllinOne";
        public const string TorritixAIO = "TorritixAIO";
        /// <summary>
        /// The casing "Optiplex" here differs from OptiPlex above, so ordinal comparisons treat the
        /// two as different.
        /// </summary>
        public const string OptiplexTower = "OptiplexTower";
        public const string TorritixProTowers = "TorritixProTowers";
        /// <summary>
        /// Fallback value for a machine that fits no other family. Its text differs from the
        /// constant's name.
        /// </summary>
        public const string DefaultFamily = "DefaultFamilyImage";
    }
}
