/*
 * Receives callbacks from the context sensing client and turns them into logging, persisted
 * counters, telemetry, toasts and plugin state changes. OnSuccess and OnError record the outcome
 * of a request in Success, ErrorType and ErrorDescription. OnError also signals a
 * ManualResetEvent, which Reset clears before the next request. OnEvent handles walk-away events:
 * lock events bump a persisted counter and send it as telemetry. Wake events may raise a
 * one-button toast through SendWOAEventToast, limited by a persisted counter, the enabled state of
 * both features, and the onboarding and first-toast flags.
 */
using ContextSensingClient;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.TelemetryNotifications;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.ICSSLibrary
{
    /// <summary>
    /// Custom class to receive events from CSS Service
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FeatureListener : IFeatureCallBackListener
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(FeatureListener));

        /// <summary>
        /// The feature response
        /// </summary>
        private readonly ManualResetEvent _FeatureResponse;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="FeatureListener" /> is success.
        /// </summary>
        /// <value>
        ///   <c>true</c> if success; otherwise, <c>false</c>.
        /// </value>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the type of the error.
        /// </summary>
        /// <value>
        /// The type of the error.
        /// </value>
        public string ErrorType { get; set; }

        /// <summary>
        /// Gets or sets the error description.
        /// </summary>
        /// <value>
        /// The error description.
        /// </value>
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureListener" /> class.
        /// </summary>
        public FeatureListener()
        {
            // Created unsignaled; the following Reset also sets Success to false, so a fresh
            // listener reports no outcome yet.
            _FeatureResponse = new ManualResetEvent(false);
            Reset();
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Prepares the listener for a new request by clearing Success and returning the event
            // to unsignaled; ErrorType and ErrorDescription keep any values from an earlier
            // OnError.
            Success = false;
            _FeatureResponse.Reset();
        }

        /// <summary>
        /// Called when [success].
        /// </summary>
        /// <param name="featureType">Type of the feature.</param>
        /// <param name="responseType">Type of the response.</param>
        public void OnSuccess(FeatureType featureType, ResponseType responseType)
        {
            // Success is set for every response type, but only the enable and disable responses
            // are logged; this method does not signal the event, only OnError does.
            Success = true;
            switch (responseType)
            {
                case ResponseType.EnableSuccess:
                    _Logger.Info(string.Format("{0} - Feature Type: {1}, Response Status: Enable Success", Plugin<ProximitySensor>.Instance.PluginIdentity, featureType));
                    break;

                case ResponseType.DisableSuccess:
                    _Logger.Info(string.Format("{0} - Feature Type: {1}, Response Status: Disable Success", Plugin<ProximitySensor>.Instance.PluginIdentity, featureType));
                    break;
            }
        }

        /// <summary>
        /// Called when [event].
        /// </summary>
        /// <param name="featureType">Type of the feature.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="eventPayload">The event payload.</param>
        public void OnEvent(FeatureType featureType, EventType eventType, object eventPayload)
        {
            // Only three event types are handled, and any other type falls through every branch
            // and is ignored; a detected walk-away is only logged.
            if (eventType == EventType.WalkAwayDetected)
            {
                _Logger.Info(string.Format("{0} - Event Type: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));
            }
            else if (eventType == EventType.WalkAwayLockEvent)
            {
                _Logger.Info(string.Format("{0} - Event Type: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));
                // The lock counter is persisted and grows by one per lock event; the new total,
                // for example 5 after the fifth event, is sent as telemetry as an unsigned 32-bit
                // value.
                PersistentSettings.WALEventCount = PersistentSettings.WALEventCount + 1;
                _Logger.Info(string.Format("{0} - WAL Event Count: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, PersistentSettings.WALEventCount));
                TelemetryNotifier.SendWALTelemetryData(Convert.ToUInt32(PersistentSettings.WALEventCount));
            }
            else if (eventType == EventType.WalkAwayWakeEvent)
            {
                _Logger.Info(string.Format("{0} - Event Type: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));

                // When the stored internal sensor type equals the RealSense sensor type, wake
                // events are dropped before any counter is read or changed.
                if ((int)(Contract.ProximitySensor.SensorType)PersistentSettings.InternalSensorType == (int)Contract.ProximitySensor.SensorType.RealSense)
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " -- WOA Event Ignored as device has only vision sensor");
                    return;
                }

                // Captured once, so both increments below compute from the value read here.
                ConfigValue<int> woaEventCount = PersistentSettings.WOAEventCount;
                _Logger.Info(string.Format("{0} - WOA Event Count: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, woaEventCount));
                // Caps the toasts: with counts 0, 1 and 2 a toast may still be shown and the count
                // advanced, so after the third successful toast the count is 3 and every later
                // wake event returns here.
                if (PersistentSettings.WOAEventCount > 2)
                {
                    return;
                }

                // Both enabled states are turned into strings for the log line and parsed back
                // below; the toast is shown only when lock and wake are both enabled.
                string WALStatus = Convert.ToString(ProximitySensorConfiguration.HumanPresenceClient.LockSettings.GetIsEnabled());
                string WOAStatus = Convert.ToString(ProximitySensorConfiguration.HumanPresenceClient.WakeSettings.GetIsEnabled());
                _Logger.Info(string.Format("{0} - WAL status: {1} and WOA status: {2}", Plugin<ProximitySensor>.Instance.PluginIdentity, WALStatus, WOAStatus));

                if (!Convert.ToBoolean(WALStatus) || !Convert.ToBoolean(WOAStatus))
                {
                    return;
                }

                // The first toast is sent regardless of onboarding status; IsFirstToast is cleared
                // only after a successful send, so a failed first attempt is retried through this
                // same branch on the next wake event.
                if (PersistentSettings.IsFirstToast)
                {
                    if (SendWOAEventToast())
                    {
                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - WOA Event - Toast triggered successfully.");
                        PersistentSettings.WOAEventCount = woaEventCount + 1;
                        _Logger.Info(string.Format("{0} - WOA Event Count is incremented: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, PersistentSettings.WOAEventCount));
                        PersistentSettings.IsFirstToast = false;
                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - WOA Event - First Toast is set to false.");
                    }
                    else
                    {
                        _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred when triggering WOA Event Toast.");
                    }
                }
                else
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - WOA Event - This is not the first Toast.");

                    // After the first toast, further toasts are sent only while onboarding is
                    // still incomplete, and only within the count cap checked above.
                    if (PersistentSettings.OnboardingCompletionStatus)
                    {
                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - WOA Event - Onboarding has been completed by the user and so Toast will not be triggered.");
                    }
                    else
                    {
                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - WOA Event - Onboarding has not been completed by the user.");
                        if (SendWOAEventToast())
                        {
                            _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - WOA Event Toast triggered successfully.");
                            // IsFirstToast is not touched here because this branch is reached only
                            // when it is already false.
                            PersistentSettings.WOAEventCount = woaEventCount + 1;
                            _Logger.Info(string.Format("{0} - WOA Event Count is incremented: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, PersistentSettings.WOAEventCount));
                        }
                        else
                        {
                            _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred when triggering WOA Event Toast.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when [error].
        /// </summary>
        /// <param name="featureType">Type of the feature.</param>
        /// <param name="state">The state.</param>
        public void OnError(FeatureType featureType, Error state)
        {
            // Records the failure for the caller to read; ErrorType holds the enum name as a
            // string, and the branches below compare it against enum names the same way.
            Success = false;
            ErrorType = state.ErrorType.ToString();
            ErrorDescription = state.Description;

            // A missing DTT service moves the plugin to a soft dependency failure whatever the
            // user-stop flag says.
            if (ErrorType.Equals(ContextSensingClient.ErrorType.DTTServiceNotFound.ToString()))
            {
                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure((DependencyFailCode)21);
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Plugin state is changed to SoftDependencyFailure as DTT driver is unavailable/uninstalled at this moment. Details: " + ErrorDescription);
            }
            else if (ErrorType.Equals(ContextSensingClient.ErrorType.CssServiceNotAvailable.ToString()) && !Plugin<ProximitySensor>.Instance.IsServiceStoppedByUser)
            {
                // An unavailable service while IsServiceStoppedByUser is false moves the plugin to
                // a soft dependency failure with a different code; when the flag is true, the next
                // branch only logs and leaves the plugin state as it is.
                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure((DependencyFailCode)26);
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Plugin state is changed to SoftDependencyFailure due to Intel Context Sensing service is Stopped/Uninstalled.");
            }
            else if (ErrorType.Equals(ContextSensingClient.ErrorType.CssServiceNotAvailable.ToString()) && Plugin<ProximitySensor>.Instance.IsServiceStoppedByUser)
            {
                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Service is stopped because Presence Detection plugin feature is disabled.");
            }
            else
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred. Error type: " + ErrorType + ". Details: " + ErrorDescription);
            }

            // The user-stop flag is cleared after every error, so it excuses only the one error
            // that follows a user-requested stop; the event is signaled last, after the fields and
            // plugin state are updated.
            Plugin<ProximitySensor>.Instance.IsServiceStoppedByUser = false;
            _FeatureResponse.Set();
        }

        /// <summary>
        /// Send WOA event toast.
        /// </summary>
        /// <returns></returns>
        private static bool SendWOAEventToast()
        {
            // Returns true only when the toast service reports ToastAddRemoveResult.Success; any
            // exception while building or adding the toast is logged and yields false, so the
            // caller does not advance the wake counter.
            try
            {
                // for showing First Toast and Subsequent Toast with only one button "Go To Torritix Optimizer".
                ActionCenterNotificationModel toast = new OneButtonToastTemplate("ProximityWOAEvent", "IProximitySensor", string.Empty, "Toast_WalkAwayLock_Description", "Toast_WalkAwayLock_Button1", "Toast_GoTo_DO_Button").ToToast();
                return Plugin<ProximitySensor>.Instance.CommandRouter.Get<IToast>().Add(toast) == ToastAddRemoveResult.Success;
            }
            catch (Exception ex)
            {
                _Logger.Error("Some error occurred while trying to send Toast event.", ex);
                return false;
            }
        }
    }
}
