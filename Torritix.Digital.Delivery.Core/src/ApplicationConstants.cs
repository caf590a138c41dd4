using System;

namespace Torritix.Digital.Delivery.Core
{
   /// <summary>
   /// Shared names, plugin IDs, registry paths and flag names used by the agent, its plugins and
   /// the companion-app launchers. Many of these strings end up in registry keys, so renaming one
   /// orphans whatever was stored under the old name.
   /// </summary>
   public class ApplicationConstants
    {
        public const string ApplicationName = "Torritix Optimizer";
        public const string PublisherCompany = "Torritix Inc";
        public const string PublisherWebsite = "https://publisher.example";
        public const string PublisherSupport = "Contact Torritix Digital Delivery Team.";
        public const string PublisherName = "Torritix Digital Delivery Team";



        public class SysTrayPluginConstants
        {
            /// <summary>
            /// The spelling "Ditital" is part of the key name that has already been generated, so
            /// it must stay exactly as written.
            /// </summary>
            public const string PluginName = "Torritix.Ditital.Delivery.CustomPopupPlugin"; // This name is used to generate reg key for DCF. So please do not change. 
            public const string PluginVersion = "1.0.0";

            public const string PluginId = "{22CE9B97-5EFF-4BA1-9FE4-94B0C739D979}";
            public const string PluginDescription = "Torritix Digital Delivery Systray Plugin";
            public const string PluginLogId = "D3Tray";

            public const string Action = "Action";
            public const string ActionSnooze = "Snooze";
            /// <summary>
            /// Snooze length in minutes: 1440 = 24 * 60, one day.
            /// </summary>
            public const int DeltaInMinutes = 1440; //Minutes in a day, for snooze  
            public const string ActionInstall = "Install";

            public const string SnoozeSelection = "SnoozeSelection";

        }

        public class AppManagementConsolePluginConstants
        {
            public const string PluginId = "{354A5BAC-7074-4F57-8AD4-6179385A8428}";

            /// <summary>
            /// Two IDs are kept because the 3.x and 4.x generations of the app are detected and
            /// launched separately.
            /// </summary>
            public const string SupportAssistID3x = "5C04CB7F-8AF0-4214-9F00-7AFB98C5A0FB";
            public const string SupportAssistID4x = "321C47CA-F228-4392-93F8-86B5412753FB";

            public const string AlexaID = "719EE77A-8CAA-4256-8378-76F9E4E6B9A5";

            public const string SmartbyteID = "42703B3E-ECB0-43D7-97D2-9911B93F2034";
            public const string KillerID = "0A60770C-2101-47DC-8A24-49D20FF244CE";

            public const string DDMID = "7339D474-9688-459A-B6ED-A089601E8616";
            public const string DPeMID = "5572E4D9-6A3C-4D18-9119-E6E4ABE439F6";


            /// <summary>
            /// The trailing GUID has to match PluginId above; the two are separate literals and
            /// must be changed together.
            /// </summary>
            public const string ApplicationsPluginRegKeyName = @"SOFTWARE\Torritix\SytaNix\Console\ConsolePlugins\{354A5BAC-7074-4F57-8AD4-6179385A8428}";

            public const string Dev_ForceInstallDetectionOff = "Dev_ForceInstallDetectionOff";
            public const string Dev_SupportAssist4xWebUIServerEnv = "Dev_SupportAssist4xWebUIServerEnv";
            public const string Dev_SupportAssist3xVs4xForceVersion = "Dev_SupportAssist3xVs4xForceVersion";

            /// <summary>
            /// DORegKeyName and D3RegKeyName are HKLM subkey paths; the D3 flag value names below
            /// are read from D3RegKeyName.
            /// </summary>
            public const string DORegKeyName = @"SOFTWARE\Torritix\RalveZa";
            public const string D3RegKeyName = @"SOFTWARE\Torritix\Torritix Digital Delivery";

            /// <summary>
            /// Value names for the boolean flags that EntitlementHelper.FetchEntitlementStatus
            /// reads. They are the contract with the writer of those flags, so renaming one makes
            /// readers fall back to false.
            /// </summary>
            public const string D3HasEntitlements = "HasEntitlements";
            public const string D3HasEntitlementsToShow = "HasEntitlementsToShow";
            public const string D3HasEntitlementsToTakeAction = "HasEntitlementsToTakeAction";
            public const string D3EntitlementCheckComplete = "EntitlementCheckComplete";
            public const string D3SWAGuidanceCheckComplete = "SWAGuidanceCheckComplete";

            public const string InstallableSoftwareListCollapsedKey = "UI_InstallableSoftwareListCollapsed";
            public const string ShowNonInstallableSoftwareCollapsedKey = "UI_ShowNonInstallableSoftwareCollapsed";

