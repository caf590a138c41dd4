/*
 * Holds the feature-state helpers of the ProximitySensor plugin. Two snooze timer callbacks end a
 * snooze by disposing their timer and signalling the settings or toast handler. The startup mode
 * of the Intel service is resolved, preferring the helper service's mode on EMA platforms. Refresh
 * methods work out an effective enabled flag from persisted user choices and snooze state, push it
 * to the human-presence client and return its result. Read-back methods report the client's live
 * flags, and small utilities parse XML, check where a request came from and recognise Intel error
 * exceptions. Most methods read the shared PersistentSettings, so their outcome follows whatever
 * those settings hold when called.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Xml;
using System.Xml.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.OnLookerDetection;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Enterprise.Client.Framework.Scheduler;
using Intel.Cst.Client;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    /// <summary>
    /// ProximitySensor plugin
    /// </summary>
    public sealed partial class ProximitySensor : Plugin<ProximitySensor>, Contract.ProximitySensor.IProximitySensor
    {
        /// <summary>
        /// Logger reference
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ProximitySensor));

        /// <summary>
        /// Platform type, evaluated once
        /// </summary>
        private static readonly Lazy<PlatformType> _Platform = new Lazy<PlatformType>(() => DetectPlatform());

        /// <summary>
        /// SensorType type, evaluated once
        /// </summary>
        private static readonly Lazy<SensorType> _SensorType = new Lazy<SensorType>(() => DetectSensor());

        /// <summary>
        /// Ends the WAL snooze: the timer is disposed and its field cleared before SettingsHandler
        /// is signalled, so the field is already null by the time the snooze-end handling runs.
        /// </summary>
        private void WALSnoozeCallBack(object state)
        {
            walSnoozeCallbackTimer.Dispose();
            walSnoozeCallbackTimer = null;
            SettingsHandler.SnoozeTimerCallback(true);
            _Logger.Info($"Event {SchedulerEventType.WALSnoozeTimer} unregistered successfully");
        }

        /// <summary>
        /// Same pattern for the on-looker detection snooze, except the end of the snooze is
        /// signalled to OnLookerToastActions.
        /// </summary>
        private void ODSnoozeCallBack(object state)
        {
            odSnoozeCallbackTimer.Dispose();
            odSnoozeCallbackTimer = null;
            OnLookerToastActions.ODSnoozeTimerCallback(true);
            _Logger.Info($"Event {SchedulerEventType.ODSnoozeTimer} unregistered successfully");
        }

        /// <summary>
        /// Get intel service start up type
        /// </summary>
        /// <returns>intel service startup type</returns>
        private ServiceStartMode GetIntelServiceStartupType()
        {
            // The main service's mode is read first and is returned on every non-EMA platform, and
            // also on EMA when the helper lookup throws or reports Manual.
            ServiceStartMode serviceStartMode = ProximitySensorConfiguration.WindowsServiceManager.GetServiceStartMode();
            _Logger.Info($"{PluginIdentity} - Startup type of intel service is {serviceStartMode}.");

            if (PersistentSettings.PlatformType != PlatformType.EMA)
            {
                return serviceStartMode;
            }

            #region Handle ICST Helper service
            // On EMA, the helper's mode wins unless it is Manual; for example, main Automatic with
            // helper Disabled returns Disabled, while main Automatic with helper Manual returns
            // Automatic.
            try
            {
                ServiceStartMode helperServiceStartMode = ProximitySensorConfiguration.WindowsServiceManager.GetHelperServiceStartMode();
                _Logger.Info($"{PluginIdentity} - Startup type of helper service is {helperServiceStartMode}.");


                //If ICST helper service is not manual service start up type, use helper service start up type.
                if (helperServiceStartMode != ServiceStartMode.Manual)
                {
                    return helperServiceStartMode;
                }
            }
            catch (Exception ex) // service not available on the device
            {
                // A failed helper query is logged at Info level rather than rethrown, so control
                // falls through to return the main service's mode.
                _Logger.Info($"{PluginIdentity} - ICST helper service not found on the device. " + ex.Message);
            }
            #endregion

            return serviceStartMode;
        }

        /// <summary>
        /// Try Stop snooze for On-Lookers if necessary
        /// </summary>
        private void TryStopODSnooze()
        {
            // The stored category is cast to SensorCategory, and stopping is attempted only for
            // TOF; any other category returns at once without touching the service.
            if ((SensorCategory)PersistentSettings.SensoryCategory != SensorCategory.TOF)
            {
                return;
            }

            try
            {
                // The service must be both installed and running before the snooze is stopped; if
                // either check fails, the method returns silently.
                if (!ProximitySensorConfiguration.WindowsServiceManager.IsServiceAvailable())
                {
                    return;
                }

                if (ProximitySensorConfiguration.WindowsServiceManager.GetCurrentServiceStatus() !=
                    ServiceControllerStatus.Running)
                {
                    return;
                }

                if (PersistentSettings.IsODSnoozeActive)
                {
                    // The boolean from StopSnooze only shapes the log message; an unsuccessful
                    // stop does not change what happens next.
                    bool isSnoozeStopped = OnLookerToastActions.StopSnooze();
                    _Logger.Info($"{Instance.PluginIdentity} - ODSnooze: On Looker Detection Snooze is stopped " +
                                 $"{(isSnoozeStopped ? "successfully" : "unsuccessful")}.");
                }
            }
            catch (Exception ex)
            {
                // Every exception from the checks or the stop call is logged and swallowed, so
                // callers never see a failure from this method.
                _Logger.Error("Exception occurred in StopODSnoozeIfSupported() method.", ex);
            }
        }

        /// <summary>
        /// Refreshes the On-Looker state.
        /// </summary>
        /// <returns>Result.Success if successful, FailResult otherwise.</returns>
        public Result RefreshOnlookerState()
        {
            // The user's own toggle is the starting value, and each later check can only turn it
            // off. For example, a user toggle of true with selection ENABLED but an active OD
            // snooze sends false to the client.
            bool isEnabled = PersistentSettings.IsOnlookerEnabledByUser;
            _Logger.Info($"{Instance.PluginIdentity} - Refreshing onlooker state: enabled by user = {isEnabled}");
            if (PersistentSettings.OnLookerUserselection != SettingsValueType.ENABLED)
            {
                _Logger.Info($"{Instance.PluginIdentity} - Refreshing onlooker state: disabled due to TOF external sensor");
                isEnabled = false;
            }
            if (PersistentSettings.IsODSnoozeActive)
            {
                _Logger.Info($"{Instance.PluginIdentity} - Refreshing onlooker state: disabled due to OD snooze");
                isEnabled = false;
            }

            // The client's return value is held as dynamic and returned as a Result; a FailResult
            // is logged with its Reason but is still passed back so the caller can act on it.
            dynamic result = ProximitySensorConfiguration.HumanPresenceClient.OnLookerDetectionSettings.SetIsEnabled(isEnabled);
            if (result is FailResult failResult)
            {
                _Logger.Warn($"{Instance.PluginIdentity} - Refreshing onlooker state failed to change with {failResult.Reason}");
            }

            return result;
        }

        /// <summary>
        /// Refreshes the Adaptive Dimming state.
        /// </summary>
        /// <returns>Result.Success if successful, FailResult otherwise.</returns>
        public Result RefreshAdaptiveDimmingState()
        {
            // Same rule as the on-looker refresh, but an OD snooze is not considered, so only the
            // user toggle and the stored selection decide the flag.
            bool isEnabled = PersistentSettings.IsAdaptiveDimmingEnabledByUser;
            _Logger.Info($"{Instance.PluginIdentity} - Refreshing adaptive dimming state: enabled by user = {isEnabled}");
            if (PersistentSettings.AdaptiveDimmingUserselection != SettingsValueType.ENABLED)
            {
                _Logger.Info($"{Instance.PluginIdentity} - Refreshing adaptive dimming state: disabled due to TOF external sensor");
                isEnabled = false;
            }

            dynamic result = ProximitySensorConfiguration.HumanPresenceClient.AdaptiveDimmingSettings.SetIsEnabled(isEnabled);
            if (result is FailResult failResult)
            {
                _Logger.Warn($"{Instance.PluginIdentity} - Refreshing adaptive dimming state failed to change with {failResult.Reason}");
            }

            return result;
        }

        /// <summary>
        /// Returns whether the On-Looker detection feature looks enabled according to settings from HPD service.
        /// </summary>
        public bool OnlookerLooksEnabled()
        {
            // Reads the live flag from the human-presence client, not the persisted user choice,
            // so the answer can differ from PersistentSettings, for instance after a refresh
            // returned a FailResult.
            if (ProximitySensorConfiguration.HumanPresenceClient.OnLookerDetectionSettings.GetIsEnabled())
            {
                _Logger.Info($"{Instance.PluginIdentity} - onlooker looks enabled since it is actually enabled");
                return true;
            }
            _Logger.Info($"{Instance.PluginIdentity} - onlooker looks disabled since it is actually disabled");
            return false;
        }

        /// <summary>
        /// Returns whether the Adaptive Dimming feature looks enabled according to settings from HPD service.
        /// </summary>
        public bool AdaptiveDimmingLooksEnabled()
        {
            // Like the on-looker check, this reports the client's current adaptive dimming flag
            // and ignores the persisted settings.
            if (ProximitySensorConfiguration.HumanPresenceClient.AdaptiveDimmingSettings.GetIsEnabled())
            {
                _Logger.Info($"{Instance.PluginIdentity} - adaptive dimming looks enabled since it is actually enabled");
                return true;
            }
            _Logger.Info($"{Instance.PluginIdentity} - adaptive dimming looks disabled since it is actually disabled");
            return false;
        }

        /// <summary>
        /// Parses the text into element.
        /// </summary>
        /// <param name="text">XML in string.</param>
        /// <returns>XML element. Null otherwise.</returns>
        private static XElement ParseXML(string text)
        {
            using (StringReader stringReader = new StringReader(text))
            {
                // A null XmlResolver stops the reader from fetching external resources; malformed
                // or empty text makes XDocument.Load throw rather than return null.
                using (XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { XmlResolver = null }))
                {
                    return XDocument.Load(xmlReader).Root;
                }
            }
        }

        /// <summary>
        /// Checks whether the current request is internal request or not.
        /// </summary>
        /// <returns>
        /// <c>True</c> for internal requests,
        /// <c>False</c> otherwise.
        /// </returns>
        private bool IsInternalRequest()
        {
            // Only the boolean from IsExternal decides the result; the context it returns through
            // the out parameter is not used.
            return !RequestContext.IsExternal(out ExternalRequestContext context);
        }

        /// <summary>
        /// Checks if the given exception is IntelErrorException
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private bool IsIntelErrorException(Exception ex)
        {
            // Three separate Intel exception types count as Intel errors, and each is logged with
            // its error type; the client exceptions spell that member errorType. Any other
            // exception, or null, matches no case and yields false.
            switch (ex)
            {
                case ErrorException error:
                    _Logger.Debug($"IsIntelErrorException() ErrorType {error.ErrorType}");
                    return true;
                case HumanPresenceServiceClient.ErrorException error:
                    _Logger.Debug($"IsIntelErrorException() ErrorType {error.errorType}");
                    return true;
                case ContextSensingClient.ErrorException error:
                    _Logger.Debug($"IsIntelErrorException() ErrorType {error.errorType}");
                    return true;
            }
            return false;
        }

    }
}
