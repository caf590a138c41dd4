using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Request;
using System;
using System.ServiceProcess;
using System.Windows.Forms;

using ServiceType = Torritix.Enterprise.Client.Framework.Contract.ProximitySensor.ServiceType;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    public sealed partial class ProximitySensor : Plugin<ProximitySensor>, Torritix.Enterprise.Client.Framework.Contract.ProximitySensor.IProximitySensor
    {
        // Retain the user level settings or apply the default ones
        public void RetainUserOrDefaultSettings()
        {
            try
            {
                bool DefaultSettings = false;
                _Logger.Info($"{PluginIdentity} -  Retrieving the application settings for both user level and global level");
                _Logger.Debug($"{PluginIdentity} - ClientAppName -- {ClientApplicationName}");
                //Read both global and local files                  
                var ClientCallBack = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.GetOptions(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION), SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                // Result blocks until each read completes. A failed read comes back as an
                // AggregateException and is caught below, so none of the later steps run.
                var optionsdata = ClientCallBack.Result;
                var ClientCallBackOtherAccessType = ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.GetOptions(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION), SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.LOCAL));
                var optionsdataCallBackOtherAccesstype = ClientCallBackOtherAccessType.Result;

                _Logger.Info($"{PluginIdentity} -Local App Name :{optionsdataCallBackOtherAccesstype.AppName.ToUpperInvariant()} and Global App Name : {optionsdata.AppName.ToUpper()}");
                // Defaults apply only when neither level carries this application's name. Names
                // are compared in upper case, so a case difference still counts as a match.
                if (optionsdata.AppName.ToUpperInvariant() != ClientApplicationName.ToUpperInvariant() &&
                    optionsdataCallBackOtherAccesstype.AppName.ToUpperInvariant() != ClientApplicationName.ToUpperInvariant())
                {
                    DefaultSettings = true;
                }

                // The default settings are applied first, so the ICST and CML checks below still
                // read the names captured before the defaults were written.
                if (DefaultSettings)
                {
                    _Logger.Info($"{PluginIdentity} - Applying Torritix default settings as both Global and User settings are having INTEL Defaults");

                    //Apply default values to user only settings
                    //This condition will be true for 1st time and also if the application folder is being deleted
                    AssignDefaultUserSettings((SensorType)PersistentSettings.InternalSensorType, (ServiceType)PersistentSettings.ServiceType);
                }

                //Update Global settings if user settings were applied, when INTEL ICST was latest
                if ((ServiceType)PersistentSettings.ServiceType == ServiceType.INTEL_ICST)
                {
                    // Only the user level carries this application's name, so the user settings
                    // are copied to the global level. If both levels carry it, nothing is copied.
                    if (optionsdata.AppName.ToUpperInvariant() != ClientApplicationName.ToUpperInvariant() &&
                    optionsdataCallBackOtherAccesstype.AppName.ToUpperInvariant() == ClientApplicationName.ToUpperInvariant())
                    {
                        _Logger.Info($"{PluginIdentity} - Applying user settings to Global file using User settings data - ICST");
                        UpdateGlobalSettingsForADL();
                    }
                }

                //Update Global settings if user settings were applied, when welcome cognitive 
                //solution service is CML
                if ((ServiceType)PersistentSettings.ServiceType == ServiceType.INTEL_CML)
                {
                    // Under CML the ownership check uses RalveZaAppName rather than
                    // ClientApplicationName, so a global level written under the client name does
                    // not block the copy.
                    if (optionsdata.AppName.ToUpperInvariant() != RalveZaAppName.ToUpperInvariant() &&
                        optionsdataCallBackOtherAccesstype.AppName.ToUpperInvariant() == RalveZaAppName.ToUpperInvariant())
                    {
                        _Logger.Info($"{PluginIdentity} - Applying user settings to Global file using User settings data");
                        UpdateGlobalSettingsForCML();
                    }
                }

                //Disable the audio mode of the lock feature once after the upgrade
                if (!(bool)PersistentSettings.IsApplicationUpgradedToVersion4_1)
                {
                    // The upgrade flag is set whatever the platform type, so audio mode is turned
                    // off on an upgrade only if the platform is SKU_20 then; other platforms never
                    // run this step again.
                    if ((int)(PlatformType)PersistentSettings.PlatformType == (int)PlatformType.SKU_20)
                    {
                        // Wait makes the write finish before the upgrade flag is saved. If the
                        // write throws, the flag stays false and the step is tried again on the
                        // next start.
                        ProximitySensorConfiguration.HumanPresenceClient.ClientCallBack.SetOptionByFeature(SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.LOCK), SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.EnableAudioMode), false, SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)).Wait();
                    }

                    //Set value to true
                    PersistentSettings.IsApplicationUpgradedToVersion4_1 = true;
                }
            }
            catch (Exception exception)
            {
                // Every failure is logged and swallowed, so the plugin keeps starting even when
                // the settings were only partly reconciled.
                _Logger.Error($"{PluginIdentity} - Some error occurred when retaining default values", exception);
            }
        }
    }
}
