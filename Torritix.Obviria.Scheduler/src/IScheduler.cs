using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Scheduler
{
    public delegate void SchedulerEventHandler(object sender, SchedulerEventArgs e);

    public delegate void DataChangedEventHandler(object sender, DataChangedEventArgs e);

    /// <summary>
    /// Persistent scheduler of one-time and recurring events per application (see <see cref="Scheduler.GetScheduler"/>).
    /// </summary>
    public interface IScheduler : IDisposable
    {
        event SchedulerEventHandler EventExpired;

        event DataChangedEventHandler EventDataChanged;

        bool Start();

        bool Stop();

        IReadOnlyList<IScheduledEvent> GetEvents(string appID);

        IScheduledEvent RegisterOneTimeEvent(string appID, EventID eventID, DateTime time);

        IScheduledEvent RegisterEveryNumberOfDaysEvent(string appID, EventID eventID, int dayInterval, TimeSpan time);

        IScheduledEvent RegisterMonthlyEvent(string appID, EventID eventID, int day, TimeSpan time);

        IScheduledEvent RegisterWeeklyEvent(string appID, EventID eventID, DayOfWeek dayOfWeek, TimeSpan time);

        bool UnregisterEvent(string appID, EventID eventID);
    }

    public interface IScheduledEvent : ICloneable
    {
        string AppID { get; }

        EventID EventID { get; }

        RecurrenceType RecurrenceType { get; }

        TimeSpan TimeOfDay { get; }

        DateTime? ExactTime { get; }

        int? DayInterval { get; }

        int? Day { get; }

        DayOfWeek? DayOfWeek { get; }

        DateTime CreatedTime { get; }

        DateTime? LastTriggeredTime { get; }
    }

    public enum RecurrenceType
    {
        OneTimeOnly,
        EveryNumberOfDays,
        Weekly,
        Monthly
    }

    /// <summary>
    /// Whether stored events changed through this scheduler or through another writer of the file.
    /// </summary>
    public enum ChangeSource
    {
        Local,
        External
    }
}
