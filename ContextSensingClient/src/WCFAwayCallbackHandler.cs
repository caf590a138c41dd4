/*
 * Forwards the service's callbacks for the lock feature to the application, reporting success and
 * events as FeatureType.LOCK. Payloads are converted through Json.NET and HelperFunctions.
 * Anything that throws, including the client's own callback, is logged rather than passed back to
 * WCF.
 */
using Newtonsoft.Json;
using ContextService.WcfService;
using System;
using System.ServiceModel;

namespace ContextSensingClient
{
    /// <summary>
    /// Callbacks may run in parallel on WCF threads.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class WCFAwayCallbackHandler : IRemoteSensingCallback
    {
        private static Logger logger = new Logger();
        private event EventHandler CloseWcfEvent;
        /// <summary>
        /// Null until the owner assigns it; forwarding is skipped while it is null.
        /// </summary>
        internal IFeatureCallback Callback { get; set; }

        internal WCFAwayCallbackHandler(EventHandler closeWcfEvent)
        {
            CloseWcfEvent = closeWcfEvent;
        }

        public void OnError(FeatureType featureType, object state)
        {
            try
            {
                logger.Debug($"Received OnError for WAL: {state?.ToString()}");
                // A null or non-JSON state throws here and is logged by the catches below, so the
                // client gets no error.
                Error error = JsonConvert.DeserializeObject<Error>(state.ToString());
                if (error.ErrorType == ErrorType.ServiceStopped)
                {
                    ClientBackendLink.ServiceStopped = true;
                    // Raised before the client callback so the owner can shut down its channels;
                    // the static flag it sets is seen by every handler.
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
                logger.Debug($"Received OnSuccess for WAL: {state?.ToString()}");
                // Numeric payloads map directly: 0 gives ENABLE_SUCCESS, 1 DISABLE_SUCCESS, 2
                // NO_CHANGE.
                ResponseType responseType = (ResponseType)(Convert.ToInt32(state));
                Callback?.OnSuccess(FeatureType.LOCK, responseType);
            }
            catch(Exception ex)
            {
                logger.Error($"Exception on sending success message to client: {state?.ToString()}");
                logger.Debug($"Exception on sending success message to client: {state?.ToString()}" +
                    $"Message : { ex.Message}");
            }  
        }

        public void OnEvent(object state)
        {
            try
            {
                logger.Debug($"Received OnEvent for WAL: {state?.ToString()}");
                // A payload that is neither an EventType name nor recognised JSON yields UNKNOWN
                // and is not forwarded.
                EventType eventType = HelperFunctions.GetEventType(state);
                if (eventType != EventType.UNKNOWN)
                {
                    var eventData = HelperFunctions.GetEventData(eventType, state);
                    Callback?.OnEvent(FeatureType.LOCK, eventType, eventData);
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
