/*
 * Sends telemetry events through the static EventClient without blocking the caller. Queue wraps
 * an Event in a PlatinumEvent, checks that it is a SimpleEvent with a non-empty tag, and hands it
 * to the thread pool. Send then runs SendAsync under a static lock, so uploads from all instances
 * go out one at a time, and SendAsync picks the EventClient call by the event's runtime type.
 * Failures while sending, pinging or sending a heartbeat are caught and logged rather than thrown.
 * The constructor must initialize EventClient before any of this runs.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.RENLABEX.Client.Platinum;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.TechHub.Common;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.Events
{
    internal class EventProvider : PlatinumProvider, IDisposable
    {
        /// <summary>
        /// Initializes the shared static EventClient with the SDK and the transmission callback, so
        /// every EventProvider uses that same client state.
        /// </summary>
        public EventProvider(IAgent agent, IPlatinumClientSdk clientSdk, Action<TransmissionUpdatedEventArgs> transmissionUpdatesCallback)
        {
            EventClient.Initialize(clientSdk, transmissionUpdatesCallback);
        }

        /// <summary>
        /// Logs the exception at error level; nothing here retries a failed send.
        /// </summary>
        private void HandleException(Exception exception, PlatinumEvent platinumEvent = null)
        {
            Logger.Error("Event Provider Threw exception", exception);
        }

        /// <summary>
        /// Returns true once the event is on the thread pool, which says nothing about whether the
        /// later send succeeds. On failure the log names the event by its tag, or by its type name
        /// when it has no tag.
        /// </summary>
        public bool Queue(Event @event)
        {
            if (Queue(new PlatinumEvent(@event)))
                return true;

            Logger.Error("Failed to queue a Telemetry " + ((@event as SimpleEvent)?.Tag?.Value ?? @event?.GetType().Name) + " event");
            return false;
        }

        private bool Queue(PlatinumEvent platinumEvent)
        {
            try
            {
                // Short-circuits, so an invalid event is never scheduled; a false result from
                // QueueUserWorkItem or any thrown exception also yields false.
                return IsValidEvent(platinumEvent) && ThreadPool.QueueUserWorkItem(Send, platinumEvent);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to queue a " + platinumEvent?.Event?.GetType().FullName + " event.", ex);
                return false;
            }
        }

        /// <summary>
        /// Every accepted event must be a SimpleEvent: null, any other Event type, or a tag that is
        /// null or "" is rejected here.
        /// </summary>
        private static bool IsValidEvent(PlatinumEvent platinumEvent)
        {
            var @event = platinumEvent?.Event as SimpleEvent;
            if (@event == null)
            {
                Logger.Error("Cannot send a null event");
                return false;
            }

            if (!string.IsNullOrEmpty(@event.Tag?.Value))
            {
                Logger.Info("Valid PlatinumEvent. " + @event.Tag?.Value);
                return true;
            }

            Logger.Error("Failed to send an event with null or empty Tag");
            return false;
        }

        /// <summary>
        /// Static, so it serializes sends across all EventProvider instances; LogFileProvider has a
        /// lock of its own.
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// Runs on a pool thread and blocks it with Wait until SendAsync finishes, so the lock is
        /// held for the whole upload; SendAsync catches the exceptions raised by the send itself.
        /// </summary>
        private void Send(object @event)
        {
            lock (Lock)
            {
                SendAsync((PlatinumEvent)@event).Wait();
            }
        }

        private async Task SendAsync(PlatinumEvent platinumEvent)
        {
            try
            {
                var @event = platinumEvent.Event;
                // Cases are tried top to bottom and the first matching runtime type picks the
                // call: key-value pairs, a single string value, or the tag alone.
                switch (@event)
                {
                    case ComplexEvent cte:
                        Logger.Debug("Send ComplexEvent (KeyValue). [" + cte.Tag.Value + "] : " + string.Join(", ", cte.KeyValuePairs.Select(kvp => kvp.Key + ": " + kvp.Value)));

                        // The pairs are copied into a list for the call; the returned transmission
                        // id is only logged.
                        var transmissionId1 = await EventClient.LogEventWithKeyValueAsync(cte.Tag.Value, cte.KeyValuePairs.ToList()).ConfigureAwait(false);
                        Logger.Info($"Send ComplexEvent (KeyValue). [{cte.Tag.Value}], TID: {transmissionId1}");
                        break;
                    case ScalarEvent mte:
                        Logger.Debug("Send ScalarEvent (string). [" + mte.Tag.Value + "] : " + mte.Value.Value);

                        var transmissionId2 = await EventClient.LogEventWithStringValueAsync(mte.Tag.Value, mte.Value.Value).ConfigureAwait(false);
                        Logger.Info($"Send ScalarEvent (KeyValue). [{mte.Tag.Value}], TID: {transmissionId2}");
                        break;
                    case SimpleEvent ste:
                        Logger.Debug("Send SimpleEvent. [" + ste.Tag.Value + "]");

                        var transmissionId3 = await EventClient.LogEventAsync(ste.Tag.Value).ConfigureAwait(false);
                        Logger.Info($"Send SimpleEvent (KeyValue). [{ste.Tag.Value}], TID: {transmissionId3}");
                        break;
                }
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        /// <summary>
        /// A failed ping is logged and swallowed, so awaiting this does not throw for it.
        /// </summary>
        public async Task SendOneTimePingAsync()
        {
            try
            {
                await EventClient.OneTimePingAsync().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        /// <summary>
        /// Same pattern as the ping: a failed heartbeat is logged, not thrown.
        /// </summary>
        public async Task SendHeartbeatAsync()
        {
            try
            {
                await EventClient.HeartbeatAsync().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        /// <summary>
        /// Disposes the static EventClient, which every EventProvider shares.
        /// </summary>
        public void Dispose()
        {
            EventClient.Dispose();
        }
    }
}
