/*
 * Reads and writes the adaptive dimming enabled flag through three dynamically typed collaborators
 * supplied at construction. A set first reads the current state through GetIsEnabled and reports
 * success with no backend call when the state already matches. Otherwise it asks the link manager
 * to set the feature's enabled property with global access, blocks on the returned task, and turns
 * the outcome into a SettingsChangeResult. A read fetches the feature options and reports the flag
 * only when they are one of two recognized adaptive dimming types.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
using System;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.FeatureSettings
{
    /// <summary>
    /// Class responsible for implementing the GET/SET for the PS related feature, adaptive dimming.
    /// This is specific to PS and used for changing PS-specific settings
    /// </summary>
    public class AdaptiveDimmingSettings
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AdaptiveDimmingSettings));

        /// <summary>
        /// Dynamic fields are bound at run time, so a member these objects lack throws only when it
        /// is called.
        /// </summary>
        private readonly dynamic _ClientCallBackLinkManager;

        private readonly dynamic _FeatureListener;

        private readonly dynamic _FeatureEvents;

        public AdaptiveDimmingSettings(dynamic featureEvents, dynamic featureCallback, dynamic clientBackendLinkManager)
        {
            _FeatureEvents = featureEvents;
            _FeatureListener = featureCallback;
            _ClientCallBackLinkManager = clientBackendLinkManager;
        }

        /// <summary>
        /// Method to set whether Adaptive Dimming is enabled.
        /// </summary>
        /// <param name="value">
        ///   Bool indicating whether Adaptive Dimming is enabled
        /// </param>
        /// <returns>
        ///   An instance of SettingsChangeResult indicating whether Adaptive Dimming is successfully enabled/disabled
        /// </returns>
        public Result SetIsEnabled(bool value)
        {
            // Used only to word the log messages.
            string eventStr = value ? "Enabling" : "Disabling";
            try
            {
                // GetIsEnabled returns false for unrecognized options, so disabling then succeeds
                // at once, while enabling still goes to the backend.
                if (this.GetIsEnabled() == value)
                {
                    return SettingsChangeResult.Success();
                }

                // The dynamic result is converted to Task at run time; any other return type
                // throws and lands in the catch below as SYSTEM_FAILURE.
                Task task = _ClientCallBackLinkManager.SetOptionByFeature
                (
                    SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING),
                    SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.FeatureEnabled),
                    value,
                    SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL)
                );

                // A task that has already faulted or been canceled is reported as OPERATION_FAILED
                // without waiting on it.
                if (task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled)
                {
                    return SettingsChangeResult.Fail
                    (
                        FailCode.OPERATION_FAILED,
                        new DisplayableValue<string>("Failed to set the value for adaptive dimming.")
                    );
                }

                // Blocks the caller until the backend call ends; a fault or cancellation here
                // makes Wait throw, so it is reported by the catch as SYSTEM_FAILURE.
                task.Wait();
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + eventStr + " Adaptive dimming succeeded.");
                }
                else
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + eventStr + " Adaptive dimming failed.");
                    return SettingsChangeResult.Fail
                    (
                        FailCode.OPERATION_FAILED,
                        new DisplayableValue<string>("Failed to set the value for Adaptive dimming.")
                    );
                }
            }
            catch (Exception ex)
            {
                // Also covers exceptions raised by the state read at the top of the try.
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + eventStr + " Adaptive dimming failed due to " + Plugin<ProximitySensor>.Instance.ServiceFullName + " exception", ex);
                return SettingsChangeResult.Fail
                (
                    FailCode.SYSTEM_FAILURE,
                    new DisplayableValue<string>("Failed to set the value for Adaptive dimming.")
                );
            }

            return SettingsChangeResult.Success();
        }

        /// <summary>
        /// Method to get whether the Adaptive Dimming is enabled
        /// </summary>
        /// <returns>
        ///   Bool indicating whether or not the Adaptive Dimming is enabled
        /// </returns>
        public bool GetIsEnabled()
        {
            // The listener is reset before every options query.
            _FeatureListener.Reset();
            dynamic featureOptions = _FeatureEvents.GetOptions(_ClientCallBackLinkManager, SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ADAPTIVEDIMMING));

            // Null or any other type fails both checks, so the flag is read as false.
            if (featureOptions is ContextSensingClient.AdaptiveDimmingFeatures || featureOptions is Intel.Cst.Client.AdaptiveDimmingFeatures)
            {
                _Logger.Info(string.Format("{0} - Adaptive Dimming Enabled: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, featureOptions.ADEnabled));
                // The dynamic ADEnabled value is converted to bool on return.
                return featureOptions.ADEnabled;
            }

            return false;
        }
    }
}