            public const string PluginName = "BELVEDOR Applications Plugin"; // This name is used to generate reg key for DCF. So please do not change. 
            public const string PluginVersion = "1.0"; // This name is used to generate reg key for DCF. So please do not change. 

            public const string SupportAssistUwpLaunchCommand = "torritix-supportassist://";
            public const string AlexaUwpLaunchCommand = "alexa://";
            public const string KillerUwpLaunchCommand = "killercontrolcenter://";
            public const string SmartbyteUwpLaunchCommand = "torritix-smartbyte://";

            /// <summary>
            /// Only the stable prefix of the package identity is stored, so matching has to be done
            /// by prefix rather than by equality.
            /// </summary>
            public const string SupportAssistPackageIdRoot = "TorritixInc.TorritixSupportAssistforPCs"; // root part of package id (no GUID)
            public const string AlexaUwpPackageIdRoot = "57540AMZNMobileLLC.AmazonAlexa"; // root part of package id (no GUID)
            public const string KillerUwpPackageIdRoot = "RivetNetworks.KillerControlCenter"; // root part of package id (no GUID)
            public const string SmartbyteUwpPackageIdRoot = "RivetNetworks.SmartByte"; // root part of package id (no GUID)

            public const string TorritixCompanyName = "Torritix Inc"; // This name is used to open pre-install
            public const string SupportText = "Contact D3 Team";
            public const string LogSubSystemName = "AppsPlugin";

            public const string Torritix_Display_Manager_Exe_Name = "DDM.exe";
            public const string Torritix_Display_Manager_CommandLine = "/DisplayModel S";

            public const string Torritix_Peripheral_Manager_Exe_Name = "DPM.exe";
            public const string DPeMInstallUrl = "https://www.publisher.example/support/dpem";
            public const string DDMInstallUrl = "https://www.publisher.example/support/ddm";
            /// <summary>
            /// The trailing backslash is part of these two paths, unlike the other key paths in
            /// this class; keep it in mind when joining them with a subkey.
            /// </summary>
            public const string DDMKeyName = @"SOFTWARE\Torritix\Torritix Display Manager\";
            public const string DPeMKeyName = @"SOFTWARE\Torritix\Torritix Peripheral Manager\";
            public const string InstallPath = "InstallPath";

            /// <summary>
            /// Pinned root certificate hash and expected leaf subject for the DPM executable. Both
            /// must change together if its signer changes.
            /// </summary>
            public const string DPeMRootCertHash = "5a889647220e54d6bd8a16817224520bb5c78e58984bd570506388b9de0f075f";
            public const string DPeMLeafSubjectName = "IndiLogic LLC";

            /// <summary>
            /// Pinned root certificate hash and expected leaf subject for the DDM executable, kept
            /// as a pair like the DPM values above.
            /// </summary>
            public const string DDMRootCertHash = "40421166d1eeae9674d5a6abb0d5e6a16aa9764feb7131a152106356b4e5ca9f";
            public const string DDMLeafSubjectName = "Qisda Corporation";

            /// <summary>
            /// The release UI is served on the local machine over plain http on port 5700; the Dev
            /// value replaces it only in the development environment.
            /// </summary>
            public const string SupportAssist4xWebUI_Release = "http://localhost:5700/app/index.html";
            public const string SupportAssist4xWebUI_Dev = "https://supportassist-pilot.publisher.example";
            public const string SupportAssist4xRegKey = @"SOFTWARE\Torritix\SupportAssistAgent";
            public const string SupportAssist4xRegKeyVersionValueName = "Version";

            /// <summary>
            /// Version compared against the SupportAssist4xRegKey "Version" value to tell 3.x
            /// installs from 4.x installs.
            /// </summary>
            public const string SupportAssist4xVersion = "4.0.0.0";

            public const string ActivePluginNameSpace = "Torritix.Digital.Delivery.ThickClient.Plugin.Views"; // This name is used to generate reg key for DCF. So please do not change. 

            public const string TargetPluginNameSpace = "BELVEDOR.ThickClient.HomepagePlugin"; // This name is used to generate reg key for DCF. So please do not change. 

        }

        public class DeliveryConsolePluginConstants
        {

            public const string D3EntitlementViewPluginId = "{A3262AF0-CB24-40D9-BEED-8251360A2B17}"; //This needs to be Unique for every plugin. Do not change it once Delivered.
            public const string D3EntitlementViewPluginName = "Torritix Digital Delivery Entitlement View Plugin"; // This name is used to generate reg key for DCF. So please do not change. 
            public const string D3EntitlementViewPluginVersion = "1.0";
            public const string D3EntitlementViewPluginDescription = "Torritix Digital Delivery Entitlement View Plugin";
            public const string D3EntitlementViewPluginLogId = "D3EntlV";

