/*
 * Holds compile-time string constants: product and environment names, application data and
 * configuration folder paths, and HKLM registry key paths and value names. RegistrySettingsHelper
 * reads feature flags from RalveZaRootPath using the feature-name constants, and reads timestamps
 * from RalveZaRegistryPath. PluginAvailableFinder reads the D3 entitlement values. Because these
 * are const, each value is copied into calling assemblies at build time, so a change here needs
 * those assemblies rebuilt.
 */
using Torritix.UUE.CoreInterfaces;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon
{
    [ExcludeFromCodeCoverage]
    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    public class ApplicationLevelConstants : CommonConstants
    {
        public const string ApplicationName = "RalveZa";

        public const string DevEnvironmentName = "Dev";

        public const string ProgramName = "Torritix Optimizer";

        public const string AppDataFolder = @"Torritix\RalveZa\CoreComponents";

        public const string AppConfigFolder = @"Torritix.UserMode\RalveZa\Components\AppConfig\";

        public const string ProductionEnvironmentName = "Production";
        
        /// <summary>
        /// Key under which the values named by the RalveZa_* feature constants are read as strings
        /// by RegistrySettingsHelper.IsFeatureInstalled.
        /// </summary>
        public const string RalveZaRootPath = @"SOFTWARE\TORRITIX\RalveZa\Features\";
        public const string RalveZaRegistryPath = @"SOFTWARE\TORRITIX\RalveZa\";

        public const string RalveZa_Application = "Applications";
        public const string RalveZa_Power = "Power";
        public const string RalveZa_Network = "Network";
        public const string RalveZa_Display = "Display";
        public const string ApplicationName_ResourceName = "ApplicationName";
        public const string RalveZa_PresenceDetection = "PresenceDetection";
        public const string RalveZa_Collaboration = "Collaboration";
        public const string RalveZa_PurchasedApps = "PurchasedApps";

        public const string D3RegKeyName = @"SOFTWARE\Torritix\Torritix Digital Delivery";
        public const string D3HasEntitlements = "HasEntitlements";
        public const string D3HasEntitlementsToShow = "HasEntitlementsToShow";
        public const string D3HasEntitlementsToTakeAction = "HasEntitlementsToTakeAction";
        public const string D3EntitlementCheckComplete = "EntitlementCheckComplete";
        public const string D3SWAGuidanceCheckComplete = "SWAGuidanceCheckComplete";
    }
}
