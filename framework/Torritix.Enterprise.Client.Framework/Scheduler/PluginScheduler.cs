using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    /// <summary>
    /// A plugin's timed events, by the plugin's own ids.
    /// </summary>
    public interface IPluginScheduler
    {
        event EventHandler<PluginSchedulerEventArgs> EventExpired;

        PluginScheduledEvent RegisterOneTimeEvent(int eventId, DateTime time);

        bool UnregisterEvent(int eventId);

        IReadOnlyList<PluginScheduledEvent> GetEvents();
    }

    public class PluginScheduledEvent
    {
        public PluginScheduledEvent(int eventId, DateTime? exactTime)
        {
            EventID = eventId;
            ExactTime = exactTime;
        }

        public int EventID { get; }

        public DateTime? ExactTime { get; }

        public int? DayInterval { get; set; }
    }

    public class PluginSchedulerEventArgs : EventArgs
    {
        public PluginSchedulerEventArgs(PluginScheduledEvent scheduledEvent, DateTime scheduledFor)
        {
            ScheduledEvent = scheduledEvent;
            ScheduledFor = scheduledFor;
        }

        public PluginScheduledEvent ScheduledEvent { get; }

        public DateTime ScheduledFor { get; }
    }

    /// <summary>
    /// Runs a plugin's one-time events on timers while the agent runs; a registered id replaces its earlier event.
    /// </summary>
    public sealed class PluginScheduler : IPluginScheduler
    {
        private readonly Dictionary<int, (PluginScheduledEvent Event, Timer Timer)> _Events = new Dictionary<int, (PluginScheduledEvent, Timer)>();

        public event EventHandler<PluginSchedulerEventArgs> EventExpired;

        public PluginScheduledEvent RegisterOneTimeEvent(int eventId, DateTime time)
        {
            var scheduledEvent = new PluginScheduledEvent(eventId, time);
            lock (_Events)
            {
                UnregisterEvent(eventId);
                TimeSpan due = time - DateTime.Now;
                var timer = new Timer(_ => Expire(scheduledEvent), null, due < TimeSpan.Zero ? TimeSpan.Zero : (due.TotalMilliseconds > uint.MaxValue - 1 ? TimeSpan.FromMilliseconds(uint.MaxValue - 1) : due), Timeout.InfiniteTimeSpan);
                _Events[eventId] = (scheduledEvent, timer);
            }

            return scheduledEvent;
        }

        public bool UnregisterEvent(int eventId)
        {
            lock (_Events)
            {
                if (!_Events.TryGetValue(eventId, out var entry))
                {
                    return false;
                }

                entry.Timer.Dispose();
                return _Events.Remove(eventId);
            }
        }

        public IReadOnlyList<PluginScheduledEvent> GetEvents()
        {
            lock (_Events)
            {
                return _Events.Values.Select(entry => entry.Event).ToList();
            }
        }

        private void Expire(PluginScheduledEvent scheduledEvent)
        {
            lock (_Events)
            {
                if (!_Events.TryGetValue(scheduledEvent.EventID, out var entry) || entry.Event != scheduledEvent)
                {
                    return;
                }

                entry.Timer.Dispose();
                _Events.Remove(scheduledEvent.EventID);
            }

            EventExpired?.Invoke(this, new PluginSchedulerEventArgs(scheduledEvent, scheduledEvent.ExactTime ?? DateTime.Now));
        }
    }
}
