/*
 * Relays the service's callbacks for the no-lock-on-presence feature to the application's
 * IFeatureCallback, reporting success and events as FeatureType.NOLOCKONPRESENCE. Errors are
 * deserialized into Error; ServiceStopped sets the shared stop flag and raises the owner's close
 * handler before the client is told. Every exception is caught and logged inside the handler.
 */
using Newtonsoft.Json;
using ContextService.WcfService;
using System.ServiceModel;

namespace ContextSensingClient
{
    /// <summary>
    /// Multiple concurrency means these methods can run simultaneously on different threads.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class WCFNLOPCallbackHandler : IRemoteSensingCallback
    {
        /// <summary>
        /// Unlike the other handlers, each instance creates its own Logger in the constructor; its
        /// name still comes from this class, the constructor's declaring type.
        /// </summary>
        private Logger logger;
        private event System.EventHandler CloseWcfEvent;
        internal IFeatureCallback Callback { get; set; }

        public WCFNLOPCallbackHandler(System.EventHandler closeWcfEvent)
        {
            CloseWcfEvent = closeWcfEvent;
            logger = new Logger();
        }

        public void OnError(FeatureType featureType, object state)
        {
            try
            {
                logger.Debug($"Received OnError for NLOP: {state?.ToString()}");
                // A null state or malformed JSON throws here, and nothing is forwarded to the
                // client.
                Error error = JsonConvert.DeserializeObject<Error>(state.ToString());
                if (error.ErrorType == ErrorType.ServiceStopped)
                {
                    ClientBackendLink.ServiceStopped = true;
                    // Sets the static flag shared with the other handlers, then notifies the
                    // owner; a null handler throws and prevents the forwarding below.
                    CloseWcfEvent(this, null);
                }
                Callback?.OnError(featureType, error);
            }
            catch (JsonSerializationException ex)
            {
                logger.Debug(ex.Message);
                logger.Error("Error in deserializing Error object");
            }
            catch (System.Exception ex)
            {
                logger.Error("Error in deserializing Error object");
                logger.Debug(ex.Message);
            }
        }

        public void OnEvent(object state)
        {
            try
            {
                logger.Debug($"Received OnEvent for NLOP: {state?.ToString()}");
                // Only recognised event types are forwarded, with a distance payload for PROXIMITY
                // and null otherwise.
                EventType eventType = HelperFunctions.GetEventType(state);
                if(eventType != EventType.UNKNOWN)
                {
                    var eventData = HelperFunctions.GetEventData(eventType, state);
                    Callback?.OnEvent(FeatureType.NOLOCKONPRESENCE, eventType, eventData);
                }
                else
                {
                    logger.Debug("Unknown event type");
                }
            }
            catch (System.Exception ex)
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
                logger.Debug($"Received OnSuccess for NLOP: {state?.ToString()}");
                // null converts to 0, giving ENABLE_SUCCESS; a non-numeric string throws and is
                // logged.
                ResponseType responseType = (ResponseType)(System.Convert.ToInt32(state));
                Callback?.OnSuccess(FeatureType.NOLOCKONPRESENCE, responseType);
            }
            catch (System.Exception ex)
            {
                logger.Error($"Exception on sending success message to client: {state?.ToString()}");
                logger.Debug($"Exception on sending success message to client: {state?.ToString()}" +
                    $"Message : {ex.Message}");
            }
        }
    }
}
