/*
 * Reads and writes entitlement and auto-download state held as local-machine registry values
 * through RegistryWrapper. Every method that touches the registry catches any exception and falls
 * back to a default, so registry errors do not reach callers. FetchEntitlementStatus gathers five
 * boolean values from one key into an EntitlementsStatus, each defaulting to false.
 */
using Torritix.Client.Framework.Common;
using System;

namespace Torritix.Digital.Delivery.Core.Helper
{
    /// <summary>
    /// Plain flag holder filled by FetchEntitlementStatus; every flag starts false, the same as the
    /// read default.
    /// </summary>
    public class EntitlementsStatus
    {
        public bool CirrusEntitlementChecked { get; set; } = false;
        public bool SwaEntitlementChecked { get; set; } = false;
        public bool HasEntitlementsToShow { get; set; } = false;
        public bool HasEntitlements { get; set; } = false;
        public bool HasEntitlementsToTakeAction { get; set; } = false;
    }
    

    public static class EntitlementHelper
    {
        public static ApplicationConstants.AutoDownloadStatus GetAutoDownloadStatusFromRegistry(string regKeyName, string valueName)
        {
            try
            {
                // The fallback handed to the wrapper is 0, the value of Unknown.
                int autoDownloadStatusAsInt = RegistryWrapper.LocalMachine.GetRegKeyInt(regKeyName, valueName, (int)ApplicationConstants.AutoDownloadStatus.Unknown);
                // The cast does no range check: a stored 3 becomes AutoDownloadPaused, while a
                // stored 9 becomes an AutoDownloadStatus with no name.
                return (ApplicationConstants.AutoDownloadStatus)autoDownloadStatusAsInt;
            }
            catch (Exception ex)
            {
                // A failed read also gives Unknown, the same as the fallback, so a caller cannot
                // tell a failed read from an unset value.
                return ApplicationConstants.AutoDownloadStatus.Unknown;
            }
        }

        /// <summary>
        /// Stores the enum as its integer, so AutoDownloadSuccessful is written as 4, the form
        /// GetAutoDownloadStatusFromRegistry reads back; write failures are swallowed.
        /// </summary>
        public static void SetAutoDownloadStatusInRegistry(string regKeyName, string valueName, ApplicationConstants.AutoDownloadStatus status)
        {
            try
            {
                int autoDownloadStatusAsInt = (int)status;
                RegistryWrapper.LocalMachine.SetRegKeyInt(regKeyName, valueName, autoDownloadStatusAsInt);
            }
            catch (Exception ex)
            {
                // Unable to write to registry; can't do much as no logging is available in D3Core lib
            }
        }

        /// <summary>
        /// Passes defaultValue to the wrapper and also returns it when the read throws.
        /// </summary>
        public static bool GetRegistryBoolean(string keyName, string valueName, bool defaultValue)
        {
            try
            {
                return RegistryWrapper.LocalMachine.GetRegKeyBoolean(keyName, valueName, defaultValue);
            }
            catch (Exception )
            {
                return defaultValue;
            }
     
        }

        /// <summary>
        /// Each flag is a separate read of the same key, so a writer changing values between reads
        /// can yield a mix of old and new flags; any failed read gives false.
        /// </summary>
        public static EntitlementsStatus FetchEntitlementStatus()
        {
            return new EntitlementsStatus()
            {
                CirrusEntitlementChecked = GetRegistryBoolean(ApplicationConstants.AppManagementConsolePluginConstants.D3RegKeyName, ApplicationConstants.AppManagementConsolePluginConstants.D3EntitlementCheckComplete, false),

                SwaEntitlementChecked = GetRegistryBoolean(ApplicationConstants.AppManagementConsolePluginConstants.D3RegKeyName, ApplicationConstants.AppManagementConsolePluginConstants.D3SWAGuidanceCheckComplete, false),

                HasEntitlementsToShow = GetRegistryBoolean(ApplicationConstants.AppManagementConsolePluginConstants.D3RegKeyName, ApplicationConstants.AppManagementConsolePluginConstants.D3HasEntitlementsToShow, false),

                HasEntitlements = GetRegistryBoolean(ApplicationConstants.AppManagementConsolePluginConstants.D3RegKeyName, ApplicationConstants.AppManagementConsolePluginConstants.D3HasEntitlements, false),

                HasEntitlementsToTakeAction = GetRegistryBoolean(ApplicationConstants.AppManagementConsolePluginConstants.D3RegKeyName, ApplicationConstants.AppManagementConsolePluginConstants.D3HasEntitlementsToTakeAction, false)

            };
        }
    }
}
