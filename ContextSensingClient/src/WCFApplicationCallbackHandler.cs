/*
 * Adapts the service's callbacks for the application feature to IFeatureCallback, reporting
 * success and events as FeatureType.APPLICATION while passing errors through with the featureType
 * the service sends. Each method follows the same pattern: log, convert the payload, forward if a
 * client callback is set, and log anything thrown.
 */
using Newtonsoft.Json;
using ContextService.WcfService;
using System;
using System.ServiceModel;

namespace ContextSensingClient
{
    /// <summary>
    /// With ConcurrencyMode.Multiple, callbacks can overlap on separate threads.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class WCFApplicationCallbackHandler : IRemoteSensingCallback
    {
        private static Logger logger = new Logger();
        private event EventHandler CloseWcfEvent;
        /// <summary>
        /// Assigned by the owner; the null-conditional calls below drop notifications while it is
        /// unset.
        /// </summary>
        internal IFeatureCallback Callback { get; set; }

        internal WCFApplicationCallbackHandler(EventHandler closeWcfEvent)
        {
            CloseWcfEvent = closeWcfEvent;
        }

        /// <summary>
        /// Callback method invoked for errors when setting the Feature value
        /// </summary>
        public void OnError(FeatureType featureType, object state)
        {
            try
            {
                logger.Debug($"Received OnError for Enable/Disable Application setting: {state?.ToString()}");
                // Expects JSON for Error, such as {"ErrorType":1,"Description":"..."}, where 1 is
                // ServiceStopped. Non-JSON text throws a JsonReaderException, which the general
                // catch handles rather than the JsonSerializationException one.
                Error error = JsonConvert.DeserializeObject<Error>(state.ToString());
                if (error.ErrorType == ErrorType.ServiceStopped)
                {
                    // A static flag shared by all handlers, so a stop notice on one feature marks
                    // the service stopped for all.
                    ClientBackendLink.ServiceStopped = true;
                    CloseWcfEvent(this, null);
                }
                // featureType comes from the service here, unlike OnSuccess and OnEvent, which fix
                // it to APPLICATION.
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

        /// <summary>
        /// Callback method invoked for successful settings change
        /// </summary>
        public void OnSuccess(object state)
        {
            try
            {
                logger.Debug($"Received OnSuccess for Enable/Disable Application setting: {state?.ToString()}");
                // For example, state 0 gives ENABLE_SUCCESS and "3" gives UNKNOWN.
                ResponseType responseType = (ResponseType)(Convert.ToInt32(state));
                Callback?.OnSuccess(FeatureType.APPLICATION, responseType);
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
                logger.Debug($"Received OnEvent for Enable/Disable Application setting: {state?.ToString()}");
                // Classification and payload extraction both come from HelperFunctions; only
                // PROXIMITY events carry non-null data.
                EventType eventType = HelperFunctions.GetEventType(state);
                if (eventType != EventType.UNKNOWN)
                {
                    var eventData = HelperFunctions.GetEventData(eventType, state);
                    Callback?.OnEvent(FeatureType.APPLICATION, eventType, eventData);
                }
                else
                {
                    logger.Debug("Unknown event type");
                }
            }
            catch(Exception ex)
            {
                logger.Error($"Exception on sending event to client: {state?.ToString()}");
                logger.Debug($"Exception on sending event to client: {state?.ToString()}" +
                    $"Message : { ex.Message}");
            }
        }
    }
}
