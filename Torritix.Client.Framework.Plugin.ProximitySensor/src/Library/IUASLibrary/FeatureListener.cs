/*
 * Receives the presence service's callbacks and turns them into plugin state, counters, telemetry
 * and toasts. OnSuccess and OnError record a request's outcome in Success, ErrorType and
 * ErrorDescription. OnError also signals a ManualResetEvent, which Reset clears together with
 * Success. OnEvent counts walk-away lock events in PersistentSettings and sends each new total as
 * telemetry. For wake events it shows at most three toasts, only while both the lock and wake
 * settings are enabled and, after the first toast, only until onboarding is completed. Toasts are
 * built from a one-button template and added through the plugin's command router.
 */
using System;
using System.Threading;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.TelemetryNotifications;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using HumanPresenceServiceClient;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.IUASLibrary
{
    using Torritix.Obviria.Logger;
    [ExcludeFromCodeCoverage]
    public class FeatureListener : IFeatureCallBackListener, IFeatureCallback
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(FeatureListener));
        /// <summary>
        /// Only OnError sets this event in this class; Reset clears it.
        /// </summary>
        private readonly ManualResetEvent _FeatureResponse;

        /// <summary>
        /// Cleared by Reset, set to true by OnSuccess and to false by OnError.
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// Filled only by OnError and not cleared by Reset, so this and ErrorDescription can still
        /// hold an earlier error after a later success.
        /// </summary>
        public string ErrorType { get; set; }
        public string ErrorDescription { get; set; }

        public FeatureListener()
        {
            _FeatureResponse = new ManualResetEvent(false);
            // Starts the listener unsignalled and unsuccessful.
            Reset();
        }

        /// <summary>
        /// Clears the previous outcome before a new request; the error strings are left as they
        /// were.
        /// </summary>
        public void Reset()
        {
            Success = false;
            _FeatureResponse.Reset();
        }

        public void OnSuccess(FeatureType featureType, ResponseType responseType)
        {
            // Set for every response type, including those the switch below does not log.
            Success = true;

            switch (responseType)
            {
                case ResponseType.Enable_Success:
                    _Logger.Info(string.Format("{0} - Feature Type: {1}, Response Status: Enable Success", Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity, featureType));
                    break;
                case ResponseType.Disable_Success:
                    _Logger.Info(string.Format("{0} - Feature Type: {1}, Response Status: Disable Success", Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity, featureType));
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// WOA event toast (only while both WAL and WOA are enabled and fewer than three toasts were counted)
        ///     0. If isFirstTime = true, send toast, increment WOA_Event_Count, set isFirstTime to false. 
        ///     1. If isFirstTime is not true and Proximity_Onboarding_Completion_Status is false, send toast. 
        ///         Else, listen next lock event and do not send the toast and do not increment WOA_Event_Count
        /// </summary>
        public void OnEvent(FeatureType featureType, EventType eventType, object eventPayload)
        {
            // Lock
            if (eventType == EventType.Lock)
            {
                // Plain lock events are only logged: no counter, telemetry or toast.
                _Logger.Info(string.Format("{0} - Event Type: {1}", Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity, eventType));
            }
            // WAL
            else if (eventType == EventType.Lock_WAL)
            {
                _Logger.Info(string.Format("{0} - Event Type: {1}", Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity, eventType));
                // Read, add one, store: a stored 4 becomes 5, and 5 is the value sent as
                // telemetry.
                PersistentSettings.WALEventCount = PersistentSettings.WALEventCount + 1;
                _Logger.Info(string.Format("{0} - WAL Event Count: {1}", Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity, PersistentSettings.WALEventCount));
                // The count is cast to int and converted to UInt32; Convert.ToUInt32 throws
                // OverflowException for a negative value.
                TelemetryNotifier.SendWALTelemetryData(Convert.ToUInt32((int)PersistentSettings.WALEventCount));
            }

            // WOA
            else if (eventType == EventType.Lock_WOA)
            {
                _Logger.Info(string.Format("{0} - Event Type: {1}", Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity, eventType));
                // The count is read once and this snapshot is reused for both increments below, so
                // the stored value becomes the snapshot plus one.
                var woaEventCount = PersistentSettings.WOAEventCount;
                _Logger.Info(string.Format("{0} - WOA Event Count: {1}", Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity, woaEventCount));

                // Counts 0, 1 and 2 pass, so at most three toasts are counted; a failed send does
                // not increment, so it does not use one up.
                if (PersistentSettings.WOAEventCount > 2)
                    return;

                // Both settings are queried from the client on every wake event rather than
                // cached.
                var isWALEnabled = ProximitySensorConfiguration.HumanPresenceClient.LockSettings.GetIsEnabled();
                var isWOAEnabled = ProximitySensorConfiguration.HumanPresenceClient.WakeSettings.GetIsEnabled();

                _Logger.Info(string.Format("{0} - WAL status: {1} and WOA status: {2}",
                                              Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity, isWALEnabled, isWOAEnabled));

                // If either feature is off, no toast is sent and the count stays the same.
                if (!isWALEnabled || !isWOAEnabled)
                    return;

                // The first toast ignores onboarding status. IsFirstToast is cleared only after a
                // successful send, so a failed first attempt is retried on the next wake event.
                if (PersistentSettings.IsFirstToast)
                {
                    if (SendWOAEventToast())
                    {
                        _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - WOA Event - Toast triggered successfully.");
                        PersistentSettings.WOAEventCount = (int)woaEventCount + 1;
                        _Logger.Info(string.Format("{0} - WOA Event Count is incremented: {1}", Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity, PersistentSettings.WOAEventCount));
                        PersistentSettings.IsFirstToast = false;
                        _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - WOA Event - First Toast is set to false.");
                    }
                    else
                    {
                        _Logger.Error(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Failure occurred when triggering WOA Event Toast.");
                    }
                    return;
                }
                if(PersistentSettings.IsFirstToast == true)
                    return;

                _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - WOA Event - This is not the first Toast.");

                // Once onboarding is complete, no further toasts are sent, even if the count is
                // still below three.
                if (PersistentSettings.OnboardingCompletionStatus == true)
                {
                    _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - WOA Event - Onboarding has been completed by the user and so Toast will not be triggered.");

                    return;
                }

                _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - WOA Event - Onboarding has not been completed by the user.");

                // Same increment from the snapshot as the first toast: a snapshot of 1 becomes 2,
                // after which one more toast is allowed.
                if (SendWOAEventToast())
                {
                    _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - WOA Event Toast triggered successfully.");
                    PersistentSettings.WOAEventCount = (int)woaEventCount + 1;
                    _Logger.Info(string.Format("{0} - WOA Event Count is incremented: {1}", Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity, PersistentSettings.WOAEventCount));
                }
                else
                {
                    _Logger.Error(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Failure occurred when triggering WOA Event Toast.");
                }
            }
        }

        public void OnError(FeatureType featureType, HumanPresenceServiceClient.Error state)
        {
            Success = false;
            // Errors are compared below by enum name, since ErrorType holds the ToString() text.
            ErrorType = state.ErrorType.ToString();
            ErrorDescription = state.Description;

            // Not_Installed puts the plugin into a soft dependency failure only when the service
            // was not stopped by the user; a user stop is just logged.
            if (ErrorType.Equals(HumanPresenceServiceClient.ErrorType.Not_Installed.ToString()) && !Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.IsServiceStoppedByUser)
            {
                Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ContextSensingServiceNotFound);
                _Logger.Error(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Presence Detection Plugin state is changed to SoftDependencyFailure due to Intel Context Sensing Service is Stopped/Uninstalled");
            }
            else if (ErrorType.Equals(HumanPresenceServiceClient.ErrorType.Not_Installed.ToString()) && Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.IsServiceStoppedByUser)
            {
                _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Service is stopped because Presence Detection plugin feature is disabled.");
            }
            else
            {
                _Logger.Error(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Some error occurred. Error type: " + ErrorType + ". Details: " + ErrorDescription);
            }

            // Cleared after every error, so a user stop excuses only the first error that follows
            // it.
            Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.IsServiceStoppedByUser = false;

            // Signalled last, after Success, the error fields and the plugin state have been
            // updated.
            _FeatureResponse.Set();
        }

        /// <summary>
        /// Returns true only when the toast service reports Success. Any exception while building
        /// or adding the toast is logged and reported as false, so OnEvent leaves the counter and
        /// IsFirstToast unchanged.
        /// </summary>
        private static bool SendWOAEventToast()
        {
            try
            {
                var oneButtonToastTemplate = new OneButtonToastTemplate("ProximityWOAEvent",
                                                                       "IProximitySensor",
                                                                        string.Empty, "Toast_WalkAwayLock_Description",
                                                                        "Toast_WalkAwayLock_Button1", "Toast_GoTo_DO_Button");
                // ToToast converts the template, and the result is added through the IToast
                // command obtained from the plugin's router.
                var result = Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.CommandRouter.Get<IToast>().Add(oneButtonToastTemplate.ToToast());
                return result == ToastAddRemoveResult.Success;
            }
            catch (Exception ex)
            {
                _Logger.Error("Some error occurred while trying to send Toast event.", ex);
                return false;
            }
        }
    }
}
