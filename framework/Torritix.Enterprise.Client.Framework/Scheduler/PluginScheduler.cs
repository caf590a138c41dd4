using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Obviria.Scheduler;

namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    public class PluginSchedulerEventArgs : EventArgs
    {
        public PluginSchedulerEventArgs(IScheduledEvent scheduledEvent, DateTime scheduledFor)
        {
            ScheduledEvent = scheduledEvent;
            ScheduledFor = scheduledFor;
        }

        public IScheduledEvent ScheduledEvent { get; }

        public DateTime ScheduledFor { get; }
    }

    /// <summary>
    /// A plugin's events on the agent's scheduler: registered under the plugin's id, they expire to it only.
    /// </summary>
    public interface IPluginScheduler
    {
        event EventHandler<PluginSchedulerEventArgs> EventExpired;

        IScheduledEvent RegisterOneTimeEvent(EventID eventID, DateTime time);

        IScheduledEvent RegisterEveryNumberOfDaysEvent(EventID eventID, int dayInterval, TimeSpan time);

        bool UnregisterEvent(EventID eventID);

        IReadOnlyList<IPluginScheduledEvent> GetEvents();
    }

    /// <summary>
    /// One of a plugin's events on the scheduler.
    /// </summary>
    public interface IPluginScheduledEvent
    {
        EventID EventID { get; }

        DateTime? ExactTime { get; }

        int? DayInterval { get; }

        DateTime CreatedTime { get; }
    }

    internal sealed class PluginScheduler : IPluginScheduler
    {
        private static readonly Lazy<IScheduler> _Scheduler = new Lazy<IScheduler>(() =>
        {
            IScheduler scheduler = Torritix.Obviria.Scheduler.Scheduler.GetScheduler(Path.Combine(ApplicationData.LocalFolder, "Schedule", "Scheduler.xml"));
            scheduler.Start();
            return scheduler;
        });

        private readonly string _AppID;

        public PluginScheduler(Guid pluginId)
        {
            _AppID = pluginId.ToString("B");
            _Scheduler.Value.EventExpired += (sender, e) =>
            {
                if (e.ScheduledEvent.AppID == _AppID)
                {
                    EventExpired?.Invoke(this, new PluginSchedulerEventArgs(e.ScheduledEvent, e.ScheduledFor));
                }
            };
        }

        public event EventHandler<PluginSchedulerEventArgs> EventExpired;

        public IScheduledEvent RegisterOneTimeEvent(EventID eventID, DateTime time) => _Scheduler.Value.RegisterOneTimeEvent(_AppID, eventID, time);

        public IScheduledEvent RegisterEveryNumberOfDaysEvent(EventID eventID, int dayInterval, TimeSpan time) => _Scheduler.Value.RegisterEveryNumberOfDaysEvent(_AppID, eventID, dayInterval, time);

        public bool UnregisterEvent(EventID eventID) => _Scheduler.Value.UnregisterEvent(_AppID, eventID);

        public IReadOnlyList<IPluginScheduledEvent> GetEvents() => _Scheduler.Value.GetEvents(_AppID).Select(e => new PluginScheduledEvent(e.EventID, e.ExactTime, e.DayInterval, e.CreatedTime)).ToList();

        private sealed record PluginScheduledEvent(EventID EventID, DateTime? ExactTime, int? DayInterval, DateTime CreatedTime) : IPluginScheduledEvent;
    }
}
