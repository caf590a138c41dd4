/*
 * Receives the service's one-way callbacks for adaptive dimming and forwards them to the
 * application's IFeatureCallback, tagging success and events with FeatureType.ADAPTIVEDIMMING.
 * Each callback body sits in a try, so a bad payload or a throwing client callback is logged and
 * never reaches WCF. An error of type ServiceStopped also sets the shared
 * ClientBackendLink.ServiceStopped flag and raises the owner's close handler.
 */
using Newtonsoft.Json;
using ContextService.WcfService;
using System;
using System.ServiceModel;

namespace ContextSensingClient
{
    /// <summary>
    /// Multiple lets WCF run several callbacks at once on different threads, so the client callback
    /// may be entered concurrently.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class WCFAdaptiveDimmingCallbackHandler : IRemoteSensingCallback
    {
        private static Logger logger = new Logger();
        private event EventHandler CloseWcfEvent;
        /// <summary>
        /// Set by the owner after construction; while it is null, notifications are logged and
        /// dropped.
        /// </summary>
        internal IFeatureCallback Callback { get; set; }

        internal WCFAdaptiveDimmingCallbackHandler(EventHandler closeWcfEvent)
        {
            CloseWcfEvent = closeWcfEvent;
        }

        public void OnError(FeatureType featureType, object state)
        {
            try
            {
                logger.Debug($"Received OnError for Adaptive Dimming: {state?.ToString()}");
                // A null state throws here, and the error never reaches the client callback.
                Error error = JsonConvert.DeserializeObject<Error>(state.ToString());
                if(error.ErrorType == ErrorType.ServiceStopped)
                {
                    ClientBackendLink.ServiceStopped = true;
                    // Raised before the client is told, so the owner can close its WCF side first;
                    // a null handler throws and skips the forwarding below.
                    CloseWcfEvent(this, null);
                }

                Callback?.OnError(featureType, error); 
            }
            catch (JsonSerializationException ex)
            {
                logger.Debug(ex.Message);
                logger.Error("Error in deserializing Error object");
            }
            catch (Exception ex)
            {
                logger.Error("Error in deserializing Error object");
                logger.Debug(ex.Message);
            }
        }

        public void OnSuccess(object state)
        {
            try
            {
                logger.Debug($"Received OnSuccess for Adaptive Dimming: {state?.ToString()}");
                // Convert.ToInt32 accepts numbers and numeric strings, and null converts to 0,
                // which is ENABLE_SUCCESS; for example, 2 becomes NO_CHANGE.
                ResponseType responseType = (ResponseType)(Convert.ToInt32(state));
                Callback?.OnSuccess(FeatureType.ADAPTIVEDIMMING, responseType);
            }
            catch (Exception ex)
            {
                logger.Error($"Exception on sending success message to client: {state?.ToString()}");
                logger.Debug($"Exception on sending success message to client: {state?.ToString()}" +
                    $"Message : {ex.Message}");
            }
        }

        public void OnEvent(object state)
        {
            try
            {
                logger.Debug($"Received OnEvent for Adaptive Dimming: {state?.ToString()}");
                EventType eventType = HelperFunctions.GetEventType(state);
                // UNKNOWN payloads are only logged, and the client receives nothing.
                if (eventType != EventType.UNKNOWN)
                {
                    var eventData = HelperFunctions.GetEventData(eventType, state);
                    Callback?.OnEvent(FeatureType.ADAPTIVEDIMMING, eventType, eventData);
                }
                else
                {
                    logger.Debug("Unknown event type");
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Exception on sending event to client: {state?.ToString()}");
                logger.Debug($"Exception on sending event to client: {state?.ToString()}" +
                    $"Message : {ex.Message}");
            }
        }
    }
}
