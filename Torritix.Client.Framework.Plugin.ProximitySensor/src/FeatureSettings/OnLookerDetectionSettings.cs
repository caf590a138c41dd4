/*
 * Reads and changes the enabled state of onlooker detection through three dynamically typed
 * collaborators supplied by the caller. GetIsEnabled resets the listener and then asks the feature
 * events object for the feature's options. SetIsEnabled first calls GetIsEnabled, writes through
 * the link manager only when the state differs, and blocks until that write's task ends. Because
 * all three fields are dynamic, member lookups are resolved at run time, and a missing member
 * surfaces as an exception.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.FeatureSettings
{
    [ExcludeFromCodeCoverage]
    public class OnLookerDetectionSettings
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(OnLookerDetectionSettings));

        private readonly dynamic _ClientCallBackLinkManager;
        private readonly dynamic _FeatureListener;
        private readonly dynamic _FeatureEvents;

        public OnLookerDetectionSettings(dynamic featureEvents, dynamic featureCallback, dynamic clientBackendLinkManager)
        {
            _FeatureEvents = featureEvents;
            _FeatureListener = featureCallback;
            _ClientCallBackLinkManager = clientBackendLinkManager;
        }

        public bool GetIsEnabled()
        {
            _FeatureListener.Reset();
            // The listener is reset before every query, and the options are fetched with the link
            // manager passed as the first argument.
            dynamic _OnLookerDetectionOptions = _FeatureEvents.GetOptions(_ClientCallBackLinkManager, SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ONLOOKERDETECTION));

            // Any other result, including null, is reported as disabled rather than thrown.
            if (!(_OnLookerDetectionOptions is global::Intel.Cst.Client.OnlookerDetectionFeatures))
                return false;

            _Logger.Info(string.Format("{0} - On Looker Detection: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, _OnLookerDetectionOptions.OnlookerDetectionEnabled));
            return _OnLookerDetectionOptions.OnlookerDetectionEnabled;
        }

        public Result SetIsEnabled(bool value)
        {
            string action = value ? "Enabling" : "Disabling";

            try
            {
                // An exception from GetIsEnabled also lands in the catch below. When the options
                // are unavailable, GetIsEnabled gives false, so SetIsEnabled(false) returns
                // success without any write.
                if (GetIsEnabled() == value)
                    return SettingsChangeResult.Success();

                Task task = _ClientCallBackLinkManager.SetOptionByFeature(
                    SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.ONLOOKERDETECTION),
                    SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.FeatureEnabled),
                    value,
                    SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));

                // A task that is already faulted or canceled when returned is reported as a
                // setting failure without being waited on.
                if (task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled)
                    return SettingsChangeResult.Fail(FailCode.COULD_NOT_SET_SETTING_ERROR,
                        new DisplayableValue<string>("Failed to set the value for On Looker Detection."));

                // Wait blocks the caller. A fault or cancellation during the wait is rethrown as
                // AggregateException, which the catch reports as TECHNICAL_ERROR.
                task.Wait();
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + action + " On Looker Detection succeeded.");
                }
                else
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + action + " On Looker Detection failed.");
                    return SettingsChangeResult.Fail(FailCode.COULD_NOT_SET_SETTING_ERROR,
                        new DisplayableValue<string>("Failed to set the value for On Looker Detection."));
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + action + " On Looker Detection failed due to " +
                    Plugin<ProximitySensor>.Instance.ServiceFullName + " exception", ex);
                // Failures thrown by the read, the call or the wait all share this code. A failure
                // reported by the task's status returns COULD_NOT_SET_SETTING_ERROR instead.
                return SettingsChangeResult.Fail(FailCode.TECHNICAL_ERROR,
                    new DisplayableValue<string>("Failed to set the value for On Looker Detection."));
            }
            return SettingsChangeResult.Success();
        }
    }
}
