/*
 * Receives callbacks from the sensing client for feature requests and pushed events, and turns
 * them into plugin actions: logging, persistent counters, telemetry, toasts, dimmed-state
 * recording, mute and user-back requests, and plugin state changes. OnSuccess and OnError record
 * the outcome of a request in Success, ErrorType and ErrorDescription. OnError also sets a
 * manual-reset event that Reset clears, so Reset belongs before each new request. OnEvent picks
 * one branch by event type. Onlooker events pass through SetOnLookerEventType and then
 * SendToastNotificationOnOD, and who-is-around events pass through SendWOAEventToast. Apart from
 * the result properties, the state these calls share lives in PersistentSettings and Settings
 * rather than in the listener.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Intel.Cst.Client;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Plugin;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.WalkAwayMute;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.ICSTLibrary
{
    /// <summary>
    /// Implements both callback interfaces of the sensing client, so one instance can be registered
    /// both for request results and for pushed events.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FeatureListener : IFeatureCallBackListener, IFeatureCallback
    {
        /// <summary>
        /// Static so that the static SendWOAEventToast can log through the same logger as the
        /// instance methods.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(FeatureListener));
        /// <summary>
        /// Set by OnError and cleared by Reset. Because it is manual-reset, it stays signalled
        /// until Reset runs, so a waiter that arrives after the callback still sees it.
        /// </summary>
        private readonly ManualResetEvent _FeatureResponse;
        /// <summary>
        /// Target of the mute and user-back requests raised by HUMAN_PRESENCE_STATUS events.
        /// </summary>
        private readonly IWalkAwayMute _WalkAwayMuteHandler;


        /// <summary>
        /// Set true by OnSuccess and false by Reset and OnError, so it reflects the last callback
        /// received rather than a specific request.
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// Set only by OnError, from the Error's type name and description. Reset does not clear
        /// these or ErrorDescription, so they can still hold an earlier failure after a later
        /// success.
        /// </summary>
        public string ErrorType { get; set; }
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Binds to the shared WalkAwayMuteHandler instance; the internal overload lets another
        /// IWalkAwayMute be supplied.
        /// </summary>
        public FeatureListener() : this(WalkAwayMuteHandler.Instance)
        {
        }
        
        internal FeatureListener(IWalkAwayMute walkAwayMute)
        {
            // The event must exist before Reset runs, because Reset calls the event's own Reset.
            _FeatureResponse = new ManualResetEvent(false);
            Reset();
            _WalkAwayMuteHandler = walkAwayMute;          
        }

        /// <summary>
        /// Clears Success and unsignals the response event ahead of a new request; the error
        /// properties are left as they are.
        /// </summary>
        public void Reset()
        {            
            Success = false;
            _FeatureResponse.Reset();            
        }

        /// <summary>
        /// Every success callback sets Success to true, including NO_CHANGE and UNKNOWN; the
        /// response type only changes the log text, and a value outside the four cases logs
        /// nothing.
        /// </summary>
        public void OnSuccess(FeatureType featureType, ResponseType responseType)
        {
            Success = true;            

            switch (responseType)
            {
                case ResponseType.ENABLE_FEATURE_SUCCESS:
                    _Logger.Info(string.Format("{0} - Feature Type: {1}, Response Status: Enable Success", Plugin<ProximitySensor>.Instance.PluginIdentity, featureType));                  
                    break;
                case ResponseType.DISABLE_FEATURE_SUCCESS:
                    _Logger.Info(string.Format("{0} - Feature Type: {1}, Response Status: Disable Success", Plugin<ProximitySensor>.Instance.PluginIdentity, featureType));                    
                    break;
                case ResponseType.NO_CHANGE:
                    _Logger.Info(string.Format("{0} - Feature Type: {1}, Response Status: No Change", Plugin<ProximitySensor>.Instance.PluginIdentity, featureType));                    
                    break;
                case ResponseType.UNKNOWN:
                    _Logger.Info(string.Format("{0} - Feature Type: {1}, Response Status: Unknown", Plugin<ProximitySensor>.Instance.PluginIdentity, featureType));
                    break;
            }          
        }        

        /// <summary>
        /// Each matched branch ends in a return, so at most one handler runs per event. A
        /// HUMAN_PRESENCE_STATUS event whose payload is not a HumanPresenceStatusPacket falls
        /// through to the final check, which does not list it, so nothing happens for it.
        /// </summary>
        public void OnEvent(FeatureType featureType, EventType eventType, object eventPayload)
        {
            
            if (eventType == EventType.EVENT_EXTERNAL_MONITOR_CONNECTION)
            {
                // The payload is unboxed straight to bool, so this branch expects a boxed bool and
                // would throw on any other payload.
                if ((bool)eventPayload)
                    _Logger.Info(string.Format("{0} - Event Type: {1} about external monitor connection", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));
                else                    
                    _Logger.Info(string.Format("{0} - Event Type: {1} about external monitor disconnection", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));
                return;
            }            

            if (eventType == EventType.EVENT_WAL)
            {                
                _Logger.Info(string.Format("{0} - Event Type: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));
                // The stored count is read, incremented and written back, and the new value is
                // then sent as telemetry. For example, a stored 4 becomes 5 and 5 is reported.
                PersistentSettings.WALEventCount = PersistentSettings.WALEventCount + 1;                
                _Logger.Info(string.Format("{0} - WAL Event Count: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, PersistentSettings.WALEventCount));
                Notifications.TelemetryNotifications.TelemetryNotifier.SendWALTelemetryData(Convert.ToUInt32((int)PersistentSettings.WALEventCount));
                // Only devices whose sensor type is WLTR or MMWAVE_WLTR stop the dimmed-state
                // recording on this event; other sensor types keep it running.
                if ((SensorType)PersistentSettings.InternalSensorType == SensorType.WLTR || (SensorType)PersistentSettings.InternalSensorType == SensorType.MMWAVE_WLTR)
                {
                    Notifications.LookAwayDetection.LADDimmedRecorder.StopRecording();
                }
                return;
            }

            if (eventType == EventType.ON_LOOKER_DETECTION)
            {
                if ((bool)eventPayload)
                {
                    _Logger.Info(string.Format("{0} - Event Type: {1} about OnLooker presence confirmed.", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));

                    // This flag holds off repeated toasts while the same onlooker stays in view.
                    // Only the absence branch below clears it.
                    if (!PersistentSettings.OnLookerIntruderAlreadyAvailable)
                    {
                        // The flag is set only after a toast is sent, so if the event cannot be
                        // classified the flag stays false and the next presence event tries again.
                        if (SetOnLookerEventType())
                        {
                            SendToastNotificationOnOD(PersistentSettings.OnLookerEventType);
                            PersistentSettings.OnLookerIntruderAlreadyAvailable = true;                            
                            _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - IsODNotificationThroughPlugin is set to True.");
                        }
                        else
                        {
                            _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - No Toast notification will be sent to GUI as some error occurred while setting On Looker Even Type.");
                        }                        
                    }
                    else
                    {
                        _Logger.Info(string.Format("{0} - Event Type: {1}. An intruder is already present in FOV.", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));
                    }                   
                }
                else
                {
                    _Logger.Info(string.Format("{0} - Event Type: {1} about ONLooker absence confirmed.", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));

                    // Cleared before the leave action runs, so the next presence event counts as a
                    // new intruder even if that action fails.
                    PersistentSettings.OnLookerIntruderAlreadyAvailable = false;

                    // IsODNotificationThroughPlugin is cleared only when
                    // ActionWhenIntruderLeavesFOV reports success; on failure it keeps its value.
                    if (ToastNotifications.ActionWhenIntruderLeavesFOV())
                    {
                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Onlooker event is handled correctly when the user leaves FOV range.");
                        PersistentSettings.IsODNotificationThroughPlugin = false;
                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - IsODNotificationThroughPlugin is set to False.");                        
                    }
                    else
                    {
                        _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred when trying to handle Onlooker event the user leaves FOV range.");
                    }                    
                }

                return;
            }

            if (eventType == EventType.WHO_IS_AROUND_EVENT)
            {                
                _Logger.Info(string.Format("{0} - Event Type: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));

                // Only the plain WLTR type is skipped here; MMWAVE_WLTR devices go on to the toast
                // logic.
                if((SensorType)PersistentSettings.InternalSensorType == SensorType.WLTR)
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " -- WOA Event Ignored as device has only vision sensor");
                    return;
                }

                // This snapshot is used for the log line and as the base for both increments
                // below.
                ConfigValue<int> woaEventcount = PersistentSettings.WOAEventCount;              

                _Logger.Info(string.Format("{0} - WOA Event Count: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, woaEventcount));

                // Cap on toasts. Counts 0, 1 and 2 go on, and a third counted toast raises the
                // count to 3, after which every later event returns here. For example, count 2
                // leads to a toast and count 3, and the next event stops here.
                if (PersistentSettings.WOAEventCount > 2)
                {
                    return;
                }

                // Both enabled states come back as object and are tested through dynamic. If
                // either one is false, no toast is shown and the count does not change.
                object walStatus = ProximitySensorConfiguration.HumanPresenceClient.LockSettings.GetIsEnabled();
                object woaStatus = ProximitySensorConfiguration.HumanPresenceClient.WakeSettings.GetIsEnabled();                
                _Logger.Info(string.Format("{0} - WAL status: {1} and WOA status: {2}", Plugin<ProximitySensor>.Instance.PluginIdentity, walStatus, woaStatus));
                if (!(dynamic)walStatus || !(dynamic)woaStatus)
                {
                    return;
                }

                // The first toast is sent whatever the onboarding status is. Once it succeeds,
                // IsFirstToast is cleared so later events take the else path.
                if (PersistentSettings.IsFirstToast)
                {
                    if(SendWOAEventToast())
                    {
                        // SendWOAEventToast returns true for this client application without
                        // showing anything, so returning here leaves the count and IsFirstToast
                        // unchanged for it.
                        if (ProximitySensor.ClientApplicationName.Equals(Plugin<ProximitySensor>.Instance.SytaNixAppName))
                        {                            
                            return;
                        }

                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - WOA Event - Toast triggered successfully.");
                        // Incremented from the snapshot taken above, not from a fresh read.
                        PersistentSettings.WOAEventCount = woaEventcount + 1;
                        _Logger.Info(string.Format("{0} - WOA Event Count is incremented: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, PersistentSettings.WOAEventCount));

                        PersistentSettings.IsFirstToast = false;
                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - WOA Event - First Toast is set to false.");
                    }
                    else
                    {
                        _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred when triggering WOA Event Toast.");
                    }                    
                    // Returns whatever the outcome. A failed toast leaves IsFirstToast true, so
                    // the next event tries the first toast again.
                    return;

                }
                else
                {
                    // Returns early if IsFirstToast now reads true, which differs from the value
                    // tested above.
                    if (PersistentSettings.IsFirstToast)
                        return;
                    
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - WOA Event - This is not the first Toast.");
                    // Later toasts are shown only while onboarding is incomplete. They are still
                    // limited by the count cap above.
                    if (PersistentSettings.OnboardingCompletionStatus)
                    {
                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - WOA Event - Onboarding has been completed by the user and so Toast will not be triggered.");                    
                        return;
                    }

                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - WOA Event - Onboarding has not been completed by the user.");
                    if(SendWOAEventToast())
                    {
                        if (ProximitySensor.ClientApplicationName.Equals(Plugin<ProximitySensor>.Instance.SytaNixAppName))
                        {                            
                            return;
                        }

                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - WOA Event Toast triggered successfully.");
                        PersistentSettings.WOAEventCount = woaEventcount + 1;
                        _Logger.Info(string.Format("{0} - WOA Event Count is incremented: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, PersistentSettings.WOAEventCount));
                    }
                    else
                    {
                        _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Failure occurred when triggering WOA Event Toast.");
                    }                    
                    return;

                }
            }

            if (eventType == EventType.EVENT_PAUSE_RESUME)
            {
                // A true payload starts recording the dimmed state and a false payload stops it;
                // the payload is unboxed as bool.
                if ((bool)eventPayload)
                {
                    _Logger.Info(string.Format("{0} - Event Type: {1} while user disengaged ", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));
                    Notifications.LookAwayDetection.LADDimmedRecorder.StartRecording();
                }
                else
                {
                    _Logger.Info(string.Format("{0} - Event Type: {1} while user engaged ", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));
                    Notifications.LookAwayDetection.LADDimmedRecorder.StopRecording();
                }                    
                return;
            }


            if (eventType == EventType.SERVICE_RECOVERED)
            {
                _Logger.Info(string.Format("{0} - Event Type: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));
                // The recovered flag is set whatever the plugin state is. Reactivation happens
                // only from SoftDependencyFailure, the state OnError sets when the service becomes
                // unavailable without a user stop.
                SettingsHandler.IsServiceRecovered = true;
                if (Plugin<ProximitySensor>.Instance.ProximityPluginState.State == PluginState.SoftDependencyFailure)
                {
                    Plugin<ProximitySensor>.Instance.ReActivatePlugin();
                }
                return;
            }

            if (eventType == EventType.HUMAN_PRESENCE_STATUS)
            {
                // The `as` cast gives null for any other payload type, and the event then falls
                // through past this block.
                var humanPresenceStatusPacket = eventPayload as HumanPresenceStatusPacket;
                if (humanPresenceStatusPacket != null)
                {
                    _Logger.Info(string.Format("{0} - Event Type: {1}, PlatformStatus:{2}, SensorStatus: {3}", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType, humanPresenceStatusPacket.PlatformStatus, humanPresenceStatusPacket.SensorStatus));
                    // Platform statuses not listed below cause neither call, but the branch still
                    // returns.
                    switch (humanPresenceStatusPacket.PlatformStatus)
                    {
                        case HumanPresenceStatus.NotDetected:
                            _WalkAwayMuteHandler.MuteVoipAppAsync();
                            break;
                        case HumanPresenceStatus.Detected:
                        case HumanPresenceStatus.DetectedOperatorWoke:
                        case HumanPresenceStatus.DetectedOperatorCloseToPc:
                            _WalkAwayMuteHandler.NotifyUserBackAsync();
                            break;                        
                    }
                    return;
                }
            }

            // These known types are only logged; any event type not handled above and not listed
            // here is ignored with no log.
            if (eventType == EventType.SERVICE_STARTED || eventType == EventType.CONNECTION_STATUS_NOTIFY ||
                eventType == EventType.EVENT_PRESENCE_DETECTION_STATE || eventType == EventType.EVENT_IDLE ||
                eventType == EventType.EVENT_WOA_TIMEOUT || eventType == EventType.SERVICE_STOPPED || eventType == EventType.EVENT_NONE)
            {                
                _Logger.Info(string.Format("{0} - Event Type: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, eventType));
            }
        }

        /// <summary>
        /// Returns true when the toast was added, and also for the named client application, for
        /// which nothing is shown. Returns false for any other add result or on an exception. It is
        /// static and uses no instance state.
        /// </summary>
        private static bool SendWOAEventToast()
        {
            // Group and tag identify this toast to the IToast service.
            const string ToastGroup = "ProximityWOAEvent";
            const string ToastTag = "IProximitySensor";

            try
            {
                if (ProximitySensor.ClientApplicationName.Equals(Plugin<ProximitySensor>.Instance.SytaNixAppName))
                {
                    _Logger.Info("My Torritix application should not receive WOA toasts.");
                    return true;
                }

                // The template gets the group, the tag, an empty string, and then resource keys
                // for the description and the two buttons.
                var template = new OneButtonToastTemplate(ToastGroup, ToastTag,
                                                        string.Empty,
                                                        "Toast_WalkAwayLock_Description",
                                                        "Toast_WalkAwayLock_Button1",
                                                        "Toast_GoTo_DO_Button"
                                                        );

                // Only ToastAddRemoveResult.Added counts as success; any other result makes the
                // caller log a failure and skip the count increment.
                return Plugin<ProximitySensor>.Instance.CommandRouter.Get<IToast>().Add(template.ToToast()) == ToastAddRemoveResult.Added;
            }
            catch (Exception ex)
            {
                _Logger.Error("Some error occurred while trying to send Toast event.", ex);
                return false;

            }
        }

        

        /// <summary>
        /// Classifies the onlooker event as Single or Frequent from the time since the previous one
        /// and stores the type and timestamp. It returns false, and the caller sends no toast, when
        /// the platform flag is false or an exception occurs.
        /// </summary>
        private bool SetOnLookerEventType()
        {
            try
            {
                // Returns before reading or writing any onlooker setting, so the stored type and
                // timestamp stay as they were.
                if (!PersistentSettings.IsADLPlatformWithVisionSensor)
                    return false;

                var previousOnLookerEvenType = PersistentSettings.OnLookerEventType;
                var previousOnLookerEventTimeStamp = PersistentSettings.OnLookerEventTimeStamp; 
                // NoEvent means no earlier event has been recorded, so the stored timestamp is not
                // consulted and the event counts as Single.
                if ((OnLookerEventType)previousOnLookerEvenType == OnLookerEventType.NoEvent)
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - This is the first OnLooker event on this device and so OnLooker event type is updated to Single.");

                    PersistentSettings.OnLookerEventType = OnLookerEventType.Single;                    
                    PersistentSettings.OnLookerEventTimeStamp = DateTime.Now;

                    return true;
                }
                
                // The int cast truncates TotalMinutes. A gap of 4 min 59 s gives 4, which is
                // Frequent, while 5 min 0 s gives 5, which is Single. A negative gap, with the
                // clock behind the stored time, also gives Frequent.
                int timeDifference = (int)DateTime.Now.Subtract(previousOnLookerEventTimeStamp).TotalMinutes;
                _Logger.Info(string.Format("{0} - The previous OnLooker detection event occurred before {1} minutes.", Plugin<ProximitySensor>.Instance.PluginIdentity, timeDifference));
                
                if (timeDifference < 5)
                {
                    PersistentSettings.OnLookerEventType = OnLookerEventType.Frequent;
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - OnLooker Event Type is updated to Frequent.");                    
                }
                else
                {
                    PersistentSettings.OnLookerEventType = OnLookerEventType.Single;
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - OnLooker Event Type is updated to Single.");                    
                }

                // The timestamp is updated in both cases, so each event is measured against the
                // one just before it, not against the first.
                PersistentSettings.OnLookerEventTimeStamp = DateTime.Now;

                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error("Some error occurred while trying to SetOnLookerEventType() method.", ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the notification settings, asks the privacy plugin whether safe screen is
        /// supported, and builds a scenario name from the event type, screen effect and
        /// notification flag. It then hands that name and the prompt flag to the Single or Frequent
        /// toast handler.
        /// </summary>
        private void SendToastNotificationOnOD(OnLookerEventType onLookerEventType)
        {
            // The settings are read once on entry, and the local ODScreenEffect keeps the value
            // read here even when the stored setting is changed further down.
            bool ODNotification = Convert.ToBoolean((bool)Settings.Settings.ODNotification.Value);
            bool ODPrompt = Convert.ToBoolean((bool)Settings.Settings.ODPrompt.Value);
            ConfigValue<Contract.ProximitySensor.ODScreenEffect> ODScreenEffect = Settings.Settings.ODScreenEffect.Value;
            bool ODNotificationFrequent = Convert.ToBoolean((bool)Settings.Settings.ODNotificationFrequent.Value);

            // Stays empty when SetSafeScreen is chosen but not supported, or when the effect
            // matches none of the three names, and the empty string is still passed to the
            // handler.
            string scenario = string.Empty;

            try
            {
                bool isSetSafeScreen;
                // A failure in the privacy plugin query is treated as unsupported rather than
                // aborting the toast.
                try
                {
                    isSetSafeScreen = Plugin<ProximitySensor>.Instance.CommandRouter.Get<Torritix.Enterprise.Client.Framework.Contract.Privacy.IPrivacy>().IsSetSafeScreenSupported();
                    _Logger.Info(string.Format("{0} - Set Safe screen supported on the device: {1}.", Plugin<ProximitySensor>.Instance.PluginIdentity, isSetSafeScreen));
                }
                catch(Exception ex)
                {
                    _Logger.Error("Some error occurred while fetching IsSetSafeScreenSupported() from IPrivacy plugin.", ex);
                    isSetSafeScreen = false;
                }

                // With frequent notifications turned off, every event is handled as Single,
                // whatever SetOnLookerEventType stored.
                if(!ODNotificationFrequent)
                {
                    onLookerEventType = OnLookerEventType.Single;
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Programmaticaly changing the event type from frequent to single just to disable frequent onlooker notification");
                }

                switch (onLookerEventType)
                {
                    case OnLookerEventType.Single:
                        // Screen effects are matched by comparing ToString results rather than the
                        // values themselves.
                        if (ODScreenEffect.ToString() == Contract.ProximitySensor.ODScreenEffect.SetSafe.ToString())
                        {
                            if (ODNotification)
                                scenario = "SingleEventODNotifyTrue";
                            else
                                scenario = "SingleEventODNotifyFalse";
                        }
                        else if (ODScreenEffect.ToString() == Contract.ProximitySensor.ODScreenEffect.SetSafeScreen.ToString())
                        {
                            if (isSetSafeScreen)
                            {
                                _Logger.Info(string.Format("{0} - {1} is supported on the device.", Plugin<ProximitySensor>.Instance.PluginIdentity, Contract.ProximitySensor.ODScreenEffect.SetSafeScreen));

                                if (ODNotification)
                                    scenario = "SingleEventODNotifyTrueSafeScreen";
                                else
                                    scenario = "SingleEventODNotifyFalseSafeScreen";
                            }
                            else
                            {
                                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Safe screen is not supported on the device and so changing the ODScreenEffect to 'NoEffect'.");
                                // The stored setting is switched to NoEffect so later events take
                                // the NoEffect branch; this event keeps an empty scenario.
                                Settings.Settings.ODScreenEffect.Value = Contract.ProximitySensor.ODScreenEffect.NoEffect;
                            }
                        }
                        else if (ODScreenEffect.ToString() == Contract.ProximitySensor.ODScreenEffect.NoEffect.ToString())
                        {
                            scenario = "SingleEventODNotifyNoScreenEffect";
                            // With no screen effect, the prompt follows the notification setting
                            // instead of the ODPrompt setting.
                            ODPrompt = ODNotification;
                        }

                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Scenario for sending Toast Notification: " + scenario);                        
                        _Logger.Info(string.Format("{0} - Onlooker Detection Notification: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, ODNotification));
                        _Logger.Info(string.Format("{0} - Onlooker Detection Prompt: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, ODPrompt));
                        Notifications.ToastNotifications.SingleOnLookerEvent(scenario, ODPrompt);
                        break;

                    case OnLookerEventType.Frequent:
                        // Frequent events are always treated as notifying, so the True scenario
                        // names are the ones chosen in this case.
                        ODNotification = true;
                        if (ODScreenEffect.ToString() == Contract.ProximitySensor.ODScreenEffect.SetSafe.ToString())
                        {
                            if (ODNotification)
                                scenario = "FrequentEventODNotifyTrue";
                            else
                                scenario = "FrequentEventODNotifyFalse";
                        }
                        else if (ODScreenEffect.ToString() == Contract.ProximitySensor.ODScreenEffect.SetSafeScreen.ToString())
                        {
                            if (isSetSafeScreen)
                            {
                                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Safe screen is supported on the device.");

                                if (ODNotification)
                                    scenario = "FrequentEventODNotifyTrueSafeScreen";
                                else
                                    scenario = "FrequentEventODNotifyFalseSafeScreen";
                            }
                            else
                            {
                                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Safe screen is not supported on the device and so changing the ODScreenEffect to 'NoEffect'.");
                                Settings.Settings.ODScreenEffect.Value = Contract.ProximitySensor.ODScreenEffect.NoEffect;
                            }
                        }
                        else if (ODScreenEffect.ToString() == Contract.ProximitySensor.ODScreenEffect.NoEffect.ToString())
                        {
                            scenario = "FrequentEventODNotifyNoScreenEffect";
                            ODPrompt = ODNotification;
                        }

                        _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Scenario for sending Toast Notification: " + scenario);
                        _Logger.Info(string.Format("{0} - Onlooker Detection Notification: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, ODNotification));
                        _Logger.Info(string.Format("{0} - Onlooker Detection Prompt: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, ODPrompt));
                        Notifications.ToastNotifications.FrequentOnLookerEvent(scenario, ODPrompt);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so the caller still goes on to set
                // OnLookerIntruderAlreadyAvailable.
                _Logger.Error("Some error occurred while trying to SendToastNotificationOnOD() method.", ex);
            }
        }

        #region IFeatureCallBack members


        /// <summary>
        /// Records the failure and then matches the error type by its name to decide on a plugin
        /// state change or only log the error.
        /// </summary>
        public void OnError(FeatureType featureType, Error state)
        {
            Success = false;
            // Stored as the enum name string; every comparison below matches against the names of
            // known error types.
            ErrorType = state.ErrorType.ToString();
            ErrorDescription = state.Description;
            
            // An unavailable service moves the plugin into SoftDependencyFailure unless the user
            // stopped it; a later SERVICE_RECOVERED event reactivates the plugin from that state.
            if (ErrorType.Equals(Intel.Cst.Client.ErrorType.ERROR_SERVICE_UNAVAILABLE.ToString()) && (!(Plugin<ProximitySensor>.Instance.IsServiceStoppedByUser)))
            {
                Plugin<ProximitySensor>.Instance.ProximityPluginState = PluginStateInfo.SoftDependencyFailure(Contract.Common.DependencyFailCode.ProximitySensorServiceStopped);
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Plugin state is changed to SoftDependencyFailure due to Intel Context Sensing service is Stopped/Uninstalled.");                
            }
            else if(ErrorType.Equals(Intel.Cst.Client.ErrorType.ERROR_SERVICE_UNAVAILABLE.ToString()) && Plugin<ProximitySensor>.Instance.IsServiceStoppedByUser)
            {
                _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Service is stopped because Presence Detection plugin feature is disabled.");                
            }
            else if (ErrorType.Equals(Intel.Cst.Client.ErrorType.ERROR_INVALID_INPUT.ToString()))
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred. Error type: " + ErrorType + ". Details: " + ErrorDescription);
            }
            else if (ErrorType.Equals(Intel.Cst.Client.ErrorType.ERROR_INVALID_INPUT_LENGTH.ToString()))
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred. Error type: " + ErrorType + ". Details: " + ErrorDescription);
            }
            else if (ErrorType.Equals(Intel.Cst.Client.ErrorType.ERROR_INVALID_FEATURE_TYPE.ToString()))
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred. Error type: " + ErrorType + ". Details: " + ErrorDescription);
            }
            else if (ErrorType.Equals(Intel.Cst.Client.ErrorType.ERROR_INVALID_STATE.ToString()))
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred. Error type: " + ErrorType + ". Details: " + ErrorDescription);
            }
            else if (ErrorType.Equals(Intel.Cst.Client.ErrorType.ERROR_INVALID_VALUE.ToString()))
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred. Error type: " + ErrorType + ". Details: " + ErrorDescription);
            }
            else if (ErrorType.Equals(Intel.Cst.Client.ErrorType.ERROR_TIMEOUT.ToString()))
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred. Error type: " + ErrorType + ". Details: " + ErrorDescription);
            }
            else if (ErrorType.Equals(Intel.Cst.Client.ErrorType.ERROR_CALLBACK.ToString()))
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred. Error type: " + ErrorType + ". Details: " + ErrorDescription);
            }
            else if (ErrorType.Equals(Intel.Cst.Client.ErrorType.ERROR_COMMUNICATION_NOT_INITIALIZED.ToString()))
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred. Error type: " + ErrorType + ". Details: " + ErrorDescription);
            }
            else if (ErrorType.Equals(Intel.Cst.Client.ErrorType.ERROR_HDCP.ToString()))
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred. Error type: " + ErrorType + ". Details: " + ErrorDescription);
            }
            else
            {
                // ERROR_INVALID_METHOD signals and returns, which skips the IsServiceStoppedByUser
                // reset below; every other path clears it.
                if (ErrorType.Equals(Intel.Cst.Client.ErrorType.ERROR_INVALID_METHOD.ToString()))
                {
                    _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred. Error type: " + ErrorType + ". Details: " + ErrorDescription);
                    _FeatureResponse.Set();
                    return;
                }
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Some error occurred. Error type: " + ErrorType + ". Details: " + ErrorDescription);
            }

            // Clearing the user-stop flag here means a later unavailable error counts as
            // unexpected unless the flag is set again.
            Plugin<ProximitySensor>.Instance.IsServiceStoppedByUser = false;
            // Signalled after the result properties are stored, so a waiter released by it reads
            // ErrorType and ErrorDescription already set.
            _FeatureResponse.Set();
        }

        #endregion
    }
}
