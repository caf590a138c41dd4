using System;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    public sealed partial class ProximitySensor
    {
        /// <summary>
        /// Makes the user-level application settings this client's: its name, with the application monitored.
        /// </summary>
        private void AssignDefaultUserSettings(SensorType sensorType, ServiceType serviceType)
        {
            _Logger.Info($"{PluginIdentity} - Assigning the default user settings ({sensorType}, {serviceType}).");
            SetOption(SettingsWrapper.IntelFeatureType.APPLICATION, SettingsWrapper.IntelFeatureProperty.AppName, ClientApplicationName, SettingsWrapper.IntelSettingsAccessType.LOCAL);
            SetOption(SettingsWrapper.IntelFeatureType.APPLICATION, SettingsWrapper.IntelFeatureProperty.MonitorApp, true, SettingsWrapper.IntelSettingsAccessType.LOCAL);
        }

        /// <summary>
        /// Copies the user-level settings of the ICST service to its global level: application, lock, wake and
        /// no-lock-on-presence. A failure is logged; writes already done stay.
        /// </summary>
        private static void UpdateGlobalSettingsForADL()
        {
            try
            {
                dynamic app = GetLocalOptions(SettingsWrapper.IntelFeatureType.APPLICATION);
                dynamic lockOptions = GetLocalOptions(SettingsWrapper.IntelFeatureType.LOCK);
                dynamic wake = GetLocalOptions(SettingsWrapper.IntelFeatureType.WAKE);
                dynamic noLock = GetLocalOptions(SettingsWrapper.IntelFeatureType.NOLOCKONPRESENCE);

                SetOption(SettingsWrapper.IntelFeatureType.APPLICATION, SettingsWrapper.IntelFeatureProperty.AppName, app.AppName, SettingsWrapper.IntelSettingsAccessType.GLOBAL);
                SetOption(SettingsWrapper.IntelFeatureType.APPLICATION, SettingsWrapper.IntelFeatureProperty.MonitorApp, app.MonitorApp, SettingsWrapper.IntelSettingsAccessType.GLOBAL);
                SetOption(SettingsWrapper.IntelFeatureType.LOCK, SettingsWrapper.IntelFeatureProperty.FeatureEnabled, lockOptions.WALEnabled, SettingsWrapper.IntelSettingsAccessType.GLOBAL);
                SetOption(SettingsWrapper.IntelFeatureType.LOCK, SettingsWrapper.IntelFeatureProperty.PreDimInterval, lockOptions.PreDimInterval, SettingsWrapper.IntelSettingsAccessType.GLOBAL);
                SetOption(SettingsWrapper.IntelFeatureType.LOCK, SettingsWrapper.IntelFeatureProperty.LockAfterDimInterval, lockOptions.LockAfterDimInterval, SettingsWrapper.IntelSettingsAccessType.GLOBAL);
                SetOption(SettingsWrapper.IntelFeatureType.WAKE, SettingsWrapper.IntelFeatureProperty.FeatureEnabled, wake.WOAEnabled, SettingsWrapper.IntelSettingsAccessType.GLOBAL);
                SetOption(SettingsWrapper.IntelFeatureType.NOLOCKONPRESENCE, SettingsWrapper.IntelFeatureProperty.FeatureEnabled, noLock.NLoPEnabled, SettingsWrapper.IntelSettingsAccessType.GLOBAL);
                _Logger.Info("Successfully updated the global settings for ADL platform.");
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to update the global settings for ADL platform.", ex);
            }
        }

        private static dynamic GetLocalOptions(SettingsWrapper.IntelFeatureType featureType)
        {
            return ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.GetOptionsByFeature(SettingsWrapper.GetIntelFeatureType(featureType), SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.LOCAL)).Result;
        }

        private static void SetOption(SettingsWrapper.IntelFeatureType featureType, SettingsWrapper.IntelFeatureProperty property, object value, SettingsWrapper.IntelSettingsAccessType accessType)
        {
            ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(featureType), SettingsWrapper.GetIntelFeatureProperty(property), value, SettingsWrapper.GetIntelSettingAccessType(accessType)).Wait();
        }
    }
}
