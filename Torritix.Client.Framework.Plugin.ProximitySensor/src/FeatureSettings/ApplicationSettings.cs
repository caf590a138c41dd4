/*
 * Reads and writes application-level options of a proximity sensor backend through dynamically
 * typed collaborators, with each write tagged as a global APPLICATION-feature option. The main
 * flow is SetPrivacyEnabled: it reads the current state via GetPrivacyEnabled, then picks a write
 * path by sensor type, and refreshes the persistent cache only on success. The IR camera path
 * first writes the BIOS CameraVisionSensing attribute and then the backend, rolling the attribute
 * back if the backend call faults or is canceled. The backend's PrivacyEnabled property is kept as
 * the inverse of the public value on both the read and the write side.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using System;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.FeatureSettings
{
    public class ApplicationSettings
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ApplicationSettings));
        /// <summary>
        /// All three collaborators are dynamic, so member lookups on them are bound at run time and
        /// a missing member fails only when it is called.
        /// </summary>
        private readonly dynamic _ClientCallBackLinkManager;
        private readonly dynamic _FeatureEvents;
        private readonly dynamic _FeatureListener;

        /// <summary>
        /// The featureCallback argument is stored as _FeatureListener, which is reset before every
        /// privacy read.
        /// </summary>
        public ApplicationSettings(dynamic featureEvents, dynamic featureCallback, dynamic clientBackendLinkManager)
        {
            _FeatureEvents = featureEvents;
            _FeatureListener = featureCallback;
            _ClientCallBackLinkManager = clientBackendLinkManager;
        }

        public string ApplicationName 
        { 
            get => "TorritixInc.RalveZa";

            set
            {
                // When the link manager is null the null-conditional call is skipped, yet the
                // update is still logged as done.
                _ClientCallBackLinkManager?.SetOptionByFeature(
                        SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION),
                        SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.AppName),
                        value,
                        SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));

                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Application name is updated.");
            }
        }

        public Result SetMonitorApp(bool value)
        {
            // The result is Success even when the link manager is null and nothing was written.
            _ClientCallBackLinkManager?.SetOptionByFeature(
                    SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION),
                    SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.MonitorApp),
                    value,
                    SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));

            return SettingsChangeResult.Success();
        }

        [ExcludeFromCodeCoverage]
        public Result SetPrivacyEnabled(bool value)
        {
            // The text is inverted relative to value, so value true logs "Disabling".
            string logStatus = (value ? "Disabling" : "Enabling");

            try
            {
                bool currentValue = GetPrivacyEnabled();
                // Only HPD_WithIRCamera sensors touch the BIOS attribute; every other sensor type
                // writes the backend option alone.
                Result result = (PersistentSettings.InternalSensorType == SensorType.HPD_WithIRCamera)
                                ? SetCameraBasedDetectionAndBiosAttr(currentValue, value, logStatus)
                                : SetCameraBasedDetectionWithoutBiosAttr(value, logStatus);

                // The cache changes only on a SuccessResult, so a failed or rolled-back write
                // leaves the earlier cached value in place.
                if (result is SuccessResult)
                {
                    PersistentSettings.PrivacyEnabledCache = value;
                }
                return result;
            }
            catch (Exception e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + logStatus + " Privacy enabled failed due to " + Plugin<ProximitySensor>.Instance.ServiceFullName + " exception", e);
            }
            // Reached only after an exception, from the read or from either write path, has been
            // caught and logged.
            return SettingsChangeResult.Fail(FailCode.SettingNotSetError, new DisplayableValue<string>("Failed to set the value for Privacy enabled."));
        }

        public bool GetPrivacyEnabled()
        {
            _FeatureListener.Reset();
            // Only the three known AppFeatures types are accepted; null or any other result makes
            // the method report false.
            dynamic readResult = _FeatureEvents.GetOptions(_ClientCallBackLinkManager, SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION));
            if (!(readResult is HumanPresenceServiceClient.AppFeatures) && !(readResult is ContextSensingClient.AppFeatures) && !(readResult is Intel.Cst.Client.AppFeatures))
            {
                return false;
            }

            _Logger.Info(string.Format("{0} - Privacy Enabled: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, readResult.PrivacyEnabled));
            // The backend value is negated, so a backend PrivacyEnabled of false is returned as
            // true. This matches the !value sent on the write paths.
            return !readResult.PrivacyEnabled;
        }

        private Result SetCameraBasedDetectionAndBiosAttr(bool currentValue, bool value, string logStatus)
        {
            // An empty or missing BIOS setting aborts with SettingError before anything is
            // written.
            if (string.IsNullOrEmpty(SettingsExtensions.GetSetting("IBiosAttributes.Settings.CameraVisionSensing")))
            {
                return SettingsChangeResult.Fail(FailCode.SettingError);
            }
            // The BIOS attribute is written before the backend, so a backend failure below has to
            // undo it.
            Result result = SetBiosAttrCamSensing(value);
            if (!SettingsChangeResultEx.IsSucceeded(result))
            {
                return result;
            }

            string camSensingBiosAttrValue = (value ? "Enabled" : "Disabled");
            // Pauses 200 ms after the BIOS write succeeds and before the backend call starts.
            System.Threading.Thread.Sleep(200);
            // For value true the BIOS attribute becomes "Enabled" and the backend PrivacyEnabled
            // is sent as false.
            Task task = _ClientCallBackLinkManager.SetOptionByFeature(
                SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION),
                SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.PrivacyEnabled),
                !value,
                SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));

            // The task is waited on first, so a task that faults or is canceled at any point is
            // treated as failure here and the BIOS attribute is rolled back below.
            try
            {
                task.Wait();
            }
            catch (AggregateException e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + logStatus + " PrivacyEnabled failed.", e);
            }
            if (task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled)
            {
                //Reset BiosAttribute plugin, if Privacy API fails 
                string camSensingOtherValue = (!value ? "Enabled" : "Disabled");
                if (SettingsChangeResultEx.IsSucceeded(SettingsExtensions.SetSetting("IBiosAttributes.Settings.CameraVisionSensing", camSensingOtherValue)))
                {
                    _Logger.Info("CameraVisionSensing setting value in BIOSAttributes plugin is reset. Value set: " + camSensingOtherValue);
                }
                else
                {
                    _Logger.Error("CameraVisionSensing setting value in BIOSAttributes plugin is not reset.");
                }

                // This failure is returned whether or not the rollback succeeded; the rollback
                // outcome appears only in the log.
                return SettingsChangeResult.Fail(FailCode.SettingsWriteError, new DisplayableValue<string>("Failed to set the value for Privacy " + camSensingBiosAttrValue + "."));
            }

            // The task has already finished by this point, so this call returns at once.
            task.Wait();
            if (task.Status == TaskStatus.RanToCompletion)
            {
                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + logStatus + " PrivacyEnabled succeeded.");
            }

            return SettingsChangeResult.Success();
        }

        public Result SetCameraBasedDetectionWithoutBiosAttr(bool value, string logStatus)
        {
            // Unlike the BIOS path, the status is checked before any wait.
            Task task = _ClientCallBackLinkManager.SetOptionByFeature(
               SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.APPLICATION),
               SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.PrivacyEnabled),
               !value,
               SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));

            // Only a task that has already faulted or been canceled is caught here. A fault that
            // happens later surfaces as an AggregateException from Wait below, which
            // SetPrivacyEnabled catches and turns into a failure.
            if (task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled)
            {
                return SettingsChangeResult.Fail(FailCode.SettingsWriteError, new DisplayableValue<string>("Failed to set the value for Privacy Enabled."));
            }

            task.Wait();
            if (task.Status == TaskStatus.RanToCompletion)
            {
                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + logStatus + " PrivacyEnabled succeeded.");
            }
            return SettingsChangeResult.Success();
        }

        private Result SetBiosAttrCamSensing(bool value)
        {
            // Maps true to "Enabled" and false to "Disabled", the same strings the rollback uses.
            string camSensingValue = (value ? "Enabled" : "Disabled");
            Result camSensingResult = SettingsExtensions.SetSetting("IBiosAttributes.Settings.CameraVisionSensing", camSensingValue);

            if (SettingsChangeResultEx.IsSucceeded(camSensingResult))
            {
                _Logger.Info("CameraVisionSensing setting in BIOSAttributes plugin is set successfully. Value set: " + camSensingValue);
                return SettingsChangeResult.Success();
            }
            if (SettingsChangeResultEx.IsFailed(camSensingResult, out DisplayableValue<string>? reason))
            {
                _Logger.Error(string.Format("Failed to set CameraVisionSensing setting in BIOSAttributes plugin and so CameraBasedDetection is not set. Reason: {0}", reason));
                // A CameraBasedDetectEnabled failure is passed through unchanged; any other
                // failure is rewrapped as FailedToSetCamSensing with the reason in its text.
                if ((camSensingResult as FailResult).Code == FailCode.CameraBasedDetectEnabled)
                {
                    return camSensingResult;
                }
                return SettingsChangeResult.Fail(FailCode.FailedToSetCamSensing, new DisplayableValue<string>(string.Format("Failed to set CameraVisionSensing setting in BIOSAttributes plugin and so CameraBasedDetection is not set. Reason: {0}", reason)));
            }
            // A result that is neither succeeded nor failed by these helpers is returned as is,
            // and the caller then stops because it is not a success.
            return camSensingResult;
        }
    }
}
