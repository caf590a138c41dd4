/*
 * Copies the human presence settings read under the LOCAL access type into the GLOBAL access type,
 * through one static method on the ProximitySensor partial class. The method reads four feature
 * groups (application, lock, wake and no-lock-on-presence) through the HumanPresenceClient
 * callback, then writes them back one property at a time, blocking on each write so the writes
 * happen strictly in order. Most values are copied unchanged. The lock pre-dim and lock-after-dim
 * intervals are remapped for four known pairs, and NotPresentDimTarget is written as 0. Any
 * exception ends the method and is only logged.
 */
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
using Torritix.Enterprise.Client.Framework.Request;
using System;
using System.Security;
using System.Windows.Forms;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    public sealed partial class ProximitySensor : Plugin<ProximitySensor>, IProximitySensor
    {
        /// <summary>
        /// To update the global presence settings for CML platforms
        /// </summary>
        private static void UpdateGlobalSettingsForCML()
        {
            // Everything, reads and writes alike, sits in this one try block. If any call throws,
            // the writes after it are skipped, the ones already made stay in effect, and the
            // method still returns normally after logging.
            try
            {
                // All four reads use the LOCAL access type, while every write below uses GLOBAL.
                // All four requests are issued before any result is read. The same SettingsWrapper
                // mapping calls are repeated inline on each line rather than cached.
                var options = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.GetOptionsByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION), SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.LOCAL));
                var optionsWake = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.GetOptionsByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.WAKE), SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.LOCAL));
                var optionsLock = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.GetOptionsByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK), SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.LOCAL));
                var optionsNopWAL = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.GetOptionsByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.NOLOCKONPRESENCE), SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.LOCAL));
                // Reading Result blocks until that read completes. A faulted read surfaces here as
                // an exception, which the catch block handles before any GLOBAL value has been
                // written.
                var appProperties = options.Result;
                var lockProperties = optionsLock.Result;
                var wakeProperties = optionsWake.Result;
                var nopWalProperties = optionsNopWAL.Result;

                // App control
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.AppName), appProperties.AppName, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                // Each call is waited on with Wait before the next one starts, so the properties
                // are written one after another in source order. The application group copies
                // AppName, MonitorApp, LaunchOnUserLogIn and EnabledEvents from the local read
                // without change.
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.MonitorApp), appProperties.MonitorApp, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.LaunchOnUserLogIn), appProperties.LaunchOnUserLogIn, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.EnabledEvents), appProperties.EnabledEvents, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();

                // Lock control
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.NotPresentDimTarget), 0, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                // DimmingInterval and WaitInterval are copied unchanged. Only the two intervals
                // handled below are adjusted before writing.
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.DimmingInterval), lockProperties.DimmingInterval, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.WaitInterval), lockProperties.WaitInterval, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                // Both locals start as the local values. Only the four exact pairs tested below
                // are rewritten. Any other combination, including zero or a LockAfterDimInterval
                // other than 5000, is written to GLOBAL exactly as read.
                int lockAfterDimTime = lockProperties.LockAfterDimInterval;
                int preDimTime = lockProperties.PreDimInterval;

                // set PreDimInterval and LockAfterDimInterval to incorporate one more warning time.
                if (lockProperties.PreDimInterval == 30000 && lockProperties.LockAfterDimInterval == 5000)
                {
                    lockAfterDimTime = 25000;
                    // Worked example: 40000 - (5000 + 25000) gives a pre-dim time of 10000 ms. The
                    // local pair 30000/5000 therefore becomes 10000/25000.
                    preDimTime = 40000 - (5000 + lockAfterDimTime);
                }
                else if (lockProperties.PreDimInterval == 50000 && lockProperties.LockAfterDimInterval == 5000)
                {
                    lockAfterDimTime = 25000;
                    // This gives 30000/25000. A local pre-dim time of 50000 ms is shortened to
                    // 30000 ms here.
                    preDimTime = 60000 - (5000 + lockAfterDimTime);
                }
                else if (lockProperties.PreDimInterval == 110000 && lockProperties.LockAfterDimInterval == 5000)
                {
                    // Worked example: 120000 - (5000 + 55000) gives a pre-dim time of 60000 ms, so
                    // the local pair 110000/5000 becomes 60000/55000. In each branch the new
                    // PreDim plus LockAfterDim equals the old sum (here 60000 + 55000 = 110000 +
                    // 5000). Time is moved from the pre-dim phase into the lock-after-dim phase,
                    // and the total stays the same.
                    lockAfterDimTime = 55000;
                    preDimTime = 120000 - (5000 + lockAfterDimTime);
                }
                else if (lockProperties.PreDimInterval == 170000 && lockProperties.LockAfterDimInterval == 5000)
                {
                    lockAfterDimTime = 55000;
                    // Worked example: 180000 - (5000 + 55000) gives a pre-dim time of 120000 ms.
                    // The local pair 170000/5000 therefore becomes 120000/55000.
                    preDimTime = 180000 - (5000 + lockAfterDimTime);
                }

                // These two writes come after the branch, so GLOBAL receives the remapped pair
                // whenever a match occurred. LockAfterDimInterval is written first and
                // PreDimInterval second.
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.LockAfterDimInterval), lockAfterDimTime, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.PreDimInterval), preDimTime, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();

                var disableForExtMonitor = 0;
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.NotPresentDimTarget), disableForExtMonitor, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();

                // Lock conditions
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.FeatureEnabled), lockProperties.WALEnabled, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                // The lock FeatureEnabled property takes its value from WALEnabled. The external
                // monitor flag, the valid lid mode list and the valid hinge angle range list are
                // passed through as read from the local lock group.
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.EnableWithExtMonitor), lockProperties.EnableLockWithExternalMonitor, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.ValidLidModeList), lockProperties.ValidLidModeList, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.ValidHingeAngleRangeList), lockProperties.ValidHingeAngleRangeList, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();

                // Wake control
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.WAKE), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.FeatureEnabled), wakeProperties.WOAEnabled, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                // The wake group copies WOAEnabled into FeatureEnabled. WakeOnLowBattery, the
                // external monitor flag, the low battery minutes limit and the lid and hinge lists
                // are copied as read, with no remapping.
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.WAKE), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.WakeOnLowBattery), wakeProperties.WakeOnLowBattery, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.WAKE), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.EnableWithExtMonitor), wakeProperties.EnableWakeWithExternalMonitor, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.WAKE), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.LowBatteryRemainingMinutesLimit), wakeProperties.LowBatteryRemainingMinutesLimit, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.WAKE), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.ValidLidModeList), wakeProperties.ValidLidModeList, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.WAKE), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.ValidHingeAngleRangeList), wakeProperties.ValidHingeAngleRangeList, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();

                // NoLockOnPresence
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.NOLOCKONPRESENCE), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.FeatureEnabled), nopWalProperties.NLoPEnabled, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                // The no-lock-on-presence group writes NLoPEnabled into FeatureEnabled, followed
                // by its own WaitInterval, low battery limit and EnableOnBattery. This
                // WaitInterval comes from nopWalProperties and is separate from the lock group's
                // WaitInterval written earlier.
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.NOLOCKONPRESENCE), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.WaitInterval), nopWalProperties.WaitInterval, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.NOLOCKONPRESENCE), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.LowBatteryRemainingMinutesLimit), nopWalProperties.LowBatteryRemainingMinutesLimit, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.NOLOCKONPRESENCE), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.EnableOnBattery), nopWalProperties.EnableOnBattery, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                // This line is reached only when every read and every write has completed without
                // throwing.
                _Logger.Info($"Successfully updated the global settings for CML platform.");
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so callers get no signal that the update
                // failed. Writes made before the failure are not rolled back, and GLOBAL can end
                // up holding a mix of old and new values.
                _Logger.Error($"Exception occurred while updating the global settings for CML platform.", e);
            }
        }
    }
}
