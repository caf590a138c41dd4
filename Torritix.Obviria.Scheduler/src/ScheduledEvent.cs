/*
 * Holds one scheduled event's settings and trigger history as a mutable record that Clone copies
 * shallowly. Which fields matter depends on RecurrenceType. One-time events keep their time of day
 * inside ExactTime, while recurring events use a separate time-of-day field together with
 * DayInterval, Day or DayOfWeek.
 */
using System;

namespace Torritix.Obviria.Scheduler
{
    internal class ScheduledEvent: IScheduledEvent, ICloneable
    {
        public string AppID { get; set; }

        public EventID EventID { get; set; }

        public RecurrenceType RecurrenceType { get; set; }

        private TimeSpan _TimeOfDay;

        public TimeSpan TimeOfDay
        {
            get
            {
                // For OneTimeOnly, ExactTime must already have a value, so RecurrenceType and
                // ExactTime have to be set before TimeOfDay is read or written.
                if (RecurrenceType == RecurrenceType.OneTimeOnly)
                {
                    return ExactTime.Value.TimeOfDay;
                }
                return _TimeOfDay;
            }
            internal set
            {
                if (RecurrenceType == RecurrenceType.OneTimeOnly)
                {
                    // Rebuilds ExactTime on its own date with whole seconds; e.g. 14:30:05.750
                    // becomes 14:30:05, and the milliseconds are lost.
                    ExactTime = new DateTime(ExactTime.Value.Year,
                                             ExactTime.Value.Month,
                                             ExactTime.Value.Day,
                                             value.Hours,
                                             value.Minutes,
                                             value.Seconds);
                }
                else
                {
                    _TimeOfDay = value;
                }
            }
        }

        public DateTime? ExactTime { get; set; }

        public int? DayInterval { get; set; }

        public int? Day { get; set; }

        public DayOfWeek? DayOfWeek { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime? LastTriggeredTime { get; set; }

        internal ScheduledEvent()
        {
            // Set first so the TimeOfDay assignment below writes the plain field instead of
            // reading the still-null ExactTime.
            RecurrenceType = RecurrenceType.EveryNumberOfDays;
            AppID = string.Empty;
            EventID = default(UInt32EventID);
            CreatedTime = default(DateTime);
            TimeOfDay = default(TimeSpan);
            Day = default(int?);
            DayInterval = default(int?);
            DayOfWeek = default(DayOfWeek?);
            ExactTime = default(DateTime?);
            LastTriggeredTime = default(DateTime?);
        }

        public object Clone()
        {
            // MemberwiseClone copies the fields, but the copied EventID struct still refers to the
            // same wrapped IEventID object.
            return MemberwiseClone();
        }
    }
}
