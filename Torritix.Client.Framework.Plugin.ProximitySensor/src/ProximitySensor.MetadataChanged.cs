/*
 * Keeps the lock state of the camera-based detection setting and its look-away and onlooker
 * detection settings in step whenever a setting's metadata changes. The handler reads the new lock
 * flag, then branches on the changed setting's name. Locking or unlocking camera-based detection
 * passes the same lock state to the dependent settings, and locking or unlocking a dependent
 * passes it back to camera-based detection. Each of these steps depends on the platform privacy
 * flag and on whether the user enabled the dependent feature. Unlocking the external-monitor
 * setting starts the external-sensor handling in the background.
 */
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    /// <summary>
    /// ProximitySensor Plugin
    /// </summary>
    public sealed partial class ProximitySensor : Plugin<ProximitySensor>, IProximitySensor
    {
        #region Private Methods

        /// <summary>
        /// PluginSettingsOnMetadataChanged
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">MetadataChangedEventArgs</param>
        private void PluginSettings_MetadataChanged(object sender, MetadataChangedEventArgs e)
        {
            try
            {
                // The text form of IsLocked is parsed again, so any text that bool.TryParse does
                // not accept as true or false leaves isLocked false and takes the unlock branches.
                bool.TryParse(e.Metadata.IsLocked.ToString(), out bool isLocked);
                _Logger.Info($"Is the setting {e.Name} locked by the user: {isLocked}");
                // Only the last segment of the setting name chooses the branch. A name that
                // matches none of the cases falls to default and changes nothing.
                switch (e.Name.LastPart)
                {
                    case SettingsName.CameraBasedDetection:
                        {
                            // The privacy flag is queried each time the event fires, and it is
                            // logged as the camera-based detection value. When it is true, neither
                            // the lock nor the unlock branch touches the dependent settings.
                            var isBlockedByPlatform = Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container.ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.GetPrivacyEnabled();
                            _Logger.Info($"Camera based detection value {isBlockedByPlatform}.");
                            if (isLocked)
                            {
                                if (!isBlockedByPlatform)
                                {
                                    // Example: camera-based detection becomes locked, the platform
                                    // does not block it, and the user has not enabled adaptive
                                    // dimming, so look-away detection is locked too. If the user
                                    // had enabled adaptive dimming, look-away detection would keep
                                    // its current lock state.
                                    if (!PersistentSettings.IsAdaptiveDimmingEnabledByUser)
                                    {
                                        PluginSettings.SetMetadata(SettingsName.LookAwayDetect, new SettingsBaseItemMetadata(isLocked: true));
                                    }
                                    // The onlooker dependent is touched only on the
                                    // onlooker-capable platform type, and only when the user has
                                    // not enabled onlooker detection.
                                    if (
                                        PersistentSettings.PlatformType == PlatformType.IntelOnlookerCapable
                                        && !PersistentSettings.IsOnlookerEnabledByUser
                                          )
                                    {
                                        PluginSettings.SetMetadata(SettingsName.OnlookerDetection, new SettingsBaseItemMetadata(isLocked: true));
                                    }
                                }
                            } 
                            else
                            {
                                // On unlock, dependents are released under the same conditions
                                // that locked them: the camera is not blocked by the platform and
                                // the user has not turned the feature on themselves.
                                if (!isBlockedByPlatform)
                                {
                                    if (!PersistentSettings.IsAdaptiveDimmingEnabledByUser)
                                    {
                                        PluginSettings.SetMetadata(SettingsName.LookAwayDetect, new SettingsBaseItemMetadata(isLocked: false));
                                    }
                                    if (
                                        PersistentSettings.PlatformType == PlatformType.IntelOnlookerCapable 
                                        && !PersistentSettings.IsOnlookerEnabledByUser
                                        )
                                    {
                                        PluginSettings.SetMetadata(SettingsName.OnlookerDetection, new SettingsBaseItemMetadata(isLocked: false));
                                    }
                                }
                            }
                            break;   
                        }

                    // This is the reverse direction. Locking look-away detection locks
                    // camera-based detection only when the user has adaptive dimming enabled.
                    case SettingsName.LookAwayDetect:
                        {
                            if (isLocked)
                            {
                                if (PersistentSettings.IsAdaptiveDimmingEnabledByUser)
                                {
                                        PluginSettings.SetMetadata(SettingsName.CameraBasedDetection, new SettingsBaseItemMetadata(isLocked: true));
                                }
                            }
                            else
                            {
                                // Because this value is dynamic, the negation below is bound at
                                // run time against whatever the privacy query returns. The camera
                                // case above uses var for the same call.
                                dynamic isBlocked = Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container.ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.GetPrivacyEnabled();
                                // Camera-based detection is released only when the user has not
                                // enabled adaptive dimming and the platform does not block the
                                // camera.
                                if (!PersistentSettings.IsAdaptiveDimmingEnabledByUser && !isBlocked)
                                {
                                    PluginSettings.SetMetadata(SettingsName.CameraBasedDetection, new SettingsBaseItemMetadata(isLocked: false));
                                }
                            }
                            break;
                        }

                    // This mirrors the look-away case, but uses the user's onlooker setting
                    // instead of adaptive dimming.
                    case SettingsName.OnlookerDetection:
                        {
                            if (isLocked)
                            {
                                if (PersistentSettings.IsOnlookerEnabledByUser)
                                {
                                    PluginSettings.SetMetadata(SettingsName.CameraBasedDetection, new SettingsBaseItemMetadata(isLocked: true));
                                }
                            }
                            else
                            {
                                dynamic isBlocked = Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container.ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.GetPrivacyEnabled();
                                if (!PersistentSettings.IsOnlookerEnabledByUser && !isBlocked)
                                {
                                    PluginSettings.SetMetadata(SettingsName.CameraBasedDetection, new SettingsBaseItemMetadata(isLocked: false));
                                }
                            }
                            break;
                        }
                    case SettingsName.EnableWithExternalMonitor:
                        // Only unlock events that IsInternalRequest does not report start the
                        // external-monitor handling. Lock events are ignored here.
                        if (!isLocked && !IsInternalRequest())
                        {
                            // Task.Run returns at once and the handling runs on the thread pool,
                            // so this handler does not wait for it. Exceptions thrown inside the
                            // task do not reach the catch below.
                            System.Threading.Tasks.Task.Run(() =>
                            {
                                ExternalSensors.HandleEnableWithExternalMonitor();
                            });
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the event's raiser never sees it.
                // Any SetMetadata calls made before the failure stay in effect.
                _Logger.Error("Exception occurred on PluginSettings_MetadataChanged event.", ex);
            }
        }
        #endregion Private Methods
    }
}
