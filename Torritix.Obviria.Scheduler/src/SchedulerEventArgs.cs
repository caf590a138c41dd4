/*
 * Carries a fired event to EventExpired handlers together with ScheduledFor, the slot it was due
 * at, which can be earlier than the actual check time.
 */
using System;

namespace Torritix.Obviria.Scheduler
{
    public sealed class SchedulerEventArgs : EventArgs
    {
        public IScheduledEvent ScheduledEvent { get; }

        public DateTime ScheduledFor { get; }

        internal SchedulerEventArgs(IScheduledEvent scheduledEvent, DateTime scheduledFor)
        {
            ScheduledEvent = scheduledEvent;
            ScheduledFor = scheduledFor;
        }
    }
}
