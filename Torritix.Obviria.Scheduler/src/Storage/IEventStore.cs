using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Scheduler.Storage
{
    /// <summary>
    /// Where a scheduler keeps its events; <see cref="DataChanged"/> reports local saves and changes by other writers.
    /// </summary>
    internal interface IEventStore : IDisposable
    {
        event DataChangedEventHandler DataChanged;

        List<IScheduledEvent> LoadOrCreate();

        void Save(List<IScheduledEvent> events);
    }
}
