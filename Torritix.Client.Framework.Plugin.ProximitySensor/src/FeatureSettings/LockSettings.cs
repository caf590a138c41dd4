/*
 * Reads and writes a sensing service's presence-based lock options through a dynamically typed
 * link manager. The options are whether the lock feature is on, the lock timer, and whether lock,
 * wake and, depending on sensor and platform, adaptive dimming and onlooker detection stay active
 * with an external monitor. Each public setter first requires the persisted service State to be
 * true, then calls the matching getter and returns success without writing when the value is
 * unchanged. Getters call Reset on the listener, fetch a feature object through the events object,
 * and accept it only if it is one of the known client feature types. Writes go out one at a time
 * as SetOptionByFeature tasks with global access; each task is checked for an early fault or
 * cancel, then waited on synchronously.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Mapper;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using System;
using System.Threading.Tasks;
using static Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.SettingsWrapper;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.FeatureSettings
{
    /// <summary>
    /// Holds no values of its own beyond the three injected collaborators: every getter reads the
    /// service afresh and every setter writes straight to it, so nothing is cached between a get
    /// and a set.
    /// </summary>
    public class LockSettings
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(LockSettings));
        /// <summary>
        /// Lock timer in seconds. It is returned when the lock options can't be recognised and
        /// written back when GetLockTimer reads 120. 60 s maps to LockAfterDimInterval 25000 ms and
        /// PreDimInterval 30000 ms.
        /// </summary>
        private const int DefaultLockTimer = 60;

        /// <summary>
        /// The collaborators are typed dynamic, so their members bind at run time; a missing member
        /// or mismatched argument shows up as a runtime binder exception, not a compile error.
        /// </summary>
        private readonly dynamic _FeatureListener;
        /// <summary>
        /// Target of every SetOptionByFeature write, and also passed into GetOptions for each read.
        /// </summary>
        private readonly dynamic _ClientCallBackLinkManager;
        private readonly dynamic _FeatureEvents;

        /// <summary>
        /// featureCallback is stored as the listener and clientBackendLinkManager as the link
        /// manager; no argument is checked for null here.
        /// </summary>
        public LockSettings(dynamic featureEvents, dynamic featureCallback, dynamic clientBackendLinkManager)
        {
            _FeatureEvents = featureEvents;
            _FeatureListener = featureCallback;
            _ClientCallBackLinkManager = clientBackendLinkManager;
        }

        /// <summary>
        /// Returns Fail with ServiceNotEnabled, Success when nothing needs to change, Success after
        /// a completed write, or Fail with ServiceFail or ServiceException. The last covers any
        /// exception thrown in the try block, including one from GetIsEnabled.
        /// </summary>
        public Result SetIsEnabled(bool value)
        {
            string enable = value ? "Enabling" : "Disabling";
            try
            {
                // The cast unboxes State.Value, so a null or non-bool value throws and ends in the
                // catch below as a ServiceException result.
                if (!(bool)Settings.Settings.State.Value)
                {
                    return SettingsChangeResult.Fail(FailCode.ServiceNotEnabled);
                }

                // GetIsEnabled returns false when the lock options aren't a recognised type, so a
                // request to disable then succeeds without any write.
                if (GetIsEnabled() == value)
                {
                    return SettingsChangeResult.Success();
                }

                Task task = _ClientCallBackLinkManager.SetOptionByFeature(
                    GetIntelFeatureType(IntelFeatureType.LOCK),
                    GetIntelFeatureProperty(IntelFeatureProperty.FeatureEnabled),
                    value,
                    GetIntelSettingAccessType(IntelSettingsAccessType.GLOBAL));

                // Checked before Wait because waiting on a faulted or canceled task throws; a task
                // that faults later throws from Wait instead and is handled by the catch block.
                if (task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled)
                {
                    return SettingsChangeResult.Fail(FailCode.ServiceFail, new DisplayableValue<string>("Failed to set the value for Walk Away Lock."));
                }

                task.Wait();

                // Any status other than RanToCompletion after Wait is treated as failure, logged
                // at Info level and returned as ServiceFail.
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + enable + " Walk Away Lock succeeded.");
                }
                else
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + enable + " Walk Away Lock failed.");
                    return SettingsChangeResult.Fail(FailCode.ServiceFail, new DisplayableValue<string>("Failed to set the value for Walk Away Lock."));
                }
            }
            catch (Exception e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + enable + " Walk Away Lock failed due to " + Plugin<ProximitySensor>.Instance.ServiceFullName + " exception", e);
                return SettingsChangeResult.Fail(FailCode.ServiceException, new DisplayableValue<string>("Failed to set the value for Walk Away Lock."));
            }

            return SettingsChangeResult.Success();
        }

        public bool GetIsEnabled()
        {
            // Reset is called on the listener before every read in this class; the set methods
            // later read the listener's ErrorType and ErrorDescription into their failure
            // messages.
            _FeatureListener.Reset();

            dynamic lockFeatures = _FeatureEvents.GetOptions(_ClientCallBackLinkManager, GetIntelFeatureType(IntelFeatureType.LOCK));

            // Any other result, including null, fails all three type checks and is reported as
            // disabled rather than raising an error.
            if (!(lockFeatures is HumanPresenceServiceClient.LockFeatures)
                && !(lockFeatures is ContextSensingClient.LockFeatures)
                && !(lockFeatures is Intel.Cst.Client.LockFeatures))
            {
                return false;
            }

            _Logger.Info(string.Format(
                "{0} - WAL Enabled: {1}",
                Plugin<ProximitySensor>.Instance.PluginIdentity,
                lockFeatures.WALEnabled));

            return lockFeatures.WALEnabled;
        }

        /// <summary>
        /// Unlike SetIsEnabled there is no try block here, so an exception from the State cast,
        /// from GetLockTimer or from the writes reaches the caller.
        /// </summary>
        public Result SetLockTimer(int value)
        {
            if (!(bool)Settings.Settings.State.Value)
            {
                return SettingsChangeResult.Fail(FailCode.ServiceNotEnabled);
            }

            if (GetLockTimer() == value)
            {
                return SettingsChangeResult.Success();
            }

            // Only reached when the State check passes and the current timer differs from the
            // request.
            return SetLockTimerInternal(value);
        }

        private Result SetLockTimerInternal(int value)
        {
            // Seconds to whole milliseconds, e.g. 60 becomes 60000.
            TimeSpan timeSpan = TimeSpan.FromSeconds(Convert.ToDouble(value));
            int lockTimerMilliseconds = (int)timeSpan.TotalMilliseconds;
            int lockAfterDimInterval;

            // Picks how long the lock waits after dimming. Only 30 and 20 get shorter intervals;
            // every other value, including 60, uses 25000 ms.
            switch (value)
            {
                case 30:
                    lockAfterDimInterval = 10000;
                    break;
                case 20:
                    lockAfterDimInterval = 5000;
                    break;
                default:
                    lockAfterDimInterval = 25000;
                    break;
            }

            // NotPresentDimTarget is written as 0 on every call, whatever the requested timer.
            int notPresentDimTarget = 0;

            dynamic setOptionTask = _ClientCallBackLinkManager.SetOptionByFeature(
                GetIntelFeatureType(IntelFeatureType.LOCK),
                GetIntelFeatureProperty(IntelFeatureProperty.LockAfterDimInterval),
                lockAfterDimInterval,
                GetIntelSettingAccessType(IntelSettingsAccessType.GLOBAL)
                );

            // A failure here returns before the other two options are written; the message carries
            // the listener's current ErrorType and ErrorDescription.
            if (setOptionTask.Status == TaskStatus.Faulted || setOptionTask.Status == TaskStatus.Canceled)
            {
                const ChangeResultFailReason errorType = ChangeResultFailReason.ServiceFail;
                string exceptionDes = string.Format("Failed to set the value for LockAfterDimInterval. {0} {1}", _FeatureListener.ErrorType, _FeatureListener.ErrorDescription);

                return FailCodeMapper.ServiceFailResult(PersistentSettings.ServiceType, errorType, new DisplayableValue<string>(exceptionDes));
            }

            // Without a surrounding try, a fault raised during Wait propagates to the caller
            // instead of becoming a result.
            setOptionTask.Wait();

            // PreDimInterval gets whatever is left of the timer after 5000 ms plus the
            // lock-after-dim interval. For example, 60 gives 60000 - 30000 = 30000, 30 gives 30000
            // - 15000 = 15000, and 20 gives 20000 - 10000 = 10000. Values under 30 other than 20
            // give a negative number, e.g. 10 gives -20000.
            setOptionTask = _ClientCallBackLinkManager.SetOptionByFeature(
                GetIntelFeatureType(IntelFeatureType.LOCK),
                GetIntelFeatureProperty(IntelFeatureProperty.PreDimInterval),
                lockTimerMilliseconds - (5000 + lockAfterDimInterval), // consider latency between dim and lock
                GetIntelSettingAccessType(IntelSettingsAccessType.GLOBAL)
                );

            if (setOptionTask.Status == TaskStatus.Faulted || setOptionTask.Status == TaskStatus.Canceled)
            {
                const ChangeResultFailReason errorType = ChangeResultFailReason.ServiceFail;
                string exceptionDes = string.Format("Failed to set the value for PreDimInterval. {0} {1}", _FeatureListener.ErrorType, _FeatureListener.ErrorDescription);

                return FailCodeMapper.ServiceFailResult(PersistentSettings.ServiceType, errorType, new DisplayableValue<string>(exceptionDes));
            }

            setOptionTask.Wait();

            // The three writes run in a fixed order, and a later failure leaves the earlier writes
            // in place on the service.
            setOptionTask = _ClientCallBackLinkManager.SetOptionByFeature(
                GetIntelFeatureType(IntelFeatureType.LOCK),
                GetIntelFeatureProperty(IntelFeatureProperty.NotPresentDimTarget),
                notPresentDimTarget,
                GetIntelSettingAccessType(IntelSettingsAccessType.GLOBAL)
                );

            if (setOptionTask.Status == TaskStatus.Faulted || setOptionTask.Status == TaskStatus.Canceled)
            {
                const ChangeResultFailReason errorType = ChangeResultFailReason.ServiceFail;
                string exceptionDes = string.Format("Failed to set the value for NotPresentDimTarget. {0} {1}", _FeatureListener.ErrorType, _FeatureListener.ErrorDescription);

                return FailCodeMapper.ServiceFailResult(PersistentSettings.ServiceType, errorType, new DisplayableValue<string>(exceptionDes));
            }

            setOptionTask.Wait();

            return SettingsChangeResult.Success();
        }

        /// <summary>
        /// Reverses SetLockTimerInternal by summing the stored intervals back into seconds. It
        /// returns DefaultLockTimer when the options can't be recognised, and it may write to the
        /// service when it reads 120.
        /// </summary>
        public int GetLockTimer()
        {
            _FeatureListener.Reset();

            dynamic lockFeatures = _FeatureEvents.GetOptions(_ClientCallBackLinkManager, GetIntelFeatureType(IntelFeatureType.LOCK));

            if (!(lockFeatures is HumanPresenceServiceClient.LockFeatures)
                && !(lockFeatures is ContextSensingClient.LockFeatures)
                && !(lockFeatures is Intel.Cst.Client.LockFeatures))
            {
                return DefaultLockTimer;
            }

            // Adds back the same 5000 ms used when writing, e.g. 25000 + 30000 + 5000 = 60000 ms
            // for a 60 s timer.
            int duration = lockFeatures.LockAfterDimInterval + Convert.ToInt32(lockFeatures.PreDimInterval) + 5000;

            // Convert.ToInt32 rounds the fractional seconds to the nearest integer, with halves
            // going to the even neighbour, so 60500 ms gives 60 and 61500 ms gives 62.
            int value = Convert.ToInt32(TimeSpan.FromMilliseconds(Convert.ToDouble(duration)).TotalSeconds);

            _Logger.Debug(string.Format(
                "{0} - Return Value of LockAfterDimInterval: {1}",
                Plugin<ProximitySensor>.Instance.PluginIdentity,
                lockFeatures.LockAfterDimInterval));

            _Logger.Debug(string.Format(
                "{0} - Return Value of PreDimInterval: {1}",
                Plugin<ProximitySensor>.Instance.PluginIdentity,
                lockFeatures.PreDimInterval));

            _Logger.Debug(string.Format(
                "{0} - Return Value in milliseconds: {1}",
                Plugin<ProximitySensor>.Instance.PluginIdentity,
                duration));

            _Logger.Debug(string.Format(
                "{0} - Return Value in seconds: {1}",
                Plugin<ProximitySensor>.Instance.PluginIdentity,
                value));

            // Detect latency issues on reading Lock Timer and automatically change it to the default value
            if (value == 120)
            {
                // The reset calls SetLockTimerInternal, not SetLockTimer, because SetLockTimer
                // would call GetLockTimer again and could loop on the same reading; this path also
                // skips the State check and the unchanged-value check.
                _Logger.Info(string.Format(
                    "{0} - Detected latency Value of Lock Timer in Seconds: {1}. Automatically adjusted to default Value of Lock Timer in Seconds: {2}",
                    Plugin<ProximitySensor>.Instance.PluginIdentity,
                    value,
                    DefaultLockTimer));

                // Reset Lock Timer to default value
                if (SetLockTimerInternal(DefaultLockTimer) is FailResult failResult)
                {
                    _Logger.Warn(string.Format(
                        "{0} - Settings failed to change with {1}",
                        Plugin<ProximitySensor>.Instance.PluginIdentity,
                        failResult.Reason));
                }
                else
                {
                    // Only a successful reset replaces the reading; if the reset fails, the
                    // warning is logged and 120 is still returned.
                    value = DefaultLockTimer;
                }
            }
            else
            {
                _Logger.Info(string.Format(
                    "{0} - Return Value of Lock Timer in Seconds: {1}",
                    Plugin<ProximitySensor>.Instance.PluginIdentity,
                    value));
            }

            return value;
        }

        /// <summary>
        /// Writes the external-monitor flag in a fixed order: lock, then wake, then adaptive
        /// dimming for Cst or ContextSensing sensors, then onlooker detection on Client platforms.
        /// Any failure returns at once and leaves the earlier writes applied.
        /// </summary>
        public Result SetIsExternalMonitorEnabled(bool value)
        {
            if (!(bool)Settings.Settings.State.Value)
            {
                return SettingsChangeResult.Fail(FailCode.ServiceNotEnabled);
            }

            if (GetIsExternalMonitorEnabled() == value)
            {
                return SettingsChangeResult.Success();
            }

            if (value)
            {
                // The notification counter is reset only when turning the option on; turning it
                // off leaves the counter as it is.
                PersistentSettings.ExtMonitorConnectedCounter = 0;
                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Presence Detection: External monitor notification counter reset to 0");
            }

            // If the link manager is null, task is null: both status checks compare null and are
            // false, Wait is skipped, and the completion check fails, so the method returns
            // ServiceFail.
            Task task = _ClientCallBackLinkManager?.SetOptionByFeature(
                GetIntelFeatureType(IntelFeatureType.LOCK),
                GetIntelFeatureProperty(IntelFeatureProperty.EnableWithExtMonitor),
                value,
                GetIntelSettingAccessType(IntelSettingsAccessType.GLOBAL));

            if (task?.Status == TaskStatus.Faulted || task?.Status == TaskStatus.Canceled)
            {
                return SettingsChangeResult.Fail(FailCode.ServiceFail, new DisplayableValue<string>("Failed to set the value for Enable Lock with External Monitor."));
            }

            task?.Wait();

            if (task?.Status == TaskStatus.RanToCompletion)
            {
                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Value change for lock with external monitor succeeded.");
            }
            else
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Value change for lock with external monitor failed.");
                return SettingsChangeResult.Fail(FailCode.ServiceFail, new DisplayableValue<string>("Failed to set the value for Enable Lock with External Monitor."));
            }

            // The same flag is written to the wake feature so that it matches lock;
            // GetIsExternalMonitorEnabled only reports true when both are set.
            task = _ClientCallBackLinkManager?.SetOptionByFeature(
                GetIntelFeatureType(IntelFeatureType.WAKE),
                GetIntelFeatureProperty(IntelFeatureProperty.EnableWithExtMonitor),
                value,
                GetIntelSettingAccessType(IntelSettingsAccessType.GLOBAL));

            if (task?.Status == TaskStatus.Faulted || task?.Status == TaskStatus.Canceled)
            {
                return SettingsChangeResult.Fail(FailCode.ServiceFail, new DisplayableValue<string>("Failed to set the value for Enable Wake with External Monitor."));
            }

            task?.Wait();

            if (task?.Status == TaskStatus.RanToCompletion)
            {
                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Value change for wake with external monitor succeeded.");
            }
            else
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Value change for wake with external monitor failed.");
                return SettingsChangeResult.Fail(FailCode.ServiceFail, new DisplayableValue<string>("Failed to set the value for Enable Wake with External Monitor."));
            }

            // This sensor-type gate matches the one in GetIsExternalMonitorEnabled, so the getter
            // reads back the same set of features this method writes.
            if (PersistentSettings.InternalSensorType == SensorType.Cst || PersistentSettings.InternalSensorType == SensorType.ContextSensing)
            {
                dynamic adaptiveDimmingTask = _ClientCallBackLinkManager?.SetOptionByFeature(
                    GetIntelFeatureType(IntelFeatureType.ADAPTIVEDIMMING),
                    GetIntelFeatureProperty(IntelFeatureProperty.EnableAdaptiveDimmingWithExternalMonitor),
                    value,
                    GetIntelSettingAccessType(IntelSettingsAccessType.GLOBAL)
                );

                if (adaptiveDimmingTask?.Status == TaskStatus.Faulted || adaptiveDimmingTask?.Status == TaskStatus.Canceled)
                {
                    return SettingsChangeResult.Fail(FailCode.ServiceFail, new DisplayableValue<string>("Failed to set the value for Enable AdaptiveDimming with External Monitor."));
                }

                adaptiveDimmingTask?.Wait();

                if (adaptiveDimmingTask?.Status == TaskStatus.RanToCompletion)
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Value change for AdaptiveDimming with external monitor succeeded.");
                }
                else
                {
                    _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Value change for AdaptiveDimming with external monitor failed.");
                    return SettingsChangeResult.Fail(FailCode.ServiceFail, new DisplayableValue<string>("Failed to set the value for Enable AdaptiveDimming with External Monitor."));
                }

                // Onlooker detection is written only on Client platforms, nested inside the
                // sensor-type gate.
                if (PersistentSettings.PlatformType == PlatformType.Client)
                {
                    dynamic onlookerDetectionTask = _ClientCallBackLinkManager.SetOptionByFeature(
                        GetIntelFeatureType(IntelFeatureType.ONLOOKERDETECTION),
                        GetIntelFeatureProperty(IntelFeatureProperty.EnableOnlookerDetectionWithExternalMonitor),
                        value,
                        GetIntelSettingAccessType(IntelSettingsAccessType.GLOBAL)
                    );

                    if (onlookerDetectionTask?.Status == TaskStatus.Faulted || onlookerDetectionTask?.Status == TaskStatus.Canceled)
                    {
                        return SettingsChangeResult.Fail(FailCode.ServiceFail, new DisplayableValue<string>("Failed to set the value for Enable AdaptiveDimming with External Monitor."));
                    }

                    onlookerDetectionTask?.Wait();

                    if (onlookerDetectionTask?.Status == TaskStatus.RanToCompletion)
                    {
                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Value change for OnLooker with external monitor succeeded.");
                    }
                    else
                    {
                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Value change for OnLooker with external monitor failed.");
                        return SettingsChangeResult.Fail(FailCode.ServiceFail, new DisplayableValue<string>("Failed to set the value for Enable AdaptiveDimming with External Monitor."));
                    }
                }
            }

            return SettingsChangeResult.Success();
        }

        /// <summary>
        /// Reads the features in the same order as the setter and returns their AND. Any feature
        /// object of an unrecognised type makes the whole result false, which a disable request
        /// then treats as already unchanged.
        /// </summary>
        public bool GetIsExternalMonitorEnabled()
        {
            _FeatureListener.Reset();

            dynamic lockFeatures = _FeatureEvents.GetOptions(_ClientCallBackLinkManager, GetIntelFeatureType(IntelFeatureType.LOCK));

            if (!(lockFeatures is HumanPresenceServiceClient.LockFeatures)
                && !(lockFeatures is ContextSensingClient.LockFeatures)
                && !(lockFeatures is Intel.Cst.Client.LockFeatures))
            {
                return false;
            }

            _Logger.Info(string.Format(
                "{0} - EnableLockWithExternalMonitor: {1}",
                Plugin<ProximitySensor>.Instance.PluginIdentity,
                lockFeatures.EnableLockWithExternalMonitor));

            // Lock's value has been logged but not yet used; the result is decided only after all
            // the applicable features are read.
            dynamic wakeFeatures = _FeatureEvents.GetOptions(_ClientCallBackLinkManager, GetIntelFeatureType(IntelFeatureType.WAKE));

            if (!(wakeFeatures is HumanPresenceServiceClient.WakeFeatures)
                && !(wakeFeatures is ContextSensingClient.WakeFeatures)
                && !(wakeFeatures is Intel.Cst.Client.WakeFeatures))
            {
                return false;
            }

            _Logger.Info(string.Format(
                "{0} - EnableWakeWithExternalMonitor: {1}",
                Plugin<ProximitySensor>.Instance.PluginIdentity,
                wakeFeatures.EnableWakeWithExternalMonitor));

            if (PersistentSettings.InternalSensorType == SensorType.Cst || PersistentSettings.InternalSensorType == SensorType.ContextSensing)
            {
                dynamic adaptiveDimmingFeatures = _FeatureEvents.GetOptions(_ClientCallBackLinkManager, GetIntelFeatureType(IntelFeatureType.ADAPTIVEDIMMING));

                // Only two client types are accepted for adaptive dimming, so a sensor backend
                // providing the third type makes this getter return false.
                if (!(adaptiveDimmingFeatures is ContextSensingClient.AdaptiveDimmingFeatures)
                    && !(adaptiveDimmingFeatures is Intel.Cst.Client.AdaptiveDimmingFeatures))
                {
                    return false;
                }

                _Logger.Info(string.Format(
                    "{0} - EnableAdaptiveDimmingWithExternalMonitor: {1}",
                    Plugin<ProximitySensor>.Instance.PluginIdentity,
                    adaptiveDimmingFeatures.EnableAdaptiveDimmingWithExternalMonitor));

                if (PersistentSettings.PlatformType == PlatformType.Client)
                {
                    dynamic onlookerDetectionFeatures = _FeatureEvents.GetOptions(_ClientCallBackLinkManager, GetIntelFeatureType(IntelFeatureType.ONLOOKERDETECTION));
                    // Logs the raw feature object before its type is checked, so an unrecognised
                    // result is still recorded.
                    _Logger.Info(onlookerDetectionFeatures);

                    if (!(onlookerDetectionFeatures is Intel.Cst.Client.OnlookerDetectionFeatures))
                    {
                        return false;
                    }

                    _Logger.Info(string.Format(
                        "{0} - EnableOnLookerWithExternalMonitor: {1}",
                        Plugin<ProximitySensor>.Instance.PluginIdentity,
                        onlookerDetectionFeatures.EnableOnlookerDetectionWithExternalMonitor));

                    // On Client platforms all four flags must be true for the option to count as
                    // enabled.
                    return lockFeatures.EnableLockWithExternalMonitor && wakeFeatures.EnableWakeWithExternalMonitor
                        && adaptiveDimmingFeatures.EnableAdaptiveDimmingWithExternalMonitor
                        && onlookerDetectionFeatures.EnableOnlookerDetectionWithExternalMonitor;
                }

                return lockFeatures.EnableLockWithExternalMonitor && wakeFeatures.EnableWakeWithExternalMonitor
                    && adaptiveDimmingFeatures.EnableAdaptiveDimmingWithExternalMonitor;
            }

            // Sensors other than Cst and ContextSensing are judged on lock and wake alone.
            return lockFeatures.EnableLockWithExternalMonitor && wakeFeatures.EnableWakeWithExternalMonitor;
        }
    }
}
