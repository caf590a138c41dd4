/*
 * Reads and changes the wake-on-approach enabled state with the same dynamically bound pattern of
 * feature events, listener and link manager. GetIsEnabled accepts wake options from any of three
 * client types. SetIsEnabled writes through the link manager only when the requested state differs
 * from the current one. After a completed write on an external or integrated sensor, the same
 * value is also passed to the external sensor helper.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
using System;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using System.Diagnostics.CodeAnalysis;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.FeatureSettings
{
    public class WakeSettings
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(WakeSettings));

        private readonly dynamic _FeatureListener;
        private readonly dynamic _ClientCallBackLinkManager;
        private readonly dynamic _FeatureEvents;

        public WakeSettings(dynamic featureEvents, dynamic featureCallback, dynamic clientBackendLinkManager)
        {
            _FeatureEvents = featureEvents;
            _FeatureListener = featureCallback;
            _ClientCallBackLinkManager = clientBackendLinkManager;
        }

        public Result SetIsEnabled(bool value)
        {
            string action = value ? "Enabling" : "Disabling";

            try
            {
                // Any exception from this read is handled by the catch below. An unrecognised
                // options object reads as false, so a request to disable then succeeds without a
                // write.
                if (GetIsEnabled() == value)
                    return SettingsChangeResult.Success();

                    Task task = _ClientCallBackLinkManager.SetOptionByFeature(
                        SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.WAKE),
                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.FeatureEnabled),
                        value,
                        SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));
                // Only a task that is already faulted or canceled when returned is rejected here.
                // A task that is still running is waited on below.
                if (task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled)
                    return SettingsChangeResult.Fail(FailCode.COULD_NOT_SET_SETTING_ERROR,
                        new DisplayableValue<string>("Failed to set the value for Wake On Approach."));

                // Wait rethrows a later fault or cancellation as AggregateException, and the catch
                // maps it to TECHNICAL_ERROR.
                task.Wait();
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + action + " Wake On Approach succeeded.");
                    // The sensor toggle runs only after a completed write, and only for the
                    // EXTERNAL or INTEGRATED categories. An exception thrown by the toggle is
                    // caught below and returned as TECHNICAL_ERROR, even though the write has
                    // already completed.
                    if (Settings.PersistentSettings.SensoryCategory == SensorCategory.EXTERNAL || Settings.PersistentSettings.SensoryCategory == SensorCategory.INTEGRATED)
                        SensorHelper.ExternalSensors.ToggleToFSensor(value);
                }
                else
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + action + " Wake On Approach failed.");
                    return SettingsChangeResult.Fail(FailCode.COULD_NOT_SET_SETTING_ERROR,
                        new DisplayableValue<string>("Failed to set the value for Wake On Approach."));
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + action + " Wake On Approach failed due to " +
                    Plugin<ProximitySensor>.Instance.ServiceFullName + " exception", ex);
                return SettingsChangeResult.Fail(FailCode.TECHNICAL_ERROR,
                    new DisplayableValue<string>("Failed to set the value for Wake On Approach."));
            }

            return SettingsChangeResult.Success();
        }

        public bool GetIsEnabled()
        {
            // Each query resets the listener first and then fetches the wake options through the
            // link manager.
            _FeatureListener.Reset();
            dynamic _WakeProperty = _FeatureEvents.GetOptions(_ClientCallBackLinkManager, SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.WAKE));
            // The options are accepted if they are the WakeFeatures type of any of the three
            // clients, and WOAEnabled is then read from them dynamically. Anything else, including
            // null, counts as disabled.
            if (!(_WakeProperty is HumanPresenceServiceClient.WakeFeatures) && !(_WakeProperty is ContextSensingClient.WakeFeatures) && !(_WakeProperty is global::Intel.Cst.Client.WakeFeatures))
                return false;

            _Logger.Info(string.Format("{0} - WOA Enabled: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, _WakeProperty.WOAEnabled));
            return _WakeProperty.WOAEnabled;
        }
    }
}
