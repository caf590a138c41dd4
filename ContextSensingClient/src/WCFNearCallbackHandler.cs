/*
 * Passes the service's callbacks for the wake feature to the application, reporting success and
 * events as FeatureType.WAKE. Error payloads are parsed as Error JSON; ServiceStopped additionally
 * sets ClientBackendLink.ServiceStopped and raises the owner's close handler. Every method
 * swallows and logs its exceptions.
 */
using Newtonsoft.Json;
using ContextService.WcfService;
using System;
using System.ServiceModel;

namespace ContextSensingClient
{
    /// <summary>
    /// Callbacks can be dispatched concurrently.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class WCFNearCallbackHandler : IRemoteSensingCallback
    {
        private static Logger logger = new Logger();
        private event EventHandler CloseWcfEvent;
        /// <summary>
        /// Set after construction; until then every notification is logged and dropped.
        /// </summary>
        internal IFeatureCallback Callback { get; set; }

        internal WCFNearCallbackHandler(EventHandler closeWcfEvent)
        {
            CloseWcfEvent = closeWcfEvent;
        }

        public void OnError(FeatureType featureType, object state)
        {
            try
            {
                logger.Debug($"Received OnError for WOA: {state?.ToString()}");
                // A null or malformed state throws here and skips both the stop handling and the
                // client call.
                Error error = JsonConvert.DeserializeObject<Error>(state.ToString());
                if(error.ErrorType == ErrorType.ServiceStopped)
                {
                    ClientBackendLink.ServiceStopped = true;
                    // Raised before the client callback, after setting the stop flag that all
                    // handlers share.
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

        public void OnEvent(object state)
        {
            try
            {
                logger.Debug($"Received OnEvent for WOA: {state?.ToString()}");
                // A numeric string such as "3" parses as EVENT_WOA directly through Enum.TryParse.
                EventType eventType = HelperFunctions.GetEventType(state);
                if (eventType != EventType.UNKNOWN)
                {
                    var eventData = HelperFunctions.GetEventData(eventType, state);
                    Callback?.OnEvent(FeatureType.WAKE, eventType, eventData);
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

        public void OnSuccess(object state)
        {
            try
            {
                logger.Debug($"Received OnSuccess for WOA: {state?.ToString()}");
                // For example, "1" gives DISABLE_SUCCESS and null gives ENABLE_SUCCESS.
                ResponseType responseType = (ResponseType)Convert.ToInt32(state);
                Callback?.OnSuccess(FeatureType.WAKE, responseType);
            }
            catch (Exception ex)
            {
                logger.Error($"Exception on sending success message to client: {state?.ToString()}");
                logger.Debug($"Exception on sending success message to client: {state?.ToString()}" +
                    $"Message : {ex.Message}");
            }
        }
    }
}