            public const string D3GuidanceViewPluginId = "{9CC656DB-041B-422B-8553-E075E01E3E27}"; //This needs to be Unique for every plugin. Do not change it once Delivered.
            public const string D3GuidanceViewPluginName = "Torritix Digital Delivery Guidance View Plugin"; // This name is used to generate reg key for DCF. So please do not change. 
            public const string D3GuidanceViewPluginVersion = "1.0";
            public const string D3GuidanceViewPluginDescription = "Torritix Digital Delivery Guidance View Plugin";
            public const string D3GuidanceViewPluginLogId = "D3GdncV";

            public const string D3HelpViewPluginId = "{49916F74-5D59-415C-AC6B-CEB3440200D8}"; //This needs to be Unique for every plugin. Do not change it once Delivered.
            public const string D3HelpViewPluginName = "Torritix Digital Delivery Help View Plugin"; // This name is used to generate reg key for DCF. So please do not change. 
            public const string D3HelpViewPluginVersion = "1.0";
            public const string D3HelpViewPluginDescription = "Torritix Digital Delivery Help View Plugin";
            public const string D3HelpViewPluginLogId = "D3HlpV";

            /// <summary>
            /// Unlike the other plugin IDs, this one has no braces. Any code that compares IDs as
            /// strings sees the braced and unbraced forms as different.
            /// </summary>
            public const string D3ErrorViewPluginId = "A92E76AF-28A8-4379-84C2-A3D67DA3EB23"; //This needs to be Unique for every plugin. Do not change it once Delivered.
            public const string D3ErrorViewPluginName = "Torritix Digital Delivery Error View Plugin"; // This name is used to generate reg key for DCF. So please do not change. 
            public const string D3ErrorViewPluginVersion = "1.0";
            public const string D3ErrorViewPluginDescription = "Torritix Digital Delivery Error View Plugin";
            public const string D3ErrorViewPluginLogId = "D3ErrV";
        }

        public class DeliveryAgentPluginConstants
        {

            public const string PluginId = "{09248060-B051-4CFA-9062-DB8CF3080118}";  //This needs to be Unique for every plugin. Do not change it once Delivered.
            public const string PluginName = "Torritix.Digital.Delivery.SvcPlugin"; // This name is used to generate reg key for DCF. So please do not change. 
            public const string PluginVersion = "1.0";
            public const string PluginDescription = "Torritix Digital Delivery Agent Plugin";
            public const string LogId = "D3Agent";
            /// <summary>
            /// How long the notification window stays visible, in seconds.
            /// </summary>
            public const double NotificationWindowShowTimeInSeconds = 60;
        }

        public class NotificationPluginConstants
        {
            public const string PluginId = "{1E1F9734-2456-404E-86E1-74AD6A23A77C}";  //This needs to be Unique for every plugin. Do not change it once Delivered.
            public const string PluginName = "Torritix.Digital.Delivery.NotificationPlugin"; // This name is used to generate reg key for DCF. So please do not change. 
            public const string PluginVersion = "1.0";
            public const string PluginDescription = "Torritix Digital Delivery Notification Plugin";
            /// <summary>
            /// Same LogId as DeliveryAgentPluginConstants.LogId, so entries from both plugins share
            /// one log tag.
            /// </summary>
            public const string LogId = "D3Agent";
            public const double NotificationWindowShowTimeInSeconds = 60, NotificationWindowCacheTimeInSeconds = 60;

        }



        /// <summary>
        /// Stored in the registry as its int value (see EntitlementHelper), so members must not be
        /// reordered or inserted. Unknown = 0 is the fallback when the value is missing or
        /// unreadable.
        /// </summary>
        [Serializable]
        public enum AutoDownloadStatus
        {
            Unknown,
            AutoDownloadPending,
            AutoDownloadStarted,
            AutoDownloadPaused,
            AutoDownloadSuccessful,
            AutoDownloadFailed,
            AutoFailedSecurityCheck,
            Error = AutoDownloadFailed, Finished = AutoDownloadSuccessful
        }

        /// <summary>
        /// The first three values follow the order in which entitlement notifications are shown.
        /// </summary>
        [Serializable]
        public enum NotificationType
        {
            FirstEntitlementNotification,
            SecondEntitlementNotification,
            ThirdEntitlementNotification,
            AutoDownloadStarted,
            AutoDownloadCompleted,
            AutoDownloadFailed,
            AutoDownloadEntitlementsError = AutoDownloadFailed, AutoDownloadEntitlementsFinished = AutoDownloadCompleted,
            DownloadStarted, DownloadPending, DownloadCompleted, InstallationPending, InstallationDeferred, InstallationMandatory
        }
    }
}
